/*
 * Maps each compiler error code to a default severity and a message text. ErrorCode splits into
 * two numbered ranges: parser, compile and branch errors from 1 up, and internal build errors from
 * 1000 up. The static constructor of ErrorDescriptions fills a private dictionary through Add
 * once, before Lookup is first used. Lookup then only reads from it and returns an ErrorLookupItem
 * copy. ErrorDescriptions offers no member that changes the table afterwards, so repeated lookups
 * of the same code give the same severity and message.
 */
using System.Collections.Generic;

namespace Elmerio.Sal.Compiler
{    public enum ErrorCode
    { 
        /// <summary>
        /// Codes count up by one from 1, so this block ends with CompileTempNoStaticVars at 40.
        /// Inserting or reordering a member here shifts the numeric value of every later member in
        /// the block.
        /// </summary>
        ClassSymbolNotFound = 1,
        SyntaxError,
        ParserErrMissingParen,
        ParserErrLeftExpNotRef,
        ParserErrMissingEQIn,
        ParserErrExtraTokens,
        ParserErrMissingOperand,
        ParserErrMissingCloseBrack,
        ParserErrMissingIntegerAfterPound,
        ParserErrMissingIDInRef,
        ParserErrMissingDot,
        ParserErrMisc,
        CompileUnsupportedReference,
        CompileReferenceUnknown,
        CompileNoDottedReferences,
        CompileNoReturnValueSpecified,
        CompileIllegalTypeInteraction,
        CompileWrongNumberOfArguments,
        CompileNonReferencePassedByRef,
        CompileInvalidConstantType,
        CompileInvalidConstantRef,
        CompileInvalidConcat,
        CompileNumericRequired,
        CompileIllegalComparison,
        CompileInvalidAssignment,
        CompileInvalidArgType,
        CompileUnsupportedSalFcn,
        BranchElseNoMatchingIf,
        BranchBreakWithNoLoop,
        BranchBreakWithNoLoopForLabel,
        BranchCaseWithNoSelect,
        CompileUnknownMessage,
        CompileMsgNotSupported,
        CompileInvalidArrayIndex,
        CompileDuplicateMessage,
        CompileMsgNotNumeric,
        CompileTempNoClassesAllowed,
        CompileTempNoMultipleInheritance,
        CompileTempNoDoubleDot,
        CompileTempNoStaticVars,

        /// <summary>
        /// Restarts numbering at 1000 so internal codes stay apart from the first block. The
        /// members below take 1001 upward, ending with BUILDCANCELED at 1025. Values 41 to 999
        /// belong to no member, and casting such a number to ErrorCode gives a value that Lookup
        /// cannot find.
        /// </summary>
        UKNOWNERROR = 1000, 
        DOMPARENT_INVALID, 
        DOMSETCURRENT_INVALID, 
        DOMCURRENT_INVALID, 
        MEMORY, 
        PARENT_MISMATCH, 
        NOTCODECOMPLETE,
        CONSTANTNULL, 
        ILLEGAL_SYMBOL, 
        NOCLASSNAME, 
        SYNTAXERROR, 
        COMPILEREXCEPTION, 
        LOADSYMBOLSEXCEPTION, 
        EMITEXCEPTION, 
        EMITOPEN, 
        ASSEMBLE_EXCEPTION, 
        ASSEMBLE_ERROR, 
        NOPROPERTIES_LIST, 
        NOVALUES_LIST, 
        CELLTYPE, 
        UNKNOWNCELLTYPE, 
        ADDTABCONTROLS, 
        ADDARRAYDIM, 
        WPF_MANIFEST, 
        COPYREQUIREDLIBS, 
        BUILDCANCELED
    }    //public enum ErrorCode

    /// <summary>
    /// Default is never stored in the lookup table, because every entry gets Warning, Error,
    /// SevereError or InternalError, and Warning is used only for BUILDCANCELED. Since Warning is
    /// 0, default(ErrorSeverity) is Warning, not Default.
    /// </summary>
    public enum ErrorSeverity {Warning, Error, SevereError, InternalError, Default};    //Default = use Default severity for the error code

    /// <summary>
    /// Being a struct, the value Lookup hands back is a copy. Assigning to its public fields
    /// changes only that copy and leaves the table entry as it was.
    /// </summary>
    public struct ErrorLookupItem
    {
        public ErrorSeverity DefaultSeverity;
        public string Message;
    }

    /// <summary>
    /// Default severity and message of each error code.
    /// </summary>
    public static class ErrorDescriptions
    {
        /// <summary>
        /// Keyed by ErrorCode. Only Add writes to it, during static construction, and only Lookup
        /// reads from it.
        /// </summary>
        private static Dictionary<ErrorCode, ErrorLookupItem> mItems = new Dictionary<ErrorCode, ErrorLookupItem>();

        /// <summary>
        /// Registers one entry for each named ErrorCode member, in declaration order, so every
        /// declared code can be looked up. A new ErrorCode member needs its own Add line here, or
        /// Lookup throws for it.
        /// </summary>
        static ErrorDescriptions()
        {
            Add(ErrorCode.ClassSymbolNotFound, ErrorSeverity.Error, "Class symbol not found");
            // SyntaxError here and SYNTAXERROR at 1010 are separate keys with the same message and
            // severity, so Lookup returns the same pair for both codes.
            Add(ErrorCode.SyntaxError, ErrorSeverity.SevereError, "Syntax error");
            Add(ErrorCode.ParserErrMissingParen, ErrorSeverity.SevereError, "Missing parenthesis");
            Add(ErrorCode.ParserErrLeftExpNotRef, ErrorSeverity.SevereError, "The left side of the assignment is not a reference");
            Add(ErrorCode.ParserErrMissingEQIn, ErrorSeverity.SevereError, "Missing '=' in the Set statement");
            Add(ErrorCode.ParserErrExtraTokens, ErrorSeverity.SevereError, "Extra tokens after the expression");
            Add(ErrorCode.ParserErrMissingOperand, ErrorSeverity.SevereError, "Missing operand");
            Add(ErrorCode.ParserErrMissingCloseBrack, ErrorSeverity.SevereError, "Missing closing bracket");
            Add(ErrorCode.ParserErrMissingIntegerAfterPound, ErrorSeverity.SevereError, "Missing integer after '#'");
            Add(ErrorCode.ParserErrMissingIDInRef, ErrorSeverity.SevereError, "Missing identifier in the reference");
            Add(ErrorCode.ParserErrMissingDot, ErrorSeverity.SevereError, "Missing dot");
            Add(ErrorCode.ParserErrMisc, ErrorSeverity.SevereError, "The statement could not be parsed");
            Add(ErrorCode.CompileUnsupportedReference, ErrorSeverity.Error, "Unsupported reference");
            Add(ErrorCode.CompileReferenceUnknown, ErrorSeverity.Error, "Unknown reference");
            Add(ErrorCode.CompileNoDottedReferences, ErrorSeverity.Error, "Dotted references are not allowed");
            Add(ErrorCode.CompileNoReturnValueSpecified, ErrorSeverity.Error, "No return value specified");
            Add(ErrorCode.CompileIllegalTypeInteraction, ErrorSeverity.Error, "Illegal type interaction");
            Add(ErrorCode.CompileWrongNumberOfArguments, ErrorSeverity.Error, "Wrong number of arguments");
            Add(ErrorCode.CompileNonReferencePassedByRef, ErrorSeverity.Error, "A non-reference is passed by reference");
            Add(ErrorCode.CompileInvalidConstantType, ErrorSeverity.Error, "Invalid constant type");
            Add(ErrorCode.CompileInvalidConstantRef, ErrorSeverity.Error, "Invalid constant reference");
            Add(ErrorCode.CompileInvalidConcat, ErrorSeverity.Error, "Invalid concatenation");
            Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, "Numeric value required");
            Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, "Illegal comparison");
            Add(ErrorCode.CompileInvalidAssignment, ErrorSeverity.Error, "Invalid assignment");
            Add(ErrorCode.CompileInvalidArgType, ErrorSeverity.Error, "Invalid argument type");
            Add(ErrorCode.CompileUnsupportedSalFcn, ErrorSeverity.Error, "Unsupported SAL function");
            Add(ErrorCode.BranchElseNoMatchingIf, ErrorSeverity.Error, "Else with no matching If");
            Add(ErrorCode.BranchBreakWithNoLoop, ErrorSeverity.Error, "Break with no loop");
            Add(ErrorCode.BranchBreakWithNoLoopForLabel, ErrorSeverity.Error, "Break with no loop for the label");
            Add(ErrorCode.BranchCaseWithNoSelect, ErrorSeverity.Error, "Case with no Select");
            Add(ErrorCode.CompileUnknownMessage, ErrorSeverity.Error, "Unknown message");
            Add(ErrorCode.CompileMsgNotSupported, ErrorSeverity.Error, "Message not supported");
            Add(ErrorCode.CompileInvalidArrayIndex, ErrorSeverity.Error, "Invalid array index");
            Add(ErrorCode.CompileDuplicateMessage, ErrorSeverity.Error, "Duplicate message");
            Add(ErrorCode.CompileMsgNotNumeric, ErrorSeverity.Error, "The message is not numeric");
            Add(ErrorCode.CompileTempNoClassesAllowed, ErrorSeverity.Error, "Classes are not supported yet");
            Add(ErrorCode.CompileTempNoMultipleInheritance, ErrorSeverity.Error, "Multiple inheritance is not supported yet");
            Add(ErrorCode.CompileTempNoDoubleDot, ErrorSeverity.Error, "Double-dot references are not supported yet");
            Add(ErrorCode.CompileTempNoStaticVars, ErrorSeverity.Error, "Static variables are not supported yet");
            Add(ErrorCode.UKNOWNERROR, ErrorSeverity.InternalError, "Unknown error");
            Add(ErrorCode.DOMPARENT_INVALID, ErrorSeverity.InternalError, "Invalid DOM parent");
            Add(ErrorCode.DOMSETCURRENT_INVALID, ErrorSeverity.InternalError, "Invalid DOM set current");
            Add(ErrorCode.DOMCURRENT_INVALID, ErrorSeverity.InternalError, "Invalid DOM current");
            Add(ErrorCode.MEMORY, ErrorSeverity.InternalError, "Out of memory");
            Add(ErrorCode.PARENT_MISMATCH, ErrorSeverity.InternalError, "Parent mismatch");
            Add(ErrorCode.NOTCODECOMPLETE, ErrorSeverity.InternalError, "Code not complete");
            Add(ErrorCode.CONSTANTNULL, ErrorSeverity.InternalError, "The constant is null");
            Add(ErrorCode.ILLEGAL_SYMBOL, ErrorSeverity.InternalError, "Illegal symbol");
            Add(ErrorCode.NOCLASSNAME, ErrorSeverity.InternalError, "No class name");
            Add(ErrorCode.SYNTAXERROR, ErrorSeverity.SevereError, "Syntax error");
            Add(ErrorCode.COMPILEREXCEPTION, ErrorSeverity.InternalError, "Compiler exception");
            Add(ErrorCode.LOADSYMBOLSEXCEPTION, ErrorSeverity.InternalError, "Exception while loading the symbols");
            Add(ErrorCode.EMITEXCEPTION, ErrorSeverity.InternalError, "Exception while emitting");
            Add(ErrorCode.EMITOPEN, ErrorSeverity.InternalError, "The emit file could not be opened");
            Add(ErrorCode.ASSEMBLE_EXCEPTION, ErrorSeverity.InternalError, "Exception while assembling");
            Add(ErrorCode.ASSEMBLE_ERROR, ErrorSeverity.InternalError, "Assembly error");
            Add(ErrorCode.NOPROPERTIES_LIST, ErrorSeverity.InternalError, "No properties list");
            Add(ErrorCode.NOVALUES_LIST, ErrorSeverity.InternalError, "No values list");
            Add(ErrorCode.CELLTYPE, ErrorSeverity.InternalError, "Invalid cell type");
            Add(ErrorCode.UNKNOWNCELLTYPE, ErrorSeverity.InternalError, "Unknown cell type");
            Add(ErrorCode.ADDTABCONTROLS, ErrorSeverity.InternalError, "The tab controls could not be added");
            Add(ErrorCode.ADDARRAYDIM, ErrorSeverity.InternalError, "The array dimension could not be added");
            Add(ErrorCode.WPF_MANIFEST, ErrorSeverity.InternalError, "WPF manifest error");
            Add(ErrorCode.COPYREQUIREDLIBS, ErrorSeverity.InternalError, "The required libraries could not be copied");
            Add(ErrorCode.BUILDCANCELED, ErrorSeverity.Warning, "Build canceled");
        }

        /// <summary>
        /// Builds the struct field by field. Both fields must be set before the value is stored, as
        /// C# definite assignment requires for a local struct. The indexer assignment replaces an
        /// existing entry instead of throwing, so adding the same code twice keeps the later
        /// severity and message.
        /// </summary>
        private static void Add(ErrorCode code, ErrorSeverity severity, string message)
        {
            ErrorLookupItem item;
            item.DefaultSeverity = severity;
            item.Message = message;
            mItems[code] = item;
        }

        /// <summary>
        /// Returns the stored pair through the dictionary indexer, which throws
        /// KeyNotFoundException for a code with no entry, such as (ErrorCode)0 or (ErrorCode)41.
        /// For example, Lookup(ErrorCode.BUILDCANCELED) yields DefaultSeverity Warning and Message
        /// "Build canceled", and Lookup(ErrorCode.ParserErrMissingDot) yields SevereError with
        /// "Missing dot".
        /// </summary>
        public static ErrorLookupItem Lookup(ErrorCode code)
        {
            return mItems[code];
        }
    }
}    //namespace Elmerio.Sal.Compiler

using System;
using System.Collections.Generic;
using Elmerio.Sal.SymbolTable;
using System.Reflection.Emit;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// Represents one source statement. Parse fills it, Analyze checks its types, and Emit and
    /// EmitEnd write its IL through the shared EmitEngine. JumpItem, JumpItem2 and SelectBranchs
    /// must be set before Emit or EmitEnd uses them.
    /// </summary>
    public class SALStatement
    {
        private StatementType meStateType;
        private SALReference mobjStateLExpression;
        /// <summary>
        /// Expression for the statement, if an expression-based statement.
        /// </summary>
        private SALExpression mobjStateExpression;

        /// <summary>
        /// Comment in the source code, if specified.
        /// </summary>
        private string mstrComment;
        /// <summary>
        /// For case, default, and some other structures
        /// </summary>
        private string mstrConstant;
        /// <summary>
        /// A copy of the original, unchanged code passed to this statement.
        /// (Including any items like comments.)
        /// </summary>
        private string mstrOriginalCode;
        private ISymbol mParent;
        private int mhItem;
       
        private List<SelectCaseInfo> mSelectBranchs;


        /// <summary>
        /// Gets the statement type that has been processed.
        /// </summary>
        public StatementType StateType
        {
            get { return meStateType; }
        }

        /// <summary>
        /// Gets the parsed l-value expression for the statement.
        /// </summary>
        public SALReference StateLExpression
        {
            get { return mobjStateLExpression; }
        }

        /// <summary>
        /// Gets the value of the parsed expression.
        /// </summary>
        public SALExpression StateExpression
        {
            get { return mobjStateExpression; }
        }

        /// <summary>
        /// Comment appearing in the language code.
        /// </summary>
        public string Comment
        {
            get { return mstrComment; }
        }

        /// <summary>
        /// Statement constant, if this is a case, default, or other constant
        /// statement type.
        /// </summary>
        public string StateConstant
        {
            get { return mstrConstant; }
        }

        /// <summary>
        /// Gets the original statement as it was passed into Parse.
        /// </summary>
        public string OriginalCode
        {
            get { return mstrOriginalCode; }
        }

        /// <summary>
        /// Reference to where this statement is in the language (where the compiler
        /// emitted code from this statement).
        /// </summary>
        public int hItem
        {
            get { return mhItem; }
            set { mhItem = value; }
        }
        private int mJumpItem = 0;
        private int mJumpItem2 = 0;
        private bool mJumpIsNextLine = false;
        /// <summary>
        /// Gets or sets this expression's jump item, if this is a conditional
        /// statement.  This is set after the statement has been emitted to let
        /// us know where to branch to when there is a break.
        /// </summary>
        public int JumpItem
        {
            get { return mJumpItem; }
            set { mJumpItem = value; }
        }

        public int JumpItem2
        {
            get { return mJumpItem2; }
            set { mJumpItem2 = value; }
        }

        /// <summary>
        /// Is set if the jumpItem is for the next line
        /// </summary>
        public bool JumpIsNextLine
        {
            get { return mJumpIsNextLine; }
            set { mJumpIsNextLine = value; }
        }

        /// <summary>
        /// Adds all branch items for case statements within a switch.
        /// </summary>
        public List<SelectCaseInfo> SelectBranchs
        {
            get { return mSelectBranchs; }
            set { mSelectBranchs = value; }
        }


        /// <summary>
        /// Parses the provided line, setting mStateType, mStateExpression, etc.
        /// Throws a SALParseException if the parse fails.
        /// </summary>
        /// <param name="stmtType">Statement type, as found in SALComp.</param>
        /// <param name="strLine">The string statement from which to parse data.</param>
        public void Parse(StatementType stmtType, string strLine, Parser objParser, ISymbol parentFunction)
        {
            bool bIsExpr = true;
            bool bContainsJumpHItem = false;

            mstrOriginalCode = strLine;
            meStateType = stmtType;
            mParent = parentFunction;

            try
            {
                // These types carry no expression, so the expression parser is not run and
                // StateExpression stays null.
                if (meStateType == StatementType.StateElse ||
                    meStateType == StatementType.StateBreak ||
                    meStateType == StatementType.StateDefault ||
                    meStateType == StatementType.StateComment ||
                    meStateType == StatementType.StateOn ||
                    meStateType == StatementType.StateLoop)
                {
                    bIsExpr = false;
                }

                // Break, On and Loop read a leading identifier as their constant.
                if (meStateType == StatementType.StateBreak ||
                    meStateType == StatementType.StateOn ||
                    meStateType == StatementType.StateLoop)
                {
                    bContainsJumpHItem = true;
                }

                if (bIsExpr)
                {
                    mobjStateExpression =
                        objParser.Parse(strLine,(meStateType == StatementType.StateSet),
                        ref mstrComment, ref mobjStateLExpression);
                }
                else
                {
                    int idx;

                    if (bContainsJumpHItem)
                    {//get the constant

                        // filter out comments
                        Tokenizer tk = new Tokenizer();
                        tk.Tokenize(strLine);
                        TokenList Tokens;
                        Tokens = tk.Tokens;
                        tk = null;

                        // Token 0 is either the constant or, on a comment-only line, the comment.
                        // A trailing comment is taken only when there are exactly two tokens.
                        if (Tokens.Count >= 1)
                        {
                            if (Tokens.Item(0).TokenType == Token.SalTokenType.TokenIdentifier)
                            {
                                mstrConstant = Tokens.Item(0).Text;
                            }
                            // could be a JustACommentStatement
                            else if (Tokens.Item(0).TokenType == Token.SalTokenType.TokenComment)
                            {
                                mstrComment = Tokens.Item(0).Text;
                            }

                            if (Tokens.Count == 2)
                            {
                                if (Tokens.Item(1).TokenType == Token.SalTokenType.TokenComment)
                                {
                                    mstrComment = Tokens.Item(1).Text;
                                }
                            }
                        }

                        Tokens = null;
                    }
                    else // move on to comment, if there is one.
                    {
                        if (meStateType == StatementType.StateComment)
                        {
                            mstrComment = strLine;
                        }
                        else
                        {
                            idx = strLine.IndexOf(Convert.ToChar('!'), 0);
                            // A '!' at position 0 is not taken as a comment start here.
                            if (idx > 0)
                            {
                                mstrComment = strLine.Substring(idx + 1);
                            }
                        }
                    }
                }

                // Cleared on success and on failure, so parser state never carries over into the
                // next statement.
                objParser.Clear();
            }
            catch (Exception e)
            {
                objParser.Clear();
                // A SALParseException keeps its own code. Any other failure becomes ParserErrMisc
                // with SevereError.
                if (e is SALParseException)
                {
                    throw e;
                }
                throw new SALParseException(ErrorCode.ParserErrMisc, ErrorSeverity.SevereError);
            }
        }

        /// <summary>
        /// Sets up statement-type indicators for the processed type.
        /// </summary>
        private bool ParseStatementType(ref int lPos,
            ref bool bHasExpression, ref bool bHasConstant)
        {
            bHasExpression = true;
            bHasConstant = false;

            switch (meStateType)
            {
                case StatementType.StateElse:
                    bHasExpression = false;
                    break;
                case StatementType.StateBreak:
                    bHasExpression = false;
                    bHasConstant = true;
                    break;
                case StatementType.StateDefault:
                    bHasExpression = false;
                    break;
                case StatementType.StateComment:
                    bHasExpression = false;
                    break;
                case StatementType.StateOn:
                    bHasExpression = false;
                    bHasConstant = true;
                    break;
                case StatementType.StateLoop:
                    bHasExpression = false;
                    bHasConstant = true;
                    break;
                case StatementType.StateIf:
                    break;
                case StatementType.StateElseIf:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Analyzes the statement's expressions and, for assignment statements,
        /// checks that the assignment is legal.
        /// </summary>
        /// <param name="hostFcn">Reference to the function that contains the statement
        /// to be analyzed.</param>
        /// <param name="st">Reference to the symbol table that has the language codebase.</param>
        /// <param name="hItem">Source reference for this line of code.</param>
        public void Analyze(ISymbol hostFcn, SALSymbolTable st, int hItem)
        {
            if (mobjStateLExpression != null)
            {
                mobjStateLExpression.Analyze(hostFcn, st, null, hItem);
            }

            if (mobjStateExpression != null)
            {
                mobjStateExpression.Analyze(hostFcn, st, hItem);
            }

            // Set statements rely on Parse having filled both the target and the value expression.
            // An illegal assignment is recorded as an error rather than thrown, so analysis
            // continues.
            if ( meStateType == StatementType.StateSet )
            {
                if (!Parser.AssignmentLegal(mobjStateLExpression.ConvertedType, mobjStateExpression.ConvertedType))
                {
                    CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidAssignment,
                        ErrorSeverity.Error, hItem, ""));
                }
                else
                {
                    // A field-typed target is stored through a property call, which makes EmitSet
                    // load the target before the value.
                    if (Parser.TypeIsField(mobjStateLExpression.ConvertedType))
                    {
                        mobjStateLExpression.ConvertedReferenceType = SALReference.ConvertedRefType.propertyCall;
                    }
                }
            }
        }

        /// <summary>
        /// Emits this statement using the code engine of the host function
        /// provided.
        /// </summary>
        /// <param name="hostFcn">Reference to the host function that has
        /// the EmitEngine reference.</param>
        /// <returns></returns>
        public bool Emit(ISymbol hostFcn)
        {
            // The marker precedes the statement's instructions. FindILLine skips it, so branches
            // to this statement land on its first instruction.
            CompilationContext.EmitEngine.AddLineTag(mhItem);

            switch (meStateType)
            {
                case StatementType.StateBreak:
                    this.EmitBreak();
                    break;
                case StatementType.StateCall:
                    this.EmitCall();
                    break;
                case StatementType.StateCase:
                    this.EmitCase();
                    break;
                // Comment, Error, When and On emit only the line tag.
                case StatementType.StateComment:
                    break;
                case StatementType.StateDefault:
                    this.EmitDefault();
                    break;
                case StatementType.StateElse:
                    this.EmitElse();
                    break;
                case StatementType.StateElseIf:
                    this.EmitElseIf();
                    break;
                case StatementType.StateError:
                    break;
                case StatementType.StateIf:
                    this.EmitIf();
                    break;
                case StatementType.StateLoop:
                    this.EmitLoop();
                    break;
                case StatementType.StateOn:
                    // Don't emit anything here... this isn't treated like a
                    // simple code-line.
                    break;
                case StatementType.StateReturn:
                    this.EmitReturn(hostFcn.DataType);
                    break;
                case StatementType.StateSelect:
                    this.EmitSelect();
                    break;
                case StatementType.StateSet:
                    this.EmitSet();
                    break;
                case StatementType.StateWhen:
                    break;
                case StatementType.StateWhile:
                    this.EmitWhile();
                    break;
            }
            return true;
        }

        /// <summary>
        /// Emits the closing branch of a block statement.
        /// </summary>
        public void EmitEnd()
        {
            switch (meStateType)
            {
                case StatementType.StateIf:
                    // JumpItem is where the If goes when its condition is false. When that hItem
                    // equals JumpItem2, no closing branch is emitted and the block falls through.
                    if (mJumpItem2 != mJumpItem)
                    CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, mJumpItem2, mhItem);
                    break;

                case StatementType.StateWhile:
                case StatementType.StateLoop:
                case StatementType.StateElseIf:
                    // These types always close with a branch to JumpItem2, which must be set
                    // before EmitEnd.
                    CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, mJumpItem2, mhItem);
                    break;

                case StatementType.StateElse:
                    // So that IL lists the correct line at each line. This suppresses an unecessary branch
                    // statement at the end of the Else statement... which doesn't show up as a separate
                    // statement in the source, but caused lines after the statement to be off by one (or more)
                    if (!mJumpIsNextLine)
                    CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, mJumpItem2, mhItem);
                    break;
            }
        }

        private void EmitSet()
        {
            // If we are setting the value of a function which's return type is passed
            // in as a parameter, we cannot use the EmitLoad for an L-Value. Here
            // We are explicitly checking for that case and calling the EmitStore instead

            if (mobjStateLExpression.ConvertedReferenceType == SALReference.ConvertedRefType.functionByRefParameter ||
                mobjStateLExpression.ConvertedReferenceType == SALReference.ConvertedRefType.propertyCall)
            {
                mobjStateLExpression.EmitLoad(true,false);
            }
            else
            {
                mobjStateLExpression.EmitScopeSwitchesLoads();
            }

            // The value is pushed after the target's address or instance, the order in which the
            // store instructions below consume them.
            mobjStateExpression.Emit(false);
            // Field-typed values are converted even when the types already match.
            if (mobjStateLExpression.ConvertedType != mobjStateExpression.ConvertedType 
                || Parser.TypeIsField(mobjStateExpression.ConvertedType))
            {
                mobjStateExpression.EmitTypeConversion(mobjStateLExpression.ConvertedType);
            }

            // If we are setting the value of a function which's return type is passed
            // in as a parameter, we cannot use the EmitStore (which uses Ldloca) to set
            // the property so instead we are using indirect stores.
            if (mobjStateLExpression.ConvertedReferenceType == SALReference.ConvertedRefType.functionByRefParameter)
            {
                // For a by-ref parameter, the store instruction is chosen by type; types not
                // listed here emit no store.
                if (mobjStateLExpression.ConvertedType == DataType.Boolean ||
                    mobjStateLExpression.ConvertedType == DataType.FloatingPoint)
                {
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stind_I1, mhItem);
                }
                else if (mobjStateLExpression.ConvertedType == DataType.Void ||
                    mobjStateLExpression.ConvertedType == DataType.Number)
                {
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stobj, Parser.LongDataType(mobjStateLExpression.ConvertedType, ""), mhItem);
                }
                else if (mobjStateLExpression.ConvertedType == DataType.String ||
                    mobjStateLExpression.ConvertedType == DataType.Unknown)
                {
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stind_Ref, mhItem);
                }
            }
            else
            {
                mobjStateLExpression.EmitStore();
            }
        }

        private void EmitIf()
        {            
            mobjStateExpression.Emit(false);
            // Compares the value with 0 and branches to JumpItem when they are equal, so the body
            // runs only for a non-zero condition. ElseIf and While reuse this test.
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, "", mhItem);
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ceq, "", mhItem);
            CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Brtrue, mJumpItem, mhItem);
        }

        private void EmitElseIf()
        {
            EmitIf();
        }

        private void EmitElse()
        {
            // The Nop gives the statement an instruction carrying its hItem. Without it,
            // FindILLine finds no target for branches here and yields an empty label. Loop, Case
            // and Default rely on the same Nop.
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Nop, "", mhItem);
        }

        private void EmitWhile()
        {
            EmitIf();
        }

        private void EmitLoop()
        {
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Nop, "", mhItem);
        }

        private void EmitBreak()
        {
            CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, mJumpItem, mhItem);
        }

        private void EmitSelect()
        {
            int iVarIdx = 0;

            // The select value is held in a new FloatingPoint local. Its slot index becomes the
            // text operand of stloc and ldloc, for example "3".
            CompilationContext.EmitEngine.AddLocalVar(DataType.FloatingPoint, ref iVarIdx);

            this.mobjStateExpression.Emit(true);
            this.mobjStateExpression.EmitTypeConversion(DataType.FloatingPoint);
           
            string varIdx = iVarIdx.ToString();
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stloc, varIdx, mhItem);

            // Tests run in SelectBranchs order, and the first equal case wins. A non-case entry
            // branches unconditionally, so entries after it are never tested. SelectBranchs must
            // be non-null.
            foreach (SelectCaseInfo item in this.SelectBranchs)
            {
                // get the current address for this location
                int hItem = item.HItemBranch;
                if (item.statementType == StatementType.StateCase)
                {
                // for all case statements in this select, compare their values... we know all 
                // of these become constants.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldloc, varIdx, mhItem);
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I8,
                        item.SingletonExpr, mhItem);
                    CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Beq,
                        hItem, mhItem);
                }
                else
                {
                    CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br,
                        hItem, mhItem);
                }
            }

            // Reached only when no case matched and no unconditional entry came first.
            CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, mJumpItem, mhItem);
        }

        private void EmitCase()
        {
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Nop, "", mhItem);
        }

        private void EmitDefault()
        {
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Nop, "", mhItem);
        }

        private void EmitCall()
        {
            this.mobjStateExpression.Emit(false);
            // Discards the value the call expression leaves on the stack.
            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Pop, "", mhItem);
        }

        private void EmitReturn(DataType returnType)
        {
            if (mobjStateExpression != null)
            {
                // Callback methods return a userobj even though the 
                // returnType is known at analyze-time, due to all events sharing
                // the same signature.  Only the version returning void is specialized.
                if (returnType == DataType.UserEventHandler)
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldarg_1, "", mhItem);

                mobjStateExpression.Emit(false);
                if (mobjStateExpression.ConvertedType != returnType)
                    mobjStateExpression.EmitTypeConversion(returnType);

                if (returnType == DataType.UserEventHandler)
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt,
                        "instance void [SalSystem3]AppConverters.SalCompatibility.SalSystem.WindowsMsgEventArgs::set_ReturnValue(object)", mhItem);

            }

            // END_OF_FUNCTION jumps straight to Ret and skips the default value pushed before it,
            // so a value pushed above is what the method returns.
            CompilationContext.EmitEngine.AddCodeBranch(OpCodes.Br, EmitEngine.END_OF_FUNCTION, mhItem);
        }
    }

    /// <summary>
    /// One select entry: the hItem to branch to, the constant text used as the ldc.i8 operand for a
    /// case, and the statement type that tells a case from other entries.
    /// </summary>
    public struct SelectCaseInfo
    {
        public int HItemBranch;
        public string SingletonExpr;
        public StatementType statementType;

        public SelectCaseInfo(int hItem, string sSingletonExpr, StatementType stmtType)
        {
            HItemBranch = hItem;
            SingletonExpr = sSingletonExpr;
            statementType = stmtType;
        }
    }
}

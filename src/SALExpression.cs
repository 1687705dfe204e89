/*
 * Represents one node of a SAL expression tree and carries it through analysis, constant folding
 * and IL emission. A node is either an operator with one or two child SALExpression operands, or a
 * leaf whose Singleton holds a SALLiteral, SALReference or SALFunctionCall. Analyze walks the tree
 * children-first and records two types per node: the result type it leaves on the stack and the
 * common type its operands are brought to; type clashes go to CompilationContext.ErrorEngine.
 * ResolveConstant folds operator trees into a string value. Emit writes IL through
 * CompilationContext.EmitEngine and reads the types Analyze stored, so Analyze must run on a node
 * before Emit.
 */
using System;
using System.Reflection.Emit;

using Elmerio.Sal.SymbolTable;

using Elmerio.Platform.ErrorEngine;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// A node's kind, held in meExpressionType, decides which fields matter: operator nodes use
    /// mOpType and the two operands, and leaf nodes use mobjSingleton. InitVals makes a node an
    /// operator node; a leaf gets its kind and payload through the ExpressionType and Singleton
    /// setters.
    /// </summary>
    public class SALExpression
    {
        /// <summary>
        /// Each value picks the branch taken in Analyze, ResolveConstant and Emit. Numbering starts
        /// at 1, so a new node whose kind was never set holds 0, matches no case in those switches,
        /// and is neither analyzed nor emitted.
        /// </summary>
        public enum ExpType
        {
            /// <summary>
            /// Operator node: mOperand1 is always used, and mOperand2 is null for a unary operator.
            /// </summary>
            ExpTypeOp = 1,
            /// <summary>
            /// Leaf node whose mobjSingleton is cast to SALLiteral.
            /// </summary>
            ExpTypeLiteral = 2,
            /// <summary>
            /// Leaf node whose mobjSingleton is cast to SALFunctionCall; ResolveConstant has no
            /// branch for it and returns an empty string.
            /// </summary>
            ExpTypeFunctionCall = 3,
            /// <summary>
            /// Leaf node whose mobjSingleton is cast to SALReference.
            /// </summary>
            ExpTypeReference = 4
        }

        /// <summary>
        /// Kind of the node; it defaults to 0 until InitVals or the ExpressionType setter assigns a
        /// real kind.
        /// </summary>
        private ExpType meExpressionType;
        /// <summary>
        /// Leaf payload, stored untyped and cast on each use according to meExpressionType. If the
        /// kind and the stored object disagree, the cast throws InvalidCastException.
        /// </summary>
        private object mobjSingleton;

        /// <summary>
        /// Operator applied by an operator node; leaf nodes never read it.
        /// </summary>
        private	OperatorType	mOpType;
		/// <summary>
		/// Left operand of a binary operator, or the only operand of a unary one.
		/// </summary>
		private	SALExpression	mOperand1;
		/// <summary>
		/// Right operand; null marks the node as unary. Analyze chooses its path by this null test,
		/// while the comparison branches in EmitOperation read it without checking.
		/// </summary>
		private	SALExpression	mOperand2;

        /// <summary>
        /// Type of the value this node leaves on the evaluation stack. Parents read it through
        /// ConvertedType when they pick their own types and IL. It is set by Analyze and keeps its
        /// default until then.
        /// </summary>
        private DataType        mConvertedType;
        /// <summary>
        /// Type both operands are widened to before the operator runs. EmitOperation passes each
        /// operand's ConvertedType and this value to TypeIsLessThan to decide whether to emit a
        /// conversion. Example: DLONG + DNUM gives DNUM here, so the DLONG operand is converted to
        /// System.Decimal first.
        /// </summary>
        private DataType        mCommonType;

        /// <summary>
        /// Handle that tags every error and emitted code line for this node. Analyze and
        /// ResolveConstant store it; ResolveConstantExpression and the Emit methods only read it.
        /// </summary>
        private int mhItem;

        /// <summary>
        /// Meaningful only after Analyze has run on this node.
        /// </summary>
        public DataType ConvertedType
        {
            get
            {
                return mConvertedType;
            }
        }

        /// <summary>
        /// Changing the operator after Analyze leaves the stored types as they were worked out for
        /// the old operator.
        /// </summary>
        public OperatorType OpType
        {
            get
            {
                return mOpType;
            }
            set
            {
                mOpType = value;
            }
        }

         /// <summary>
         /// There is no setter; operands are set only through InitVals.
         /// </summary>
         public SALExpression Operand1
        {
            get
            {
                return mOperand1;
            }
        }

        public SALExpression Operand2
        {
            get
            {
                return mOperand2;
            }
        }

        /// <summary>
        /// Setting this to ExpTypeOp without calling InitVals leaves both operands null, and
        /// Analyze would then fail when it reaches mOperand1.
        /// </summary>
        public ExpType ExpressionType
        {
            get
            {
                return meExpressionType;
            }
            set
            {
                meExpressionType = value;
            }
        }

        /// <summary>
        /// The object stored here must match ExpressionType, because each use casts it to the class
        /// for that kind.
        /// </summary>
        public object Singleton
        {
            get 
            { 
                return mobjSingleton;
            }
            set
            {
                mobjSingleton = value;
            }
        }

        /// <summary>
        /// Works out this node's types for a host function against the symbol table. Leaves hand
        /// off to their own Analyze and copy the result type back. Operator nodes analyze their
        /// children first, so the children's ConvertedType values exist before the operator table
        /// is consulted.
        /// </summary>
        public void Analyze(ISymbol hostFcn, SALSymbolTable st, int hItem)
        {
            // Stored first so that errors raised by the AnalyzeOperation helpers further down
            // carry this item's handle.
            mhItem = hItem;

            // A node whose kind is still 0 matches no case, and both of its types stay at their
            // default.
            switch (meExpressionType)
            {
                // A reference is analyzed by SALReference itself. Its result type is copied into
                // both fields because a leaf has no operands to reconcile.
                case ExpType.ExpTypeReference:
                    ((SALReference)mobjSingleton).Analyze(hostFcn, st, null, hItem);
                    mConvertedType = ((SALReference)mobjSingleton).ConvertedType;
                    mCommonType = mConvertedType;
                    break;
                // A function call's return type, as SALFunctionCall computes it, becomes this
                // node's type.
                case ExpType.ExpTypeFunctionCall:
                    ((SALFunctionCall)mobjSingleton).Analyze(hostFcn, st, hItem);
                    mConvertedType = ((SALFunctionCall)mobjSingleton).ConvertedType;
                    mCommonType = mConvertedType;
                    break;
                case ExpType.ExpTypeOp:
                    // The first operand is analyzed for both unary and binary operators.
                    mOperand1.Analyze(hostFcn, st, hItem);
                    // A null second operand selects the unary path below.
                    if (mOperand2 != null)
                    {
                        mOperand2.Analyze(hostFcn, st, hItem);
                        // Passes the children's result types; the helper either sets both type
                        // fields or reports an error and leaves them unchanged.
                        this.AnalyzeOperation(mOperand1.ConvertedType, mOperand2.ConvertedType);
                    }
                    else
                    {
                        // Any operator node with no second operand, whatever its operator, takes
                        // its operand's type unchanged. Example: a unary minus over a DNUM
                        // reference gives DNUM for both fields.
                        mConvertedType = mOperand1.ConvertedType;
                        mCommonType = mConvertedType;
                        // Unary minus on a literal is folded into the literal by flagging it
                        // negative. The literal then loads its own signed value, and EmitOperation
                        // skips the negation step for this case. Example: -5 loads -5 directly.
                        if (mOpType == OperatorType.OpUnaryMinus)
                        {
                            if (mOperand1.ExpressionType == ExpType.ExpTypeLiteral)
                            {
                                ((SALLiteral)mOperand1.Singleton).Negative = true;
                            }
                        }
                    }
                    break;
                // A literal resolves its own type from its text.
                case ExpType.ExpTypeLiteral:
                    ((SALLiteral)mobjSingleton).Analyze(hItem);
                    mConvertedType = ((SALLiteral)mobjSingleton).ConvertedType;
                    mCommonType = mConvertedType;
                    break;
            }
        }

        /// <summary>
        /// Sends a binary operation to the per-operator type table. Each helper either sets
        /// mCommonType and mConvertedType and returns, or records an error and leaves them.
        /// Operators with no case here, such as OpNot or OpNew, set nothing.
        /// </summary>
        public void AnalyzeOperation(DataType type1, DataType type2)
        {
            switch (mOpType)
            {
                case OperatorType.OpAdd:
                    AnalyzeOperationAdd(type1, type2);
                    break;
                case OperatorType.OpAnd:
                    AnalyzeOperationAnd(type1, type2);
                    break;
                case OperatorType.OpBitOr:
                    AnalyzeOperationBitOr(type1, type2);
                    break;
                case OperatorType.OpConcat:
                    AnalyzeOperationConcat(type1, type2);
                    break;
                case OperatorType.OpDivide:
                    AnalyzeOperationDivide(type1, type2);
                    break;
                case OperatorType.OpEquals:
                    AnalyzeOperationEquals(type1, type2);
                    break;
                case OperatorType.OpGreaterThan:
                    AnalyzeOperationGreaterThan(type1, type2);
                    break;
                case OperatorType.OpGTEquals:
                    AnalyzeOperationGTEquals(type1, type2);
                    break;
                case OperatorType.OpLessThan:
                    AnalyzeOperationLessThan(type1, type2);
                    break;
                case OperatorType.OpLTEquals:
                    AnalyzeOperationLTEquals(type1, type2);
                    break;
                case OperatorType.OpMultiply:
                    AnalyzeOperationMultiply(type1, type2);
                    break;
                case OperatorType.OpNotEquals:
                    AnalyzeOperationNotEquals(type1, type2);
                    break;
                case OperatorType.OpOr:
                    AnalyzeOperationOr(type1, type2);
                    break;
                case OperatorType.OpSub:
                    AnalyzeOperationSubtract(type1, type2);
                    break;
                // No table for unary minus: a node reaching here with this operator keeps whatever
                // types it already had.
                case OperatorType.OpUnaryMinus:
                    break;
            }
        }

        /// <summary>
        /// Type table for addition, keyed on the left type first. DDECIMAL with any numeric gives
        /// common DLONG and result DNUM. DNUM with any numeric gives DNUM for both. DLONG + DLONG
        /// stays DLONG for both. A date on the left plus a number gives a DDATE result. A date on
        /// the right is not handled: 3 + dt falls through to the error.
        /// </summary>
        private void AnalyzeOperationAdd(DataType type1, DataType type2)
        {
            switch (type1)
            {
                // Example: DDECIMAL + DLONG sets common DLONG and result DNUM.
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    // Both branches give the same pair (DNUM, DNUM).
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                // DLONG keeps integer arithmetic only with another DLONG; pairing it with DDECIMAL
                // or DNUM yields a DNUM result.
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DLONG;
                        return;
                    }
                    break;
                // Date plus a number keeps a date result. A DDECIMAL offset sets common DDECIMAL,
                // and a DNUM or DLONG offset sets common DNUM.
                case DataType.DDATE:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DDECIMAL;
                        mConvertedType = DataType.DDATE;
                        return;
                    }
                    else if (type2 == DataType.DNUM || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DDATE;
                        return;
                    }
                    break;
                // Undetermined and literal types have no row, so they reach the numeric-required
                // error like any unmatched pair.
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            // Not found, error.
            CompilationContext.ErrorEngine.Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, mhItem, "");

        }

        /// <summary>
        /// Logical AND accepts any pair drawn from DDECIMAL, DLONG, DNUM, DSTRING, DBOOLEAN and
        /// DDATE, and makes both types DBOOLEAN. Example: DLONG with DSTRING is accepted, while a
        /// DTIME on either side is rejected.
        /// </summary>
        private void AnalyzeOperationAnd(DataType type1, DataType type2)
        {
            if (type1 == DataType.DDECIMAL ||
                type1 == DataType.DLONG ||
                type1 == DataType.DNUM ||
                type1 == DataType.DSTRING ||
                type1 == DataType.DBOOLEAN ||
                type1 == DataType.DDATE)
            {
                if (type2 == DataType.DDECIMAL ||
                    type2 == DataType.DLONG ||
                    type2 == DataType.DNUM ||
                    type2 == DataType.DSTRING ||
                    type2 == DataType.DBOOLEAN ||
                    type2 == DataType.DDATE)
                {
                    mCommonType = DataType.DBOOLEAN;
                    mConvertedType = mCommonType;
                    return;
                }
            }

            // The error text is built from the operands' ConvertedType values, not from the
            // parameters, so the helper relies on both operands being set.
            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalTypeInteraction, ErrorSeverity.Error, mhItem,
                   mOperand1.ConvertedType.ToString() + " + " + mOperand2.ConvertedType.ToString());
        }

        /// <summary>
        /// Bitwise OR is accepted only when both sides are DLONG, and the result stays DLONG. Any
        /// other pair, for example DLONG with DNUM, reports numeric-required.
        /// </summary>
        private void AnalyzeOperationBitOr(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DLONG:
                    if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = mCommonType;
                        return;
                    }

                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Concatenation needs a DSTRING on the left and a DSTRING or DCOLUMNREFSTRING on the
        /// right, and the result is DSTRING. Because the common type is DSTRING, EmitOperation
        /// converts a DCOLUMNREFSTRING right operand with get_Value before String.Concat. A column
        /// string on the left is rejected.
        /// </summary>
        private void AnalyzeOperationConcat(DataType type1, DataType type2)
        {
            if (type1 == DataType.DSTRING &&
             (type2 == DataType.DSTRING || type2 == DataType.DCOLUMNREFSTRING))
            {
                mCommonType = DataType.DSTRING;
                mConvertedType = mCommonType;
            }
            else
                CompilationContext.ErrorEngine.Add(ErrorCode.CompileInvalidConcat, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Division uses the same numeric rows as addition but has no date rows. Example: DLONG /
        /// DLONG stays DLONG, so EmitOperationDivide emits the integer div opcode.
        /// </summary>
        private void AnalyzeOperationDivide(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                // As in addition, only DLONG / DLONG keeps a DLONG result; mixing in DDECIMAL or
                // DNUM produces DNUM.
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DLONG;
                        return;
                    }
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Equality always yields DBOOLEAN. Identical types are accepted whatever they are, and
        /// mixed numeric pairs take their common type from the arithmetic tables. DDATE and DTIME
        /// may be compared with each other, with common type DTIME.
        /// </summary>
        private void AnalyzeOperationEquals(DataType type1, DataType type2)
        {
            // The same-type shortcut covers strings, booleans and dates, and also undetermined
            // types, before any of the rows below are checked.
            if (type1 == type2)
            {
                mCommonType = type1;
                mConvertedType = DataType.DBOOLEAN;
                return;
            }

            switch (type1)
            {
                // Unlike addition, DDECIMAL = DDECIMAL never reaches this row because the shortcut
                // above handles it with common DDECIMAL.
                case DataType.DDECIMAL:
                    if (type2 == DataType.DNUM || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }

                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                // A date compared with a time, in either order, gets common type DTIME.
                case DataType.DDATE:
                    if (type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Greater-than yields DBOOLEAN. It uses the arithmetic numeric rows, lets DDATE and DTIME
        /// mix freely with common DTIME, and allows DSTRING only against DSTRING. There is no
        /// same-type shortcut, so DBOOLEAN &gt; DBOOLEAN reports an illegal comparison.
        /// </summary>
        private void AnalyzeOperationGreaterThan(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                // Date against date or time, and the DTIME row below, both set common DTIME.
                case DataType.DDATE:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                // A string compares only with another plain string; a DCOLUMNREFSTRING on the
                // right is rejected here, although concatenation accepts it.
                case DataType.DSTRING:
                    if (type2 == DataType.DSTRING)
                    {
                        mCommonType = DataType.DSTRING;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// The greater-or-equal table is identical to the greater-than table.
        /// </summary>
        private void AnalyzeOperationGTEquals(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DDATE:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DSTRING:
                    if (type2 == DataType.DSTRING)
                    {
                        mCommonType = DataType.DSTRING;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// The less-than table is identical to the greater-than table.
        /// </summary>
        private void AnalyzeOperationLessThan(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DDATE:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DSTRING:
                    if (type2 == DataType.DSTRING)
                    {
                        mCommonType = DataType.DSTRING;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// The less-or-equal table is identical to the greater-than table.
        /// </summary>
        private void AnalyzeOperationLTEquals(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DDATE:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE ||
                        type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DSTRING:
                    if (type2 == DataType.DSTRING)
                    {
                        mCommonType = DataType.DSTRING;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Multiplication uses the same rows as division: numeric operands only, and DLONG stays
        /// DLONG only when both sides are DLONG.
        /// </summary>
        private void AnalyzeOperationMultiply(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DLONG;
                        return;
                    }
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// The inequality table mirrors equality: identical types are always accepted, numeric
        /// pairs are mixed, date and time may be compared, and the result is DBOOLEAN.
        /// </summary>
        private void AnalyzeOperationNotEquals(DataType type1, DataType type2)
        {
            if (type1 == type2)
            {
                mCommonType = type1;
                mConvertedType = DataType.DBOOLEAN;
                return;
            }

            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DNUM || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DDATE:
                    if (type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DTIME:
                    if (type2 == DataType.DDATE)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DBOOLEAN;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalComparison, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Logical OR accepts the same six types on each side as AND and produces DBOOLEAN.
        /// </summary>
        private void AnalyzeOperationOr(DataType type1, DataType type2)
        {
            if (type1 == DataType.DDECIMAL ||
                type1 == DataType.DLONG ||
                type1 == DataType.DNUM ||
                type1 == DataType.DSTRING ||
                type1 == DataType.DBOOLEAN ||
                type1 == DataType.DDATE)
            {
                if (type2 == DataType.DDECIMAL ||
                    type2 == DataType.DLONG ||
                    type2 == DataType.DNUM ||
                    type2 == DataType.DSTRING ||
                    type2 == DataType.DBOOLEAN ||
                    type2 == DataType.DDATE)
                {
                    mCommonType = DataType.DBOOLEAN;
                    mConvertedType = mCommonType;
                    return;
                }
            }

            CompilationContext.ErrorEngine.Add(ErrorCode.CompileIllegalTypeInteraction, ErrorSeverity.Error, mhItem,
                   mOperand1.ConvertedType.ToString() + " + " + mOperand2.ConvertedType.ToString());
        }

        /// <summary>
        /// Subtraction matches addition for numbers and for date minus number, which yields a
        /// DDATE. It adds date minus date or time, which yields a DNUM with common DTIME. Example:
        /// d2 - d1 gives a number, while d1 - 3 gives a date.
        /// </summary>
        private void AnalyzeOperationSubtract(DataType type1, DataType type2)
        {
            switch (type1)
            {
                case DataType.DDECIMAL:
                    if (type2 == DataType.DDECIMAL ||
                        type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DNUM:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM ||
                        type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DLONG:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DNUM)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    else if (type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DLONG;
                        mConvertedType = DataType.DLONG;
                        return;
                    }
                    break;
                // A date is handled only on the left, so number minus date falls through to the
                // error.
                case DataType.DDATE:
                    if (type2 == DataType.DDECIMAL)
                    {
                        mCommonType = DataType.DDECIMAL;
                        mConvertedType = DataType.DDATE;
                        return;
                    }
                    else if (type2 == DataType.DNUM || type2 == DataType.DLONG)
                    {
                        mCommonType = DataType.DNUM;
                        mConvertedType = DataType.DDATE;
                        return;
                    }
                    else if (type2 == DataType.DDATE || type2 == DataType.DTIME)
                    {
                        mCommonType = DataType.DTIME;
                        mConvertedType = DataType.DNUM;
                        return;
                    }
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }

            // Not found, error.
            CompilationContext.ErrorEngine.Add(ErrorCode.CompileNumericRequired, ErrorSeverity.Error, mhItem, "");
        }

        /// <summary>
        /// Turns this node into an operator node; pass null for the second operand to make it
        /// unary. It does not clear Singleton or the computed types, so Analyze must still run
        /// afterwards. The return value is always true.
        /// </summary>
        public bool InitVals(OperatorType eOperatorType, SALExpression objOperand1, SALExpression objOperand2)
        {
            mOpType = eOperatorType;
            mOperand1 = objOperand1;
            mOperand2 = objOperand2;
            meExpressionType = ExpType.ExpTypeOp;
            return true;
        }

        /// <summary>
        /// Stores hItem so that errors from ResolveConstantExpression, which read the field, carry
        /// this item. Function calls and nodes whose kind was never set take the final branch.
        /// </summary>
        public string ResolveConstant(DataType constType, SALSymbolTable st, int hItem)
        {
            // This function returns the appropriate literal value (as a string) for an expression.
            // A failure to resolve will return an empty string.
            mhItem = hItem;

            if (meExpressionType == ExpType.ExpTypeLiteral)
            {
                // Leaves resolve themselves; a reference additionally needs the symbol table.
                return ((SALLiteral)mobjSingleton).ResolveConstant(constType, hItem);
            }
            else if (meExpressionType == ExpType.ExpTypeReference)
            {
                return ((SALReference)mobjSingleton).ResolveConstant(constType, st, hItem);
            }
            else if (meExpressionType == ExpType.ExpTypeOp)
            {
                // Operator trees fold recursively through their operands.
                return ResolveConstantExpression(constType, st, hItem);
            }
            else
            {
                // An error has occured.
                return "";
            }
        }

        /// <summary>
        /// Relies on mhItem already being set, normally by ResolveConstant, since its errors use
        /// the field rather than the hItem parameter. Folding runs at compile time on decimal
        /// values and has no type tables. Numeric text is parsed only for DNUM and DLONG targets;
        /// for other targets both numbers stay 0.
        /// </summary>
        public string ResolveConstantExpression(DataType constType, SALSymbolTable st, int hItem)
        {
            // This function returns the appropriate literal value (as a string) for an expression.
            // A failure to resolve will return an empty string.
            string	strLHS = "";
            string	strRHS = "";
            decimal	decLeft = 0;
            decimal	decRight = 0;

            // Each operand folds first. A failed child returns an empty string, which then fails
            // to parse below, so the failure spreads upward with a further SyntaxError.
            strLHS = mOperand1.ResolveConstant(constType, st, hItem);
            if (mOperand2 != null)
            {
                strRHS = mOperand2.ResolveConstant(constType, st, hItem);
            }

            // Parsing uses Convert.ToDecimal, which follows the current culture's number format. A
            // text such as "abc" throws, and the error is recorded with that text.
            if (constType == DataType.DNUM ||
                constType == DataType.DLONG)
            {
                try
                {
                    decLeft = Convert.ToDecimal(strLHS);
                }
                catch (Exception)
                {
                    // A severe error is logged and the empty string tells every caller up the tree
                    // that folding failed.
                    CompilationContext.ErrorEngine.Add(
                        new ErrorItem(ErrorCode.SyntaxError, ErrorSeverity.SevereError, mhItem, strLHS));
                    return "";
                }
                // For a unary node decRight stays 0, which only unary minus relies on.
                if (mOperand2 != null)
                {
                    try
                    {
                        decRight = Convert.ToDecimal(strRHS);
                    }
                    catch (Exception)
                    {
                        CompilationContext.ErrorEngine.Add(
                            new ErrorItem(ErrorCode.SyntaxError, ErrorSeverity.SevereError, mhItem, strRHS));
                        return "";
                    }
                }
            }

            // Operators without a case here, including comparisons, AND, OR and NOT, fold to an
            // empty string.
            switch (mOpType)
            {
                case OperatorType.OpAdd:
                    // Example: with a DLONG target, "2" and "3" parse to 2 and 3, and the result
                    // is "5". With "1.5" and "2" the result is "3.5"; the decimal sum is never
                    // narrowed to a whole number.
                    return (decLeft + decRight).ToString();
                case OperatorType.OpConcat:
                    // Concatenation folds only when the target is DSTRING; the two folded strings
                    // are joined unchanged.
                    if (constType != DataType.DSTRING)
                    {
                        CompilationContext.ErrorEngine.Add(
                            new ErrorItem(ErrorCode.CompileInvalidConcat, ErrorSeverity.SevereError, mhItem, ""));
                        return "";
                    }
                    else
                    {
                        return strLHS + strRHS;
                    }
                case OperatorType.OpDivide:
                    // A zero divisor would make decimal division throw DivideByZeroException, so
                    // it is reported as a syntax error and folding stops instead.
                    if (decRight == 0)
                    {
                        CompilationContext.ErrorEngine.Add(
                            new ErrorItem(ErrorCode.SyntaxError, ErrorSeverity.SevereError, mhItem, strRHS));
                        return "";
                    }
                    // Example: "6" / "4" gives "1.5" even for a DLONG target, because no
                    // truncation is done here.
                    return (decLeft / decRight).ToString();
                case OperatorType.OpMultiply:
                    return (decLeft * decRight).ToString();
                case OperatorType.OpSub:
                    return (decLeft - decRight).ToString();
                // Only the left value is used: "7" folds to "-7".
                case OperatorType.OpUnaryMinus:
                    return (-decLeft).ToString();
            }
            return "";
        }

        /// <summary>
        /// Pushes this node's value and returns true whatever happens. Leaves load themselves, and
        /// operator nodes delegate to EmitOperation. No conversion to a parent's type happens here;
        /// the parent asks for it through EmitTypeConversion. The template flag reaches only a
        /// reference at this level, since EmitOperation emits its operands with false.
        /// </summary>
        public bool Emit(bool emitAsTemplate)
        {
			// A node whose kind was never set emits nothing and leaves the stack unchanged.
			switch (meExpressionType)
			{
				case ExpType.ExpTypeLiteral:
					((SALLiteral)mobjSingleton).EmitLoad();
					break;
				case ExpType.ExpTypeReference:
					((SALReference)mobjSingleton).EmitLoad(false, emitAsTemplate);
					break;
				case ExpType.ExpTypeOp:
					EmitOperation();
					break;
				case ExpType.ExpTypeFunctionCall:
					((SALFunctionCall)mobjSingleton).Emit();
					break;
			}

            return true;
        }

        /// <summary>
        /// Expects a value of this node's ConvertedType on top of the stack and emits IL that
        /// converts it to newType. Pairs not listed emit nothing, so the value stays as it was.
        /// Callers include EmitOperation, after an operand's TypeIsLessThan check.
        /// </summary>
        public void EmitTypeConversion(DataType newType)
        {
			// Filled by AddLocalVar through ref with the slot number of the new local, which the
			// SQL statement branch uses.
			int nIndex = 0;

            switch (mConvertedType)
            {
                // An int64 value becomes System.Decimal through its constructor. For DDECIMAL or
                // DPARAMDECIMAL it is then wrapped as SalDecimal. For DNLONG it goes through
                // SalLong's implicit operator, and for variant or undetermined it is boxed as
                // Int64.
                case DataType.DLONG:
                    if (newType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj, "instance void [mscorlib]System.Decimal::.ctor(int64)", mhItem);
                    }
                    else if (newType == DataType.DDECIMAL ||
                        newType == DataType.DPARAMDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj,
                            "instance void [mscorlib]System.Decimal::.ctor(int64)",
                            mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal " +
                             "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Implicit" +
                             "(valuetype [mscorlib]System.Decimal)", mhItem);
                    }
                    else if (newType == DataType.DNLONG)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalLong " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalLong::op_Implicit" +
                            "(int64)", mhItem);
                    }
                    else if (newType == DataType.DVARIANT
                        || newType == DataType.DUNDETERMINED)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Box, "[mscorlib]System.Int64", mhItem);
                    }
                    break;
                // Only DNLONG to DDECIMAL is handled, through SalDecimal's implicit operator from
                // SalLong.
                case DataType.DNLONG:
                    if (newType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Implicit" +
                            "(valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalLong)", mhItem);
                    }
                    break;
                // Takes two steps: SalDecimal is unwrapped to System.Decimal, then Decimal's
                // explicit conversion to int64 drops the fraction. Example: 2.7 becomes 2. A value
                // outside the int64 range makes that conversion throw OverflowException at run
                // time.
                case DataType.DDECIMAL:
                    if (newType == DataType.DLONG)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [mscorlib]System.Decimal " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Explicit" +
                            "(valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal)", mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "int64 [mscorlib]System.Decimal::op_Explicit(valuetype [mscorlib]System.Decimal)", mhItem);
                    }
                    break;
                // A System.Decimal is wrapped as SalDecimal, and a column decimal target gets the
                // same wrapping.
                case DataType.DNUM:
                    if (newType == DataType.DDECIMAL || newType == DataType.DCOLUMNREFDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Implicit" +
                            "(valuetype [mscorlib]System.Decimal)", mhItem);
                    }
                    break;
                // A DateTime becomes SalDate through its implicit operator.
                case DataType.DTIME:
                    if (newType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Implicit" +
                            "(valuetype [mscorlib]System.DateTime)", mhItem);
                    }
                    break;
                // To turn a string into a SQL statement object, the string already on the stack is
                // discarded and re-emitted after the new object's reference, so it arrives as the
                // setter's argument. The expression's IL therefore appears twice, and the first
                // result is thrown away.
                case DataType.DSTRING:
                    if (newType == DataType.DSQLSTATEMENT)
                    {
                        // must create an instance of a SalSqlStatement and copy this string into it.
                        CompilationContext.EmitEngine.AddLocalVar(DataType.DSQLSTATEMENT, ref nIndex);
                        // Drops the string pushed by the caller's earlier Emit of this node.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Pop, mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_1, mhItem); // directly call new, bypassing setter validate method.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj,
                            "instance void [SalDatabase3]AppConverters.SalCompatibility.Database.SqlStatement::.ctor(bool)", mhItem);
                        // Store then reload: the local keeps one reference for the final load, and
                        // the copy on the stack becomes the setter's target.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Stloc, nIndex.ToString(), mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldloc, nIndex.ToString(), mhItem);
                        // Pushes the string again, now above the object reference.
                        this.Emit(false);
                        // Consumes both the reference and the string, leaving nothing on the
                        // stack.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt,
                            "instance void [SalDatabase3]AppConverters.SalCompatibility.Database.SqlStatement::set_SQLStatement(string)", mhItem);
                        // Leaves the statement object on the stack as the converted value.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldloc, nIndex.ToString(), mhItem);
                    }
                    break;
                // A column decimal becomes a System.Decimal through get_Value. Asking for the
                // column type itself still emits code: get_NullableValue, which yields a
                // SalDecimal.
                case DataType.DCOLUMNREFDECIMAL:
                    if (newType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "instance valuetype [mscorlib]System.Decimal [SalWindowsM]AppConverters.SalCompatibility.Windows.SalColumnDecimal::get_Value()", mhItem);
                    }
                    else if (newType == DataType.DCOLUMNREFDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt,
                            "instance valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal " +
                            "[SalWindowsM]AppConverters.SalCompatibility.Windows.SalColumnDecimal::get_NullableValue()", mhItem);
                    }
                    break;
                // A column string yields its text through get_Value for both targets. This is the
                // conversion EmitOperation emits when TypeIsLessThan reports a column string
                // against DSTRING.
                case DataType.DCOLUMNREFSTRING:
                    if (newType == DataType.DSTRING || newType == DataType.DCOLUMNREFSTRING)
                    {
                        // Must call SalColumnString::get_Value, which returns a string.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "instance string [SalWindowsM]AppConverters.SalCompatibility.Windows.SalColumnString::get_Value()", mhItem);
                    }
                    break;
                // A column date yields a SalDate through get_NullableValue when its own type is
                // requested.
                case DataType.DCOLUMNREFDATE:
                    if (newType == DataType.DCOLUMNREFDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Callvirt,
                            "instance valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate " +
                            "[SalWindowsM]AppConverters.SalCompatibility.Windows.SalColumnDate::get_NullableValue()", mhItem);
                    }
                    break;
                // These types have no conversions and pass through unchanged.
                case DataType.DTHREEDDATE:
                    break;
                case DataType.DPARAMSTRING:
                    break;
                case DataType.DUNDETERMINED:
                    break;
                case DataType.DLITERAL:
                    break;
            }
        }

        /// <summary>
        /// Emits the operator in stack order: the left operand is pushed and widened first, then
        /// the right, so the top of the stack holds the right value as the binary opcodes and op_
        /// methods expect. Widening is decided only by TypeIsLessThan against mCommonType from
        /// Analyze. Example: DLONG + DNUM converts the DLONG side to System.Decimal, then calls
        /// Decimal::op_Addition.
        /// </summary>
        private void EmitOperation()
        {
            mOperand1.Emit(false);

            if (TypeIsLessThan(mOperand1.ConvertedType, mCommonType))
            {
                mOperand1.EmitTypeConversion(mCommonType);
            }

            // A unary node pushes only its first operand.
            if (mOperand2 != null)
            {
                mOperand2.Emit(false);
                if (TypeIsLessThan(mOperand2.ConvertedType, mCommonType))
                {
                    mOperand2.EmitTypeConversion(mCommonType);
                }
            }

            switch (mOpType)
            {
                case OperatorType.OpAdd:
                    EmitOperationAdd();
                    break;
                case OperatorType.OpAnd:
                    // IL and combines the two values already on the stack. Both sides are always
                    // evaluated, because nothing here branches.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.And, mhItem);
                    break;
                case OperatorType.OpBitOr:
                    // Bitwise OR of two int64 values, matching the DLONG-only rule in analysis.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Or, mhItem);
                    break;
                case OperatorType.OpConcat:
                    // Joins two strings; a column string operand has already been converted by
                    // get_Value.
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                        "string [mscorlib]System.String::Concat(string,string)", mhItem);
                    break;
                case OperatorType.OpDivide:
                    EmitOperationDivide();
                    break;
                // The comparison type is picked by precedence: DDECIMAL on either side, then DNUM,
                // then DDATE, then DTIME, then two strings, otherwise ceq. The op_Equality
                // signature names each operand by its own ConvertedType through
                // Parser.LongDataType. These branches read mOperand2 without a null check, so they
                // need a binary node.
                case OperatorType.OpEquals:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_Equality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_Equality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Equality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_Equality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                        // String op_Equality compares the text of the two strings, not the
                        // references.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.String::op_Equality(string,string)", mhItem);
                    }
                    else
                    {
                        // Remaining types such as DLONG or DBOOLEAN are compared directly as stack
                        // values with ceq.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ceq, mhItem);
                    }
                    break;
                // Follows the same precedence chain as equality, calling each type's
                // op_GreaterThan.
                case OperatorType.OpGreaterThan:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_GreaterThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_GreaterThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_GreaterThan(" +
                            Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_GreaterThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                        // String.Compare returns negative, zero or positive; comparing it with 0
                        // gives a bool. Example: "b" against "a" is positive, so cgt pushes 1.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "int32 [mscorlib]System.String::Compare(string,string)", mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Cgt, mhItem);
                    }
                    else
                    {
                        // Fallback for other types, for example two DLONG values, compared as
                        // signed integers.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Cgt, mhItem);
                    }
                    break;
                // Follows the same precedence chain, calling each type's op_GreaterThanOrEqual.
                case OperatorType.OpGTEquals:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_GreaterThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_GreaterThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_GreaterThanOrEqual(" +
                            Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_GreaterThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                    }
                    break;
                // Mirrors greater-than with op_LessThan, and with clt in the string and fallback
                // cases.
                case OperatorType.OpLessThan:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_LessThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_LessThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_LessThan(" +
                            Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_LessThan(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                        // Example: "a" against "b" compares negative, so clt against 0 pushes 1.
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "int32 [mscorlib]System.String::Compare(string,string)", mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Clt, mhItem);
                    }
                    else
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Clt, mhItem);
                    }
                    break;
                // Follows the same precedence chain, calling each type's op_LessThanOrEqual.
                case OperatorType.OpLTEquals:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_LessThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_LessThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_LessThanOrEqual(" +
                            Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_LessThanOrEqual(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                    }
                    break;
                case OperatorType.OpMultiply:
                    EmitOperationMultiply();
                    break;
                case OperatorType.OpNew:
                    break;
                // Logical NOT compares the value with 0: a true value of 1 gives 0, and 0 gives 1.
                // It is reached through a unary node, which Analyze gives its operand's type.
                case OperatorType.OpNot:
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ceq, mhItem);
                    break;
                // Follows the equality precedence chain, calling each type's op_Inequality.
                case OperatorType.OpNotEquals:
                    if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                        mOperand2.ConvertedType == DataType.DDECIMAL)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                            "SalDecimal::op_Inequality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DNUM ||
                        mOperand2.ConvertedType == DataType.DNUM)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.Decimal::op_Inequality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DDATE ||
                        mOperand2.ConvertedType == DataType.DDATE)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Inequality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DTIME ||
                        mOperand2.ConvertedType == DataType.DTIME)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "bool [mscorlib]System.DateTime::op_Inequality(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                            Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
                    }
                    else if (mOperand1.ConvertedType == DataType.DSTRING &&
                        mOperand2.ConvertedType == DataType.DSTRING)
                    {
                    }
                    break;
                // IL or on the two stacked values; both operands have already been evaluated.
                case OperatorType.OpOr:
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Or, mhItem);
                    break;
                case OperatorType.OpSub:
                    EmitOperationSubtraction();
                    break;
                case OperatorType.OpUnaryMinus:
                    // A literal operand loads its own sign (see Analyze).
                    if (mOperand1.ExpressionType == ExpType.ExpTypeLiteral)
                        break;
                    // A SalDecimal has to be unwrapped to System.Decimal before it can be negated,
                    // and it is wrapped again afterwards. Example: 2.5 becomes -2.5 and is
                    // returned as a SalDecimal.
                    if (mConvertedType == DataType.DDECIMAL)
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [mscorlib]System.Decimal " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Explicit" +
                            "(valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal)", mhItem);
                    // Decimal values use op_UnaryNegation. Everything else, for example a DLONG,
                    // uses the neg opcode.
                    if (mConvertedType == DataType.DDECIMAL || mConvertedType == DataType.DNUM)
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [mscorlib]System.Decimal [mscorlib]System.Decimal::op_UnaryNegation(valuetype [mscorlib]System.Decimal)", mhItem);
                    else
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Neg, mhItem);
                    if (mConvertedType == DataType.DDECIMAL)
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                            "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal " +
                            "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDecimal::op_Implicit" +
                            "(valuetype [mscorlib]System.Decimal)", mhItem);
                    break;
            }

        }

        /// <summary>
        /// Dispatches on the operand types left on the stack. A date on the left selects one of
        /// SalDate's op_Addition overloads. Otherwise DDECIMAL on either side selects SalDecimal,
        /// then DNUM selects System.Decimal, and the remaining case, two DLONG values, uses the add
        /// opcode, which wraps silently on int64 overflow.
        /// </summary>
        private void EmitOperationAdd()
        {
            if (mOperand1.ConvertedType == DataType.DDATE)
            {
                // The SalDate plus SalDate overload is declared to return System.Decimal.
                if (mOperand2.ConvertedType == DataType.DDATE)
                {
                    // Date + Date
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                        "valuetype [mscorlib]System.Decimal " +
                        "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Addition(" +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate," +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate)", mhItem);
                }
                else if (mOperand2.ConvertedType == DataType.DDECIMAL ||
                    mOperand2.ConvertedType == DataType.DLONG ||
                    mOperand2.ConvertedType == DataType.DNUM)
                {
                    // Date + Decimal
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate " +
                        "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Addition(" +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate," +
                        "valuetype [mscorlib]System.Decimal)", mhItem);
                }
            }
            else if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                mOperand2.ConvertedType == DataType.DDECIMAL)
            {
                // The SalDecimal overload is picked by each operand's own ConvertedType, and its
                // declared return type is System.Decimal.
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                    "SalDecimal::op_Addition(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                    Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
            }
            else if (mOperand1.ConvertedType == DataType.DNUM ||
                mOperand2.ConvertedType == DataType.DNUM)
            {
                // Both operands are already System.Decimal here: a DLONG side was widened in
                // EmitOperation because the common type is DNUM.
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[mscorlib]System.Decimal::op_Addition(valuetype [mscorlib]System.Decimal, " +
                    "valuetype [mscorlib]System.Decimal)", mhItem);
            }
            else
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Add, mhItem);
            }

        }

        /// <summary>
        /// Uses the same precedence as addition but has no date case. The final div on two int64
        /// values truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. An integer zero
        /// divisor throws DivideByZeroException at run time.
        /// </summary>
        private void EmitOperationDivide()
        {
            if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                mOperand2.ConvertedType == DataType.DDECIMAL)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                    "SalDecimal::op_Division(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                    Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
            }
            else if (mOperand1.ConvertedType == DataType.DNUM ||
                mOperand2.ConvertedType == DataType.DNUM)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[mscorlib]System.Decimal::op_Division(valuetype [mscorlib]System.Decimal, " +
                    "valuetype [mscorlib]System.Decimal)", mhItem);
            }
            else
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Div, mhItem);
            }
        }

        /// <summary>
        /// Uses the same precedence as division; the final mul on two int64 values wraps silently
        /// on overflow.
        /// </summary>
        private void EmitOperationMultiply()
        {
            if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                mOperand2.ConvertedType == DataType.DDECIMAL)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                    "SalDecimal::op_Multiply(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                    Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
            }
            else if (mOperand1.ConvertedType == DataType.DNUM ||
                mOperand2.ConvertedType == DataType.DNUM)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[mscorlib]System.Decimal::op_Multiply(valuetype [mscorlib]System.Decimal, " +
                    "valuetype [mscorlib]System.Decimal)", mhItem);
            }
            else
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Mul, mhItem);
            }
        }

        /// <summary>
        /// Date subtraction mirrors addition. SalDate minus SalDate returns a System.Decimal, which
        /// matches the DNUM result Analyze gives date minus date. SalDate minus a number returns a
        /// SalDate. Other cases use the SalDecimal, Decimal or sub opcode precedence.
        /// </summary>
        private void EmitOperationSubtraction()
        {
            if (mOperand1.ConvertedType == DataType.DDATE)
            {
                if (mOperand2.ConvertedType == DataType.DDATE)
                {
                    // Date - Date
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                        "valuetype [mscorlib]System.Decimal " +
                        "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Subtraction(" +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate," +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate)", mhItem);
                }
                else if (mOperand2.ConvertedType == DataType.DDECIMAL ||
                    mOperand2.ConvertedType == DataType.DLONG ||
                    mOperand2.ConvertedType == DataType.DNUM)
                {
                    // Date - Decimal
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate " +
                        "[SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate::op_Subtraction(" +
                        "valuetype [SalNumberDate]AppConverters.SalCompatibility.SalSystem.SalDate," +
                        "valuetype [mscorlib]System.Decimal)", mhItem);
                }
            }
            else if (mOperand1.ConvertedType == DataType.DDECIMAL ||
                mOperand2.ConvertedType == DataType.DDECIMAL)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[SalNumberDate]AppConverters.SalCompatibility.SalSystem." +
                    "SalDecimal::op_Subtraction(" + Parser.LongDataType(mOperand1.ConvertedType, "") + ", " +
                    Parser.LongDataType(mOperand2.ConvertedType, "") + ")", mhItem);
            }
            else if (mOperand1.ConvertedType == DataType.DNUM ||
                mOperand2.ConvertedType == DataType.DNUM)
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Call,
                    "valuetype [mscorlib]System.Decimal " +
                    "[mscorlib]System.Decimal::op_Subtraction(valuetype [mscorlib]System.Decimal, " +
                    "valuetype [mscorlib]System.Decimal)", mhItem);
            }
            else
            {
                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Sub, mhItem);
            }

        }

        /// <summary>
        /// Decides whether an operand needs widening to the node's common type. Only three targets
        /// ever trigger it: DDECIMAL widens anything that is not already DDECIMAL, DNUM widens only
        /// DLONG, and DSTRING widens only DCOLUMNREFSTRING. Examples: (DLONG, DNUM) gives true;
        /// (DNUM, DLONG) and (DDATE, DTIME) give false.
        /// </summary>
        private bool TypeIsLessThan(DataType typeInQuestion, DataType minimumType)
        {
            // Adjusts for the priority of enumerated types, and returns true if the "typeInQuestion" is
            // at a lower priority than the minimumType.
            if (minimumType == DataType.DDECIMAL)
            {
                if (typeInQuestion != DataType.DDECIMAL)
                {
                    // LHS not decimal, but RHS is. Force LHS to decimal.
                    return true;
                }
            }
            else if (minimumType == DataType.DNUM)
            {
                if (typeInQuestion == DataType.DLONG)
                {
                    // LHS long, but RHS num. Force LHS to number.
                    return true;
                }
            }
            else if (minimumType == DataType.DSTRING)
            {
                if (typeInQuestion == DataType.DCOLUMNREFSTRING)
                {
                    // LHS DCOLUMNREFSTRING, but RHS string. Force LHS to string.
                    return true;
                }
            }
            // Every other pairing, including a common type of DLONG or DTIME, emits no conversion.
            return false;
        }
    }
}

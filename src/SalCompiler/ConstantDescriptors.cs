/*
 * Enumerations naming token data kinds, dot forms in references, statement kinds and operators.
 */
namespace Elmerio.Sal.Compiler
{
    public enum TokenDataType
    { TokenDataNone, TokenDataString, TokenDataInt, TokenDataDecimal, TokenDataHex, TokenDataDate, TokenDataFloat}

    /// <summary>
    /// Numbering starts at 1 here and in the two enums below, so their default value 0 matches no
    /// named member, while TokenDataType defaults to TokenDataNone.
    /// </summary>
    public enum DotType { NoDot=1, Dot, DoubleDot, FunCall}

    public enum StatementType { StateCall=1, StateSet, StateWhile, StateLoop, StateIf, StateElse, StateElseIf, StateBreak, 
                StateWhen, StateReturn, StateSelect, StateCase, StateDefault, StateOn, StateComment, StateError}

    public enum OperatorType { OpMultiply=1, OpDivide, OpAdd, OpSub, OpUnaryMinus, OpBitAnd, OpBitOr, 
                OpAnd, OpOr, OpNot, OpConcat, OpEquals, OpNotEquals, OpLessThan, 
                OpGreaterThan, OpLTEquals, OpGTEquals, OpUnaryPlus, OpNew }
}

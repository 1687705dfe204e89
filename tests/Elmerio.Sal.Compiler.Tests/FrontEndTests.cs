/*
 * Tests the front end without emitting: Tokenizer and Token on single lines, Parser building
 * expression trees and throwing SALParseException with a reason code, and SALStatement.Parse
 * keeping a statement's constant and comment.
 */
using System.Linq;
using Xunit;

namespace Elmerio.Sal.Compiler.Tests
{
    public class FrontEndTests
    {
        [Fact]
        public void TokenizeGivesEachKindOfToken()
        {
            // Renders each token as type, data type and text for comparison.
            string[] Tokens(string line)
            {
                Tokenizer tokenizer = new Tokenizer();
                tokenizer.Tokenize(line);
                return tokenizer.Tokens.Cast<Token>().Select(t => t.TokenType + " " + t.DataType + " " + t.Text).ToArray();
            }

            // The tab is skipped like a blank, string text drops its quotes, and a comment keeps
            // the blank after the exclamation mark.
            Assert.Equal(new[]
            {
                "TokenIdentifier TokenDataNone nTotal",
                "TokenOperator TokenDataNone <=",
                "TokenLiteral TokenDataInt 10",
                "TokenOperator TokenDataNone !=",
                "TokenIdentifier TokenDataNone x",
                "TokenOperator TokenDataNone ||",
                "TokenLiteral TokenDataString a b",
                "TokenLiteral TokenDataDecimal 3.5",
                "TokenLiteral TokenDataHex 0x1F",
                "TokenLiteral TokenDataDate 2024-05-01",
                "TokenComment TokenDataNone  done",
            }, Tokens("nTotal <= 10 != x\t|| 'a b' 3.5 0x1F 2024-05-01 ! done"));

            // An operator may end the line.
            Assert.Equal(new[] { "TokenIdentifier TokenDataNone nA", "TokenOperator TokenDataNone >" }, Tokens("nA >"));
            // In single quotes \' becomes a plain quote; in double quotes the backslashes stay in
            // the text. A dot after a name is an operator token.
            Assert.Equal(new[]
            {
                "TokenLiteral TokenDataString it's",
                "TokenLiteral TokenDataString a \\\"b\\\"",
                "TokenIdentifier TokenDataNone x",
                "TokenOperator TokenDataNone .",
            }, Tokens("'it\\'s' \"a \\\"b\\\"\" x."));
            // 0x with no hex digits splits into the integer 0 and the name x.
            Assert.Equal(new[] { "TokenLiteral TokenDataInt 0", "TokenIdentifier TokenDataNone x" }, Tokens("n = 0x").Skip(2));
            // 1E gives the integer 1 and the name E, not an exponent form.
            Assert.Equal(new[] { "TokenLiteral TokenDataInt 1", "TokenIdentifier TokenDataNone E" }, Tokens("1E"));

            int end = 0;
            // A comment starting at index 2 runs to the end of the line, so the end position is 8,
            // the line's length.
            Assert.True(new Token().Tokenize("a ! done", 2, ref end));
            Assert.Equal(8, end);
        }

        [Fact]
        public void TokenizeRefusesACharacterNoTokenTakes()
        {
            // An unknown character and an unterminated string both fail as SyntaxError.
            SALParseException e = Assert.Throws<SALParseException>(() => new Tokenizer().Tokenize("a @ b"));
            Assert.Equal(ErrorCode.SyntaxError, e.FailureReason);
            e = Assert.Throws<SALParseException>(() => new Tokenizer().Tokenize("s = 'open"));
            Assert.Equal(ErrorCode.SyntaxError, e.FailureReason);
        }

        [Fact]
        public void ParseBuildsTheExpressionTree()
        {
            DemoApp app = new DemoApp();
            // Multiplication binds tighter, so the root is the addition of a and b * c.
            SALExpression sum = app.Expression("a + b * c");
            Assert.Equal(OperatorType.OpAdd, sum.OpType);
            Assert.Equal("a", ((SALReference)sum.Operand1.Singleton).BaseText);
            Assert.Equal(OperatorType.OpMultiply, sum.Operand2.OpType);

            SALExpression call = app.Expression("F(a, 2)");
            Assert.Equal(SALExpression.ExpType.ExpTypeFunctionCall, call.ExpressionType);
            // A call's arguments are kept as one expression each, in order.
            SalExpressionList args = ((SALFunctionCall)call.Singleton).args;
            Assert.Equal("a", ((SALReference)args[0].Singleton).BaseText);
            Assert.Equal("2", ((SALLiteral)args[1].Singleton).Text);

            SALReference element = (SALReference)app.Expression("n[i + 1]").Singleton;
            Assert.Equal("n", element.BaseText);
            // The index expression of an array element is kept unevaluated in ArrayExpressions.
            Assert.Equal(OperatorType.OpAdd, ((SALExpression)element.ArrayExpressions[0]).OpType);
        }

        [Fact]
        public void ParseSetReturnsTheLValue()
        {
            string comment = "";
            SALReference lValue = null;
            // With isSet true the target comes back through lValue, and the result is the
            // right-hand side with the comment split off.
            SALExpression value = new Parser().Parse("nTotal = 1 ! one", true, ref comment, ref lValue);
            Assert.Equal("nTotal", lValue.BaseText);
            Assert.Equal("1", ((SALLiteral)value.Singleton).Text);
        }

        /// <summary>
        /// Each malformed line throws with its own reason code, always as SevereError.
        /// </summary>
        [Theory]
        [InlineData("(a + b", false, ErrorCode.ParserErrMissingParen)]
        [InlineData("a b", false, ErrorCode.ParserErrExtraTokens)]
        [InlineData("a +", false, ErrorCode.ParserErrMissingOperand)]
        [InlineData("n[1", false, ErrorCode.ParserErrMissingCloseBrack)]
        [InlineData("a#", false, ErrorCode.ParserErrMissingIntegerAfterPound)]
        [InlineData("nTotal 1", true, ErrorCode.ParserErrMissingEQIn)]
        [InlineData("1 = a", true, ErrorCode.ParserErrLeftExpNotRef)]
        public void ParseErrorsGiveTheirCode(string text, bool isSet, ErrorCode expected)
        {
            string comment = "";
            SALReference lValue = null;
            SALParseException e = Assert.Throws<SALParseException>(() => new Parser().Parse(text, isSet, ref comment, ref lValue));
            Assert.Equal(expected, e.FailureReason);
            Assert.Equal(ErrorSeverity.SevereError, e.FailureSeverity);
        }

        [Fact]
        public void StatementParseKeepsTheConstantAndTheComment()
        {
            DemoApp app = new DemoApp();
            SALStatement breakOut = new SALStatement();
            // Break keeps its label text as StateConstant and has no expression to parse.
            breakOut.Parse(StatementType.StateBreak, "OuterLoop ! leave", new Parser(), app.Function);
            Assert.Equal("OuterLoop", breakOut.StateConstant);
            Assert.Equal(" leave", breakOut.Comment);
            Assert.Null(breakOut.StateExpression);

            SALStatement set = new SALStatement();
            // A set splits into the target reference and the value expression.
            set.Parse(StatementType.StateSet, "nTotal = nPrice", new Parser(), app.Function);
            Assert.Equal("nTotal", set.StateLExpression.BaseText);
            Assert.Equal(SALExpression.ExpType.ExpTypeReference, set.StateExpression.ExpressionType);
        }
    }
}

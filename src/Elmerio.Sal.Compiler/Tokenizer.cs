namespace Elmerio.Sal.Compiler
{
    /// <summary> Splits a line of SAL into its tokens.
    /// </summary>
    public class Tokenizer
    {
        private TokenList mTokens = new TokenList();

        /// <summary> The tokens of the line, in order.
        /// </summary>
        public TokenList Tokens
        {
            get { return mTokens; }
        }

        /// <summary> Tokenizes the line, skipping blanks and tabs between tokens.
        /// Throws a SALParseException on a character no token takes.
        /// </summary>
        /// <param name="strLine">The line of SAL.</param>
        public void Tokenize(string strLine)
        {
            int lPos = 0;
            int lEndPos = 0;

            while (lPos < strLine.Length)
            {
                if (strLine[lPos] == ' ' || strLine[lPos] == '\t')
                {
                    lPos++;
                    continue;
                }

                Token token = new Token();
                if (!token.Tokenize(strLine, lPos, ref lEndPos))
                {
                    throw new SALParseException(ErrorCode.SyntaxError, ErrorSeverity.SevereError);
                }
                mTokens.Add(token);
                lPos = lEndPos;
            }
        }

        /// <summary> The character code of the first character of the string.
        /// </summary>
        public static int Asc(string strText)
        {
            return strText[0];
        }
    }
}

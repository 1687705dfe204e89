using System;
using System.Text.RegularExpressions;

namespace Elmerio.Sal.Compiler
{
    /// <summary> Token that combines a data item, such as a keyword or a
    /// number that has been identified, with some meta information.
    /// </summary>
    public class Token
    {
        #region constants
        /// <summary>
        /// ASCII codes of '0', '9', 'A', 'a', 'F', 'f' and '.', compared with the values
        /// Tokenizer.Asc returns.
        /// </summary>
        const int ANSI_0 = 48;
        const int ANSI_9 = 57;
        const int ANSI_UPPER_A = 65;
        const int ANSI_LOWER_A = 97;
        const int ANSI_UPPER_F = 70;
        const int ANSI_LOWER_F = 102;
        const int ANSI_DOT = 46;

        const string STR_QUOTE = "\"";
        const string STR_SINGLEQUOTE = "'";
        const string STR_DOT = ".";
        /// <summary>
        /// Hex token text always starts with this lowercase prefix, whatever case the input used.
        /// </summary>
        const string gstrHexLitPrefix = "0x";
        #endregion constants

        /// <summary>
        /// Values start at 1, so a new Token's type is 0, which names no member. ToString reports
        /// it as "Missing Token Type".
        /// </summary>
        public enum SalTokenType
        {
            TokenOperator = 1,
            TokenLiteral = 2,
            TokenIdentifier = 3,
            TokenComment = 4
        }

        SalTokenType meTokenType;
        /// <summary> The type of token available </summary>
        /// <see cref="SalTokenType" />
        public SalTokenType TokenType
        {
            get { return meTokenType; }
            set { meTokenType = value; }
        }

        string mstrText;
        /// <summary> The data contained in the token, normalized.
        /// </summary>
        public string Text
        {
            get { return mstrText; }
            set { mstrText = value; }
        }

        TokenDataType meDataType;
        /// <summary> The data type of the token -- "kind of" understood
        /// by the class.  For example, if the TokenType is a literal,
        /// this helps understand if the Text is supposed to be a string,
        /// integer, floating point, or whatever.
        /// </summary>
        /// <see cref="TokenDataType" />
        public TokenDataType DataType
        {
            get { return meDataType; }
            set { meDataType = value; }
        }

        /// <summary> Given a start position in the input string, return
        /// a token describing the first token at that position (priority
        /// is dealt with at other levels). The Token object is populated
        /// with the data, including the position in the input string of
        /// the token.
        /// </summary>
        /// <param name="strInput">The input string.</param>
        /// <param name="lStartPos">The start position in the input string.</param>
        /// <param name="lEndPos">OUT: The position after processing.</param>
        /// <returns>bool denoting success.</returns>
        public bool Tokenize(string strInput, int lStartPos, ref int lEndPos)
        {
            bool bSuccess;
            string strTokenText;
            SalTokenType eTokenType;
            TokenDataType eTokenDataType;
            int lStrInputLen;
            int lAdvanceBy;
            int lChrPos;

            lStrInputLen = strInput.Length;

            lChrPos = lStartPos;
            bSuccess = true;

            // At or past the end of input nothing is read. The method returns true and leaves the
            // token fields and lEndPos unchanged, so callers must check the position themselves.
            if (lStrInputLen > lStartPos) 
            {
                eTokenType = SalTokenType.TokenOperator;
                eTokenDataType = TokenDataType.TokenDataNone;
                strTokenText = strInput.Substring(lChrPos, 1);
                // default the length of the token string. 1
                // covers many cases, ie, if not specified, we are 
                // probably talking about an operator or some
                // such?
                lAdvanceBy = 1;
                int iNextChr;
                switch (strTokenText)
                {
                    case "(":
                    case ")":
                    case "[":
                    case "]":
                    case "+":
                    // A "-" is always an operator here. A negative number arrives as "-" followed
                    // by the digits.
                    case "-":
                    case ",":
                    case "*":
                    case "/":
                    case "&":
                    case "=":
                    case "#":
                        break;
                    case "|":
                        if (lChrPos + 1 < lStrInputLen)
                        {
                            if (strInput.Substring(lChrPos + 1, 1) == "|")
                            {
                                strTokenText = "||";
                                lAdvanceBy = 2;
                            }
                        }
                        break;
                    case "<":
                    case ">":
                        // Only "<=" and ">=" are joined, so "<>" comes out as two tokens.
                        if (lChrPos + 1 < lStrInputLen)
                        {
                            if (strInput.Substring(lChrPos + 1, 1) == "=")
                            {
                                strTokenText = strInput.Substring(lChrPos, 2);
                                lAdvanceBy = 2;
                            }
                        }
                        break;
                    case ".":
                        // like: ".5"
                        iNextChr = lChrPos + 1 < lStrInputLen ? Tokenizer.Asc(strInput.Substring(lChrPos + 1, 1)) : 0;
                        if (iNextChr >= ANSI_0 && iNextChr <= ANSI_9)
                        {
                            // It's a number
                            bSuccess = TokenizeNumber(strInput, ref eTokenDataType, lChrPos, ref lAdvanceBy, ref strTokenText);
                            eTokenType = SalTokenType.TokenLiteral;
                        }
                        else if (iNextChr == ANSI_DOT)
                        {
                            // It's a "dot dot" (prob only occurs in a range?)
                            // like: ".5.2"
                            strTokenText = "..";
                            lAdvanceBy = 2;
                        }
                        else
                        {
                            strTokenText = ".";
                            lAdvanceBy = 1;
                        }
                        break;
                    case "!":
                        // The length check keeps the peek in range. A "!" as the last character
                        // becomes an empty comment and advances 1.
                        if (strInput.Length > (lChrPos + 1) && strInput.Substring(lChrPos + 1, 1) == "=")
                        {
                            strTokenText = "!=";
                            lAdvanceBy = 2;
                        }
                        else
                        {
                            // It's a comment. Take the whole thing.
                            strTokenText = strInput.Substring(lChrPos + 1, lStrInputLen - lChrPos - 1);
                            eTokenType = SalTokenType.TokenComment;
                            eTokenDataType = TokenDataType.TokenDataNone;
                            lAdvanceBy = lStrInputLen - lChrPos;
                        }
                        break;
                    default:
                        // Any other character that is not a letter, underscore, digit or quote
                        // makes this return false, whitespace included. The token and lEndPos then
                        // stay as they were.
                        bSuccess = TokenizeNonOperator(strInput, 
                            ref eTokenType, ref eTokenDataType, 
                            ref strTokenText, lChrPos, ref lAdvanceBy);
                        break;
                };

                // Fields and lEndPos change only on success, so a failed call leaves the previous
                // token intact.
                if (bSuccess)
                {
                    meTokenType = eTokenType;
                    meDataType = eTokenDataType;
                    mstrText = strTokenText;
                    // The end position follows the consumed input, which can differ from the
                    // length of Text. For "5." Text is "5.0" but only 2 characters are consumed,
                    // and string quotes are consumed but not kept.
                    lEndPos = lChrPos + lAdvanceBy;
                }
            }

            return bSuccess;
        }

        /// <summary> Utility routine that returns a string listing of this
        /// token. Used in debugging. Not sure if this is a good way to
        /// override ToString.
        /// </summary>
        /// <returns> string useful for debugging.</returns>
        public override string ToString()
        {
            string strRet;

            if (meTokenType == SalTokenType.TokenOperator)
            {
                strRet = "Operator:    " + mstrText;
            }
            else if (meTokenType == SalTokenType.TokenLiteral)
            {
                switch (meDataType)
                {
                    case TokenDataType.TokenDataNone:
                        strRet = "Missing Data Type";
                        break;
                    case TokenDataType.TokenDataString:
                        strRet = "Literal(str): \"" + mstrText + "\"";
                        break;
                    case TokenDataType.TokenDataInt:
                        strRet = "Literal(int): " + mstrText;
                        break;
                    case TokenDataType.TokenDataDecimal:
                        strRet = "Literal(dec): " + mstrText;
                        break;
                    case TokenDataType.TokenDataHex:
                        strRet = "Literal(hex): " + mstrText;
                        break;
                    case TokenDataType.TokenDataDate:
                        strRet = "Literal(dte): " + mstrText;
                        break;
                    case TokenDataType.TokenDataFloat:
                        strRet = "Literal(flt): " + mstrText;
                        break;
                    default:
                        strRet = "Invalid data type";
                        break;
                }
            }
            else if (meTokenType == SalTokenType.TokenIdentifier)
            {
                strRet = "Identifier:   " + mstrText;
            }
            else if (meTokenType == SalTokenType.TokenComment)
            {
                strRet = "Comment:      " + mstrText;
            }
            else
            {
                strRet = "Missing Token Type";
            }

            return strRet;
        }
        #region Utility routines
        /// <summary> utility to help identify a non-operator token in the
        /// string.  Primarily we are identifying identifiers or 
        /// literals.
        /// </summary>
        /// <param name="strInput">The input.</param>
        /// <param name="eTokenType">The current token type</param>
        /// <param name="eTokenDataType">The current token's data type</param>
        /// <param name="strTokenText">The current token</param>
        /// <param name="lStartPos">The start position</param>
        /// <param name="lAdvanceBy">How far to advance</param>
        /// <returns>Success indicator</returns>       
        bool TokenizeNonOperator(string strInput, ref SalTokenType eTokenType, ref TokenDataType eTokenDataType, ref string strTokenText, int lStartPos, ref int lAdvanceBy)
        {
            string strData;
            bool bFound = false;

            strData = strInput.Substring(lStartPos, 1);

            if (IsChar(strData) || (strData == "_"))
            {
                // It's an identifier, so tokenize it.
                bFound = TokenizeIdentifier(strInput, ref eTokenType, ref eTokenDataType, ref strTokenText, lStartPos, ref lAdvanceBy);
            }
            else if (IsDigit(strData))
            {
                // It's a number
                bFound = TokenizeNumberDateLiteral(strInput, ref eTokenDataType, ref lStartPos, ref lAdvanceBy, ref strTokenText);
                eTokenType = SalTokenType.TokenLiteral;
            }
            else if ((strData == STR_SINGLEQUOTE) || (strData == STR_QUOTE))
            {
                // It's a string.
                bFound = TokenizeStringLiteralCS(strInput, lStartPos, ref lAdvanceBy, ref strTokenText, strData);
                eTokenType = SalTokenType.TokenLiteral;
                eTokenDataType = TokenDataType.TokenDataString;
            }
            return bFound;
        }
        // These TokenizeStringLiteral routines take in the whole string and
        // deal with removing any "stray" escape sequences.  I think a better approach
        // would be to run a pre-pass over the whole input file and correct all of the
        // strings, then work from that point on with the assumption that the
        // input program is fully normalized. The current approach slows the whole
        // thing down (if just slightly).

        /// <summary> Given an input string, start position, and quote type
        /// that begins the string, retrieve the full text of the string
        /// and remove any stray escape sequences. This is VB style.
        /// </summary>
        /// <param name="strInput">The input / self-refer</param>
        /// <param name="lStartPos">Where to start</param>
        /// <param name="lAdvanceBy">OUT: how far to move</param>
        /// <param name="strTokenText">OUT: the string text</param>
        /// <param name="strStringType">" or '</param>
        /// <returns>success indicator</returns>
        bool TokenizeStringLiteral(ref string strInput, int lStartPos, ref int lAdvanceBy, ref string strTokenText, string strStringType)
        {
            int lChrPos;
            bool bFoundQuote = false;
            int lRangeStart;
            bool bEscape;
            string strCurr;

            // String assumption: ' and " are different, so if we hit a ", we
            // only end on a "

            lChrPos = lStartPos;
            lRangeStart = lChrPos + 1;
            bEscape = false;
            strTokenText = "";

            do
            {
                lChrPos = lChrPos + 1;
                strCurr = lChrPos < strInput.Length ? strInput.Substring(lChrPos, 1) : "";
                switch (strCurr)
                {
                    case "\"":
                    case "'":
                        if (bEscape)
                        {
                            // SBL doesn't understand \' in a string, so replace it with '
                            if (strCurr == "\"")
                            {
                                // Here an escaped double quote becomes a doubled quote "" instead
                                // of \".
                                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + "\"\"";
                                lRangeStart = lChrPos + 1;
                            }
                            else
                            {
                                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + "'";
                                lRangeStart = lChrPos + 1;
                            }
                        }
                        else
                        {
                            if (strCurr == strStringType)
                            {
                                bFoundQuote = true;
                            }
                            else
                            {
                                if (strCurr == STR_QUOTE)
                                {
                                    // need to include a quote
                                    strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart + 1) + "\"";
                                    lRangeStart = lChrPos + 1;
                                }
                            }
                        }
                        bEscape = false;
                        break;
                    case "\\":
                        if (bEscape)
                        {
                            // \\ is an actual backslash
                            strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos- lRangeStart);
                            lRangeStart = lChrPos + 1;
                            bEscape = false;
                        }
                        else
                        {
                            bEscape = true;
                        }
                        break;
                    default:
                        if (bEscape)
                        {
                            strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + strCurr;
                            lRangeStart = lChrPos + 1;
                        }
                        bEscape = false;
                        break;
                }
            } while (!bFoundQuote && strCurr != "");

            if (bFoundQuote)
            {
                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart);
                lAdvanceBy = lChrPos - lStartPos + 1;
            }

            return bFoundQuote;
        }		

        /// <summary> Retrieve a C# oriented string token from the input
        /// string, starting at the indicated position. Return the token,
        /// etc, back to the caller.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <param name="strTokenText"></param>
        /// <param name="strStringType"></param>
        /// <returns></returns>
        bool TokenizeStringLiteralCS(string strInput, int lStartPos, ref int lAdvanceBy, ref string strTokenText, string strStringType)
        {
            int lChrPos;
            bool bFoundQuote = false;
            int lRangeStart;
            bool bEscape;
            string strCurr;

            // String assumption: ' and " are different, so if we hit a ", we
            // only end on a "

            lChrPos = lStartPos;
            lRangeStart = lChrPos + 1;
            bEscape = false;
            strTokenText = "";

            do
            {
                lChrPos = lChrPos + 1;
                // Past the end strCurr becomes "", which matches no quote or backslash case and
                // ends the loop. An unterminated string returns false and leaves lAdvanceBy
                // untouched.
                strCurr = lChrPos < strInput.Length ? strInput.Substring(lChrPos, 1) : "";
                switch (strCurr)
                {
                    case "\"":
                    case "'":
                        if (bEscape)
                        {
                            if (strCurr == "\"")
                            {
                                // An escaped double quote is kept in C# form. The backslash before
                                // it is dropped from the copied range and added back with the
                                // quote, so \" stays \".
                                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + "\\\"";
                                lRangeStart = lChrPos + 1;
                            }
                            else
                            {
                                // An escaped single quote loses its backslash and does not close
                                // the string: 'it\'s' yields it's.
                                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + "'";
                                lRangeStart = lChrPos + 1;
                            }
                        }
                        else
                        {
                            // Only the quote character that opened the string closes it. The other
                            // kind is treated as content.
                            if (strCurr == strStringType)
                            {
                                bFoundQuote = true;
                            }
                            else
                            {
                                // An unescaped double quote inside a single-quoted string is
                                // written as \" so the text can sit inside C# double quotes.
                                // Example: 'say "hi"' yields say \"hi\" and advances 10.
                                if (strCurr == STR_QUOTE)
                                {
                                    // need to include a quote
                                    strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart) + "\\\"";
                                    lRangeStart = lChrPos + 1;
                                }
                            }
                        }
                        bEscape = false;
                        break;
                    case "\\":
                        if (bEscape)
                        {
                            // A doubled backslash only clears the escape flag. Both backslashes
                            // stay in the pending range and are copied unchanged later, so a\\b
                            // stays a\\b.
                            bEscape = false;
                        }
                        else
                        {
                            bEscape = true;
                        }
                        break;
                    default:
                        if (bEscape)
                        {
                            // Any other escaped character is copied without its backslash: 'a\nb'
                            // yields anb.
                            strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart - 1) + strCurr;
                            lRangeStart = lChrPos + 1;
                        }
                        bEscape = false;
                        break;
                }
            } while (!bFoundQuote && strCurr != "");


            if (bFoundQuote)
            {
                // Flush the rest of the range up to the closing quote. Neither quote is ever part
                // of the text.
                strTokenText = strTokenText + strInput.Substring(lRangeStart, lChrPos - lRangeStart);
                // Counts both quotes, so the caller's end position lands just after the closing
                // quote.
                lAdvanceBy = lChrPos - lStartPos + 1;
            }

            return bFoundQuote;
        }

        /// <summary> Take the current position in the input string, and
        /// find the longest sequence of digits available. Extract these
        /// digits (up to how long they are) to make an integer literal
        /// from them. This helps deal with, for example, precendence
        /// issues that may be seen.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="eTokenDataType"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <param name="strTokenText"></param>
        /// <returns></returns>
        bool TokenizeNumberDateLiteral(string strInput, ref TokenDataType eTokenDataType, ref int lStartPos, ref int lAdvanceBy, ref string strTokenText)
        {
            bool bRetVal;
            int lTmpLen = 0;

            bRetVal = true;

            // IsMatch is not anchored, but the substring is exactly as long as the pattern, so a
            // match covers all ten characters: four digits, dash, two digits, dash, two digits.
            if (strInput.Length > lStartPos + 9 && Regex.IsMatch(strInput.Substring(lStartPos, 10), @"\d{4}-\d{2}-\d{2}"))
            {
                // Each length test ensures the next substring lies fully inside the input: 19
                // characters for the time part, 26 for the fraction.
                if (strInput.Length > lStartPos + 10 + 8)
                {
                    // The time part is a dash and three two-digit groups. The "." in the pattern
                    // accepts any separator except a newline.
                    if (Regex.IsMatch(strInput.Substring(lStartPos + 10, 9), @"-\d{2}.\d{2}.\d{2}"))
                    {
                        if (strInput.Length > lStartPos + 10 + 9 + 6)
                        {
                            // An optional six-digit fraction follows any one separator, making the
                            // whole token 26 characters.
                            if (Regex.IsMatch(strInput.Substring(lStartPos + 19, 7), @".\d{6}"))
                            {
                                lAdvanceBy = 26;
                            }
                            else
                            {
                                lAdvanceBy = 19;
                            }
                        }
                        else
                        {
                            lAdvanceBy = 19;
                        }
                    }
                    else
                    {
                        lAdvanceBy = 10;
                    }
                }
                else
                {
                    lAdvanceBy = 10;
                }
                eTokenDataType = TokenDataType.TokenDataDate;
                strTokenText = strInput.Substring(lStartPos, lAdvanceBy);
            }
            // Not a date ... hmmm .... maybe hex.
            else if ((strInput.Length - lStartPos) >= 2 && strInput.Substring(lStartPos, 2).ToUpper() == "0X")
            {
                //Extract Hex
                EatHex(ref strInput, lStartPos + 2, ref lTmpLen);
                if (lTmpLen > 0)
                {
                    lAdvanceBy = 2 + lTmpLen;
                    // The prefix is rewritten in lowercase, so "0XFF" yields "0xFF". The digits
                    // keep their case.
                    strTokenText = gstrHexLitPrefix + strInput.Substring(lStartPos + 2, lTmpLen);
                    eTokenDataType = TokenDataType.TokenDataHex;
                }
                else
                {
                    // With no hex digit after the prefix this falls back to a plain number. "0xg"
                    // yields the integer "0" and leaves "xg" for later.
                    bRetVal = TokenizeNumber(strInput, ref eTokenDataType, lStartPos, ref lAdvanceBy, ref strTokenText);
                }
            }
            else
            {
                bRetVal = TokenizeNumber(strInput, ref eTokenDataType, lStartPos, ref lAdvanceBy, ref strTokenText);
            }

            return bRetVal;
        }
        /// <summary> Extract an integer, decimal, or float value from
        /// the input string. Determine the highest priority numeric
        /// value (for if you have something like "1.123").
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="eTokenDataType"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <param name="strTokenText"></param>
        /// <returns></returns>
        bool TokenizeNumber(string strInput, ref TokenDataType eTokenDataType, int lStartPos, ref int lAdvanceBy, ref string strTokenText)
        {
            int iTmpLen = 0;	// as integer
            int lStrInputLen;	// as long;
            int lCurrPos;	// as long
            int lExpPos;
            string strNextChar;
            bool bRetVal;
            bool bAppendZero = false;

            // This can be an integer, a decimal, or floating point.

            // start extracting until no longer a digit. Then if there's a
            // decimal you know it is a dec; but if it has an E right after a decimel then
            // it's Floating.

            lStrInputLen = strInput.Length;
            // Starts as an integer and is raised to decimal or float only by what follows the
            // digits.
            eTokenDataType = TokenDataType.TokenDataInt;

            bRetVal = EatDigits(strInput, lStartPos, ref iTmpLen);

            lCurrPos = lStartPos + iTmpLen;

            if (lCurrPos < lStrInputLen)
            {
                if (strInput.Substring(lCurrPos, 1) == STR_DOT)
                {
                    lCurrPos = lCurrPos + 1;
                    bRetVal = EatDigits(strInput, lCurrPos, ref iTmpLen);

                    lCurrPos = lCurrPos + iTmpLen;
                    if (iTmpLen == 0)
                    {
                        // A trailing dot gets a "0" appended to the text only. "5." gives "5.0"
                        // while lAdvanceBy stays 2.
                        bAppendZero = true;
                    }
                    eTokenDataType = TokenDataType.TokenDataDecimal;
                }
            }

            if (lCurrPos < lStrInputLen)
            {
                // Not floating --- now assume that input is well formed
                // (if it was not it would take more processing)

                if (strInput.Substring(lCurrPos, 1).ToUpper() == "E")
                {
                    lExpPos = lCurrPos;
                    lCurrPos = lCurrPos + 1;
                    strNextChar = lCurrPos < lStrInputLen ? strInput.Substring(lCurrPos, 1) : "";
                    if (strNextChar == "-" || strNextChar == "+")
                    {
                        lCurrPos = lCurrPos + 1;
                    }
                    bRetVal = EatDigits(strInput, lCurrPos, ref iTmpLen);

                    // An "E" without exponent digits is not consumed. "1e" gives the integer "1"
                    // and leaves "e" for the next token.
                    if (iTmpLen == 0)
                    {
                        // Not a valid float
                        lCurrPos = lExpPos;
                    }
                    else
                    {
                        lCurrPos = lCurrPos + iTmpLen;
                        // Example: "1.5e-3" gives the float text "1.5e-3" and advances 6.
                        eTokenDataType = TokenDataType.TokenDataFloat;
                    }
                }
            }

            lAdvanceBy = lCurrPos - lStartPos;
            strTokenText = strInput.Substring(lStartPos, lAdvanceBy);
            if (bAppendZero)
            {
                strTokenText = strTokenText + "0";
            }

            return true;
        }

        /// <summary> Extract an identifier from the input stream -- keywords,
        /// etc, are identifiers and it depends on the every ending.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="eTokenType"></param>
        /// <param name="eTokenDataType"></param>
        /// <param name="strTokenText"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <returns></returns>
        bool TokenizeIdentifier(string strInput, ref SalTokenType eTokenType, ref TokenDataType eTokenDataType, ref string strTokenText, int lStartPos, ref int lAdvanceBy)
        {
            int lChrPos;
            bool bDone = false;
            bool bInvalidChar = false;
            long lStrInputLen;

            lStrInputLen = strInput.Length;
            lChrPos = lStartPos;
            do
            {
                // The caller has already checked the first character, so the scan starts one past
                // it.
                lChrPos = lChrPos + 1;
                if (lChrPos < lStrInputLen) 
                {
                    string strNext = strInput.Substring(lChrPos, 1);
                    // Letters, digits and underscore continue the identifier. IsLetterOrDigit also
                    // accepts non-ASCII letters and digits.
                    bInvalidChar = !IsAlphaNumeric(strNext) && strNext != "_";
                }
                else 
                {
                    bDone = true;
                }
            } while (!bDone && !bInvalidChar);

            lAdvanceBy = lChrPos - lStartPos;
            // Text keeps the original case even for operator keywords: "And" gives operator text
            // "And".
            strTokenText = strInput.Substring(lStartPos, lAdvanceBy);

            string strUpperVers;

            // "new" is matched only in lowercase. "New" or "NEW" uppercases to "NEW" and stays an
            // identifier, while AND, OR and NOT match in any case.
            strUpperVers =
                ((strTokenText == "new")
                ? strTokenText : strTokenText.ToUpper());

            switch (strUpperVers)
            {
                case "AND":
                case "OR":
                case "NOT":
                case "new":
                    eTokenType = SalTokenType.TokenOperator;
                    break;
                default:
                    eTokenType = SalTokenType.TokenIdentifier;
                    break;
            }
            return true;
        }

        /// <summary> Read a hex number from the input string, starting at
        /// the given position.
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <returns></returns>
        bool EatHex(ref string strInput, int lStartPos, ref int lAdvanceBy)
        {
            int lChrPos;
            bool bDone = false;
            long lStrInputLen;

            lStrInputLen = strInput.Length;
            lChrPos = lStartPos;

            while (!bDone)
            {

                // Past the end the code is 0, which ends the loop. lAdvanceBy is 0 when no hex
                // digit follows.
                int iChr = lChrPos < lStrInputLen ? Tokenizer.Asc(strInput.Substring(lChrPos, 1)) : 0;

                if (iChr >= ANSI_0 && iChr <= ANSI_9) 
                {
                    lChrPos = lChrPos + 1;

                    if (!(lChrPos < lStrInputLen)) 
                        bDone = true;
                }
                else if (iChr >= ANSI_UPPER_A && iChr <= ANSI_UPPER_F) 
                {

                    lChrPos = lChrPos + 1;

                    if (!(lChrPos < lStrInputLen)) 
                        bDone = true;
                }
                else if (iChr >= ANSI_LOWER_A && iChr <= ANSI_LOWER_F) 
                {

                    lChrPos = lChrPos + 1;

                    if (!(lChrPos < lStrInputLen)) 
                        bDone = true;
                }
                else 
                {
                    bDone = true;
                }
            }

            lAdvanceBy = lChrPos - lStartPos;

            return true;
        }

        /// <summary> Extract digits from the input string starting at
        /// the given position.  The routine extracts as many digits
        /// as it finds, until it runs out or encounters a non-integer
        /// digit. This value is returned in lAdvanceBy
        /// </summary>
        /// <param name="strInput"></param>
        /// <param name="lStartPos"></param>
        /// <param name="lAdvanceBy"></param>
        /// <returns></returns>
        bool EatDigits(string strInput, int lStartPos, ref int lAdvanceBy)
        {
            int lChrPos;
            bool bDone = false;
            long lStrInputLen;

            lStrInputLen = strInput.Length;
            lChrPos = lStartPos;

            do
            {
                if (lChrPos < lStrInputLen) 
                {
                    int iChr = Tokenizer.Asc(strInput.Substring(lChrPos, 1));
                    if (iChr >= ANSI_0 && iChr <= ANSI_9) 
                    {
                        lChrPos = lChrPos + 1;
                    }
                    else 
                    {
                        bDone = true;
                    }
                }
                else 
                {
                    bDone = true;
                }
            } while (!bDone);

            // Zero when the first character is not a digit or lStartPos is at the end. The method
            // always returns true.
            lAdvanceBy = lChrPos - lStartPos;
            return true;
        }

        /// <summary> Helper routine to see if a token is alphabetic.
        /// </summary>
        /// <param name="strText"></param>
        /// <returns>bool indicating success.</returns>
        bool IsChar(string strText)
        {
            // Callers pass one character. An empty string would make Char.IsLetter throw.
            return System.Char.IsLetter(strText, 0);
        }

        /// <summary> Helper routine to see if a token is alphanumeric.
        /// </summary>
        /// <param name="strText"></param>
        /// <returns>Indication of success.</returns>
        bool IsAlphaNumeric(string strText)
        {
            return System.Char.IsLetterOrDigit(strText, 0);
        }

        /// <summary>
        /// Unlike IsChar, only ASCII 0 to 9 count here.
        /// </summary>
        bool IsDigit(string strText)
        {
            int iChr = Tokenizer.Asc(strText);

            return (iChr >= ANSI_0 && iChr <= ANSI_9);
        }
        #endregion
    }
}

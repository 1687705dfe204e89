using System;
using System.Reflection.Emit;
using Elmerio.Sal.SymbolTable;

namespace Elmerio.Sal.Compiler
{
    public class SALLiteral
    {
        private String mstrText;
        private TokenDataType meDataType;
        private bool mNegative = false;
        private DataType mConvertedType;
        private int mhItem;

        public DataType ConvertedType
        {
            get { return mConvertedType;}
        }

        public TokenDataType DataType
        {
            get { return meDataType; }
            set { meDataType = value; }
        }

        public bool Negative
        {
            get { return mNegative; }
            set { mNegative = value; }
        }

        public String Text
        {
            get { return mstrText; }
            set { mstrText = value; }
        }


        /// <summary>
        /// Integer literals become Number, which is loaded as int64 by Ldc_I8. As an array index
        /// they become Long, which is loaded as int32 by Ldc_I4. Other token kinds leave the
        /// converted type unchanged.
        /// </summary>
        public void Analyze(int hItem, bool arrayIdx)
        {
            mhItem = hItem;

            switch (meDataType)
            {
                    // Decide what the data type of this literal is.
                    // Store that information as a converted type.
                    case TokenDataType.TokenDataInt:
                        if (!arrayIdx)
                            mConvertedType = SymbolTable.DataType.Number;
                        else
                            mConvertedType = SymbolTable.DataType.Long;
                    break;

                    case TokenDataType.TokenDataDate:
                        mConvertedType = SymbolTable.DataType.Date;
                    break;     

                    case TokenDataType.TokenDataDecimal:
                    case TokenDataType.TokenDataFloat:
                        mConvertedType = SymbolTable.DataType.SalNumber;
                        break;

                    case TokenDataType.TokenDataString:
                        mConvertedType = SymbolTable.DataType.String;
                     break;
            }
        }

        public void Analyze(int hItem)
        {
            Analyze(hItem, false);
        }

        // Load up the literal as a constant.
        public bool EmitLoad()
        {
            string strTime = "";
            string[] date_segs, time_segs;
            long val;
            int loop;

            switch (meDataType)
            {
                case TokenDataType.TokenDataString:
                    // This code escapes any existing y newline characters in the string, so that
                    // the string literal is not broken over multiple lines..
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldstr, "\"" + mstrText.Replace(Environment.NewLine, "\\n") + "\"", mhItem);
                    break;
                case TokenDataType.TokenDataInt:
                    if (mConvertedType == SymbolTable.DataType.Number)
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I8, (mNegative ? "-" : "") + mstrText, mhItem);
                    }
                    else
                    {
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, (mNegative ? "-" : "") + mstrText, mhItem);
                    }
                    break;
                case TokenDataType.TokenDataDecimal:
                case TokenDataType.TokenDataFloat:
                    // These get converted to a double (real).  This is a pain in the too.  We
                    // have a string with some unknown number of digits after the decimal.  
                    // In SAL, these get created by the 'construct(Number)' function.
                    int indexOfDot = mstrText.IndexOf(".");
                    string strNum = mstrText.Replace(".", "");
                    // Convert.ToInt64 throws on anything but digits and on values outside the
                    // 64-bit range. The mantissa therefore never needs the high word.
                    long unscaledValue = Convert.ToInt64(strNum);
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, "0x" + ((int)unscaledValue).ToString("x"), mhItem);        // This is the low order word
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, "0x" + ((int)(unscaledValue >> 32)).ToString("x"), mhItem);        // This is the mid order word
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);        // This is the high order word, which is always 0
                    
                    // Load the sign.  This one is kind of useless..
                    if (mNegative)
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_1, mhItem);
                    else
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);

                    // Load the 8 bit unsigned integer that has the exponent.  This is just going
                    // to be the distance of the decimal from the final digit of the number, I'd
                    // think, right?
                    if (indexOfDot >= 0)
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_S, (strNum.Length - indexOfDot).ToString(), mhItem);
                    else
                        CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);

                    // And finally, construct a new decimal..
                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj, "instance void [mscorlib]System.Decimal::.ctor(int32, int32, int32, bool, uint8)", mhItem);
                    break;

                case TokenDataType.TokenDataDate:
                    // Assumption..  because I am lazy.  The split method will only emit the Y, M and D
                    // which is the first three.  Anything emitted after that is going to be either
                    // the hour, or the hour minute.  Not done to generic hour:minute:second right now.
                    strTime = mstrText.Replace('-', ',');
                    date_segs = strTime.Split(',');
                    if (date_segs.Length >= 3)
                    {
                        // We are going to have trouble detecting two digit integers here because
                        // they get loaded off the stack with a trailing 'i4.s'  %#$@#$%@##$.
                        for (loop = 0; loop < 3; loop++)
                        {
                            val = Convert.ToInt64(date_segs[loop]);
                            // ldc.i4.s takes a signed byte, so the short form is used only below
                            // 127. Larger values are written in hex with ldc.i4.
                            if (val < 127)
                                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_S, val.ToString(), mhItem);
                            else
                                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, "0x" + val.ToString("x"), mhItem);
                        }

                        if (date_segs.Length == 4)
                        {
                            // Add the hour and the minutes..
                            time_segs = date_segs[3].Split('.');

                            for (loop = 0; loop < time_segs.Length; loop++)
                            {
                                // Only the fourth time part is divided: 500000 becomes 500
                                // milliseconds.
                                val = Convert.ToInt64(time_segs[loop]) / (loop == 3 ? 1000 : 1);    // microseconds to milliseconds
                                if (val < 127)
                                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_S, val.ToString(), mhItem);
                                else
                                    CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4, "0x" + val.ToString("x"), mhItem);
                            }

                            // I don't think this is ever actually possible.. but..
                            for (loop = time_segs.Length; loop < 4; loop++)
                                CompilationContext.EmitEngine.AddCodeLine(OpCodes.Ldc_I4_0, mhItem);

                            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj, "instance void [mscorlib]System.DateTime::.ctor(int32, int32, int32, int32, int32, int32, int32)", mhItem);
                        }
                        else
                            CompilationContext.EmitEngine.AddCodeLine(OpCodes.Newobj, "instance void [mscorlib]System.DateTime::.ctor(int32, int32, int32)", mhItem);
                    }
                    break;
            }

            return true;
        }

        // This function is for resolving constant values in the compiler.  
        // This is used for default parameters right now.  I haven't
        // decided if it is exclusively used for that purpose or not.
        // This returns a string, because it is faster.
        public string ResolveConstant(DataType constType, int hItem)
        {
            mhItem = hItem;
            switch (constType)
            {
                case SymbolTable.DataType.String:
                    if (meDataType != TokenDataType.TokenDataString)
                    {
                        CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidConstantType, ErrorSeverity.SevereError, mhItem, ""));
                        return "";
                    }

                    break;
                case SymbolTable.DataType.Number:
                case SymbolTable.DataType.SalNumber:
                    if ((meDataType == TokenDataType.TokenDataDate) || (meDataType == TokenDataType.TokenDataString))
                    {
                        CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidConstantType, ErrorSeverity.SevereError, mhItem, ""));
                        return "";
                    }

                    // Special case..  if the data type is TokenDataHex, then we want to resolve the 
                    // value to a true integer, so the assignment can fit in a Number or a Long
                    // or whatever..
                    if (meDataType == TokenDataType.TokenDataHex)
                    {
                        // Convert.ToInt32 with base 16 throws for more than eight hex digits.
                        // Eight-digit values above 7FFFFFFF come back negative.
                        return Convert.ToInt32(mstrText, 16).ToString();
                    }

                    break;
                case SymbolTable.DataType.Date:
                    if (meDataType != TokenDataType.TokenDataDate)
                    {
                        CompilationContext.ErrorEngine.Add(new ErrorItem(ErrorCode.CompileInvalidConstantType, ErrorSeverity.SevereError, mhItem, ""));
                        return "";
                    }
                    break;
                case SymbolTable.DataType.Boolean:
                    // This can load a TRUE or FALSE as a string.
                    // It shouldn't ever fail..
                    break;

            }

            // Boolean and every type not listed return the text unchecked.
            return mstrText;
        }
    }
}

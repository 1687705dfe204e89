namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// One error found while compiling: its code, severity, the hItem of the statement and a detail text.
    /// </summary>
    public class ErrorItem
    {
        private ErrorCode mCode;
        private ErrorSeverity mSeverity;
        private int mhItem;
        private string mText;
        private string mMessage;

        /// <summary>
        /// ErrorSeverity.Default takes the default severity of the code.
        /// </summary>
        public ErrorItem(ErrorCode code, ErrorSeverity severity, int hItem, string text)
        {
            ErrorLookupItem description = ErrorDescriptions.Lookup(code);
            mCode = code;
            mSeverity = severity == ErrorSeverity.Default ? description.DefaultSeverity : severity;
            mhItem = hItem;
            mText = text;
            mMessage = description.Message;
        }

        public ErrorCode Code
        {
            get { return mCode; }
        }

        public ErrorSeverity Severity
        {
            get { return mSeverity; }
        }

        public int hItem
        {
            get { return mhItem; }
        }

        public string Text
        {
            get { return mText; }
        }

        /// <summary>
        /// The message of the error code.
        /// </summary>
        public string Message
        {
            get { return mMessage; }
        }

        /// <summary>
        /// Severity, code number, code name, hItem, message and text, as the error_messages resource lays them out.
        /// </summary>
        public override string ToString()
        {
            return string.Format(Resources.error_messages, mSeverity, (int)mCode, mCode, mhItem, mMessage, mText);
        }
    }
}

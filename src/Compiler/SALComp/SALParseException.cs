/*
 * Exception that carries the error code and severity of a failed parse; both are set once by the
 * constructor, can only be read afterwards, and the base message is left at its default.
 */
using System;

namespace Elmerio.Sal.Compiler
{
    public class SALParseException : Exception
    {
        public ErrorCode FailureReason
        {
            get { return mFailureReason; }
        }

        public ErrorSeverity FailureSeverity
        {
            get { return mFailureSeverity; }
        }

        public SALParseException(ErrorCode reason, ErrorSeverity severity)
            : base()
        {
            mFailureReason = reason;
            mFailureSeverity = severity;
        }

        private ErrorCode mFailureReason;
        private ErrorSeverity mFailureSeverity;
    }
}

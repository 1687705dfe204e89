using System.Collections.Generic;
using Elmerio.Sal.Compiler;

namespace Elmerio.Platform.ErrorEngine
{
    /// <summary>
    /// Collects the errors of a compilation, in the order they are reported.
    /// </summary>
    public class ErrorEngine
    {
        private List<ErrorItem> mItems = new List<ErrorItem>();

        /// <summary>
        /// The errors reported so far.
        /// </summary>
        public IList<ErrorItem> Items
        {
            get { return mItems; }
        }

        public void Add(ErrorItem item)
        {
            mItems.Add(item);
        }

        public void Add(ErrorCode code, ErrorSeverity severity, int hItem, string text)
        {
            Add(new ErrorItem(code, severity, hItem, text));
        }
    }
}

using System.Collections.Generic;

namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// Type of one argument of a function, and whether it is passed by reference.
    /// </summary>
    public class ArgInfo
    {
        private DataType mArgType;
        private bool mIsByRef;

        public ArgInfo(DataType argType, bool isByRef)
        {
            mArgType = argType;
            mIsByRef = isByRef;
        }

        public DataType ArgType
        {
            get { return mArgType; }
        }

        public bool IsByRef
        {
            get { return mIsByRef; }
        }
    }

    /// <summary>
    /// The arguments of a called function.
    /// </summary>
    public class ArgInfoList : List<ArgInfo>
    {
        private bool mNeedsWincontextArg;

        public bool NeedsWincontextArg
        {
            get { return mNeedsWincontextArg; }
            set { mNeedsWincontextArg = value; }
        }
    }
}

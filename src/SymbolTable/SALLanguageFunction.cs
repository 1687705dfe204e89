namespace Elmerio.Sal.SymbolTable
{
    /// <summary>
    /// A SAL built-in function, implemented by a function of a runtime library.
    /// Its parameters are its children, as for any function.
    /// </summary>
    public class SALLanguageFunction : SALSymbol
    {
        private bool mImplemented;
        private bool mAddFormArgs;
        private bool mNeedsWincontextArg;
        private string mRuntimeLibrary;
        private string mWpfRuntimeLibrary;
        private string mRuntimeNamespace;
        private string mRuntimeFunction;

        public SALLanguageFunction(string name, DataType returnType)
            : base(name, SymbolType.function, returnType, null)
        {
        }

        /// <summary>
        /// False for a SAL function the runtime does not provide.
        /// </summary>
        public bool Implemented
        {
            get { return mImplemented; }
            set { mImplemented = value; }
        }

        /// <summary>
        /// The call takes the window parameters of the form named by its first argument.
        /// </summary>
        public bool AddFormArgs
        {
            get { return mAddFormArgs; }
            set { mAddFormArgs = value; }
        }

        /// <summary>
        /// The runtime function takes a trailing window argument, passed as null.
        /// </summary>
        public bool NeedsWincontextArg
        {
            get { return mNeedsWincontextArg; }
            set { mNeedsWincontextArg = value; }
        }

        public string RuntimeLibrary
        {
            get { return mRuntimeLibrary; }
            set { mRuntimeLibrary = value; }
        }

        public string WpfRuntimeLibrary
        {
            get { return mWpfRuntimeLibrary; }
            set { mWpfRuntimeLibrary = value; }
        }

        public string RuntimeNamespace
        {
            get { return mRuntimeNamespace; }
            set { mRuntimeNamespace = value; }
        }

        /// <summary>
        /// Class and method of the runtime ("SalString::Length"), or "HARDCODE" for a call
        /// the compiler emits itself.
        /// </summary>
        public string RuntimeFunction
        {
            get { return mRuntimeFunction; }
            set { mRuntimeFunction = value; }
        }

        public override void LoadArgInfo(ArgInfoList argInfo)
        {
            base.LoadArgInfo(argInfo);
            argInfo.NeedsWincontextArg = mNeedsWincontextArg;
        }
    }
}

using Elmerio.Platform.ErrorEngine;

namespace Elmerio.Sal.Compiler
{
    /// <summary>
    /// What the current compilation shares: where errors go, the engine that emits the
    /// current function, and the target being compiled for.
    /// </summary>
    public static class CompilationContext
    {
        private static ErrorEngine mErrorEngine = new ErrorEngine();
        private static EmitEngine mEmitEngine;
        private static CompileTarget mCompileTarget;

        public static ErrorEngine ErrorEngine
        {
            get { return mErrorEngine; }
            set { mErrorEngine = value; }
        }

        public static EmitEngine EmitEngine
        {
            get { return mEmitEngine; }
            set { mEmitEngine = value; }
        }

        public static CompileTarget CompileTarget
        {
            get { return mCompileTarget; }
            set { mCompileTarget = value; }
        }
    }
}

/*
 * Copies the DLLs from the netbin folder beside this assembly into an output directory, loads DLLs
 * into memory, and returns them by file name or as a list. Loaded assemblies are kept in two
 * static caches: one for the WinForm target and one for every other target.
 * CompilationContext.CompileTarget must therefore be set before any call, and each target keeps
 * its own set.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

namespace Elmerio.Sal.Compiler
{
    public class AssemblyUtils
    {
        private const string LIB_DIR = "netbin";

        /// <summary>
        /// Copies the required libs into the specified output directory.
        /// This method also pre-loads the required libs into memory.
        /// </summary>
        /// <param name="outputPath"></param>
        public static void CopyRequiredLibs(string outputPath)
        {
            string exePath = typeof(AssemblyUtils).Assembly.CodeBase;
            exePath = new Uri(exePath).LocalPath;
            // Making the assembly's own folder the current directory lets the relative LIB_DIR
            // path in GetFiles below resolve. The process keeps this current directory after the
            // method returns.
            Directory.SetCurrentDirectory(new FileInfo(exePath).DirectoryName);
            
            if (!Directory.Exists(outputPath))
                throw new Exception(outputPath + " is not a valid path");

            CompileTarget compType = CompilationContext.CompileTarget;
            IDictionary<string, Assembly> cache = AssemblyCache;

            string[] libs = Directory.GetFiles(LIB_DIR, "*.dll");
            foreach (string lib in libs)
            {
                string name = new FileInfo(lib).Name;
                string destination = Path.Combine(outputPath, name);
                
                // The copy overwrites any existing file. An IOException is swallowed only when the
                // destination file exists afterwards; otherwise it is rethrown.
                try
                {
                    File.Copy(lib, destination, true);
                }
                catch (IOException ex)
                {
                    // just ignore exception if file exists
                    if (!File.Exists(destination))
                        throw ex;
                }

                // load required library into memory only if it is not already loaded
                if (CompilationContext.CompileTarget == CompileTarget.WPF)
                {
                    // Only WPF compiles load from the copied file. Keys are bare file names such
                    // as "X.dll", so the first assembly loaded under a name stays and later ones
                    // are skipped.
                    if (!cache.ContainsKey(name))
                    {
                        Assembly assembly = Assembly.LoadFile(new FileInfo(destination).FullName);
                        cache[name] = assembly;
                    }
                }
            }
        }

        /// <summary>
        /// Similar to CopyRequiredLibs, but scans the app's directory
        /// to pass in the app's required libs into the compile.
        /// </summary>
        /// <param name="appDir"></param>
        public static void LoadRequiredLibs(string appDir)
        {
            // Unlike CopyRequiredLibs, this loads for any target, straight from appDir, into
            // whichever cache the current target selects.
            string[] libs = Directory.GetFiles(appDir, "*.dll");
            IDictionary<string, Assembly> cache = AssemblyCache;

            foreach (string libPath in libs)
            {
                string name = new FileInfo(libPath).Name;
                if (!cache.ContainsKey(name))
                {
                    Assembly assembly = Assembly.LoadFile(new FileInfo(libPath).FullName);
                    cache[name] = assembly;
                }
            }
        }

        /// <summary>
        /// Returns a new list, so callers that change it do not touch the cache.
        /// </summary>
        public static IList<Assembly> GetRequiredLibs()
        {
            return new List<Assembly>(AssemblyCache.Values);
        }

        /// <summary>
        /// The name must be the file name with its extension, as used for the key; an unknown name
        /// yields null.
        /// </summary>
        internal static Assembly GetAssembly(string name)
        {
            Assembly asm;
            AssemblyCache.TryGetValue(name, out asm);
            return asm;
        }

        private static IDictionary<String, Assembly> winformAssemblyCache = new Dictionary<String, Assembly>();
        private static IDictionary<String, Assembly> wpfAssemblyCache = new Dictionary<String, Assembly>();

        private static IDictionary<String, Assembly> AssemblyCache
        {
            get
            {
                return CompilationContext.CompileTarget == CompileTarget.WinForm 
                    ? winformAssemblyCache
                    : wpfAssemblyCache;
            }
        }
    }
}

/*
 * Tests two things. AssemblyUtils copies the libraries from a netbin folder beside its own
 * assembly into an output folder and loads them, then loads the assemblies of an app folder.
 * MSBuildLogger writes the events it receives to a log file and collects the error text.
 * CompilationContext.CompileTarget is static, so the first test sets it to WPF and resets it to
 * WinForm in its finally block. The second test feeds events through a hand-made event source.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Xunit;

namespace Elmerio.Sal.Compiler.Tests
{
    public class RuntimeTests
    {
        [Fact]
        public void CopyRequiredLibsCopiesAndLoadsTheNetbinLibraries()
        {
            // The copy source is the netbin folder next to the AssemblyUtils assembly, so the test
            // creates it there.
            string libDir = Path.GetDirectoryName(typeof(AssemblyUtils).Assembly.Location);
            string netbin = Path.Combine(libDir, "netbin");
            string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string appDir = Path.Combine(output, "app");
            Directory.CreateDirectory(netbin);
            Directory.CreateDirectory(appDir);
            // Existing DLLs from the test run are copied under the expected names, so real
            // assemblies are loaded; overwrite is on in case the files are already there.
            File.Copy(Path.Combine(libDir, "xunit.abstractions.dll"), Path.Combine(netbin, "SalRuntime.dll"), true);
            File.Copy(Path.Combine(libDir, "xunit.assert.dll"), Path.Combine(appDir, "SalApp.dll"), true);
            CompilationContext.CompileTarget = CompileTarget.WPF;
            try
            {
                // After the copy, the DLL must exist in the output folder, and GetRequiredLibs and
                // GetAssembly must both report the copy as the loaded assembly.
                AssemblyUtils.CopyRequiredLibs(output);
                Assert.True(File.Exists(Path.Combine(output, "SalRuntime.dll")));
                Assert.Contains(AssemblyUtils.GetRequiredLibs(), a => a.Location == Path.Combine(output, "SalRuntime.dll"));
                Assert.Equal(Path.Combine(output, "SalRuntime.dll"), AssemblyUtils.GetAssembly("SalRuntime.dll").Location);

                // LoadRequiredLibs adds the assemblies of appDir to the same list that
                // GetRequiredLibs returns.
                AssemblyUtils.LoadRequiredLibs(appDir);
                Assert.Contains(AssemblyUtils.GetRequiredLibs(), a => a.Location == Path.Combine(appDir, "SalApp.dll"));
                Assert.Equal(Path.Combine(appDir, "SalApp.dll"), AssemblyUtils.GetAssembly("SalApp.dll").Location);

                // The missing folder was never created. Assert.Throws requires the exact type
                // Exception, not a subclass.
                Exception e = Assert.Throws<Exception>(() => AssemblyUtils.CopyRequiredLibs(Path.Combine(output, "missing")));
                Assert.Contains("is not a valid path", e.Message);
            }
            finally
            {
                CompilationContext.CompileTarget = CompileTarget.WinForm;
                // netbin sits beside the test assemblies, so it is deleted even when an assertion
                // fails.
                Directory.Delete(netbin, true);
            }
        }

        [Fact]
        public void MSBuildLoggerLogsEveryEventAndCollectsTheErrors()
        {
            // The random temp path is the base name; the log file is this name plus ".log".
            string name = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            EventSource source = new EventSource();
            MSBuildLogger logger = new MSBuildLogger(name);
            // Initialize must come before Raise so that the logger receives the events.
            logger.Initialize(source);

            source.Raise(new BuildMessageEventArgs("Compiling Demo", null, null, MessageImportance.High));
            // This error reaches both ErrorRaised and AnyEventRaised, yet the log holds its text
            // once, and only the error appears in Errors, followed by a newline.
            source.Raise(new BuildErrorEventArgs(null, "IL001", "Demo.il", 3, 1, 3, 1, "Undefined label", null, null));
            // Shutdown runs before the file is read; the assertions expect the log to be complete
            // by then.
            logger.Shutdown();

            Assert.Equal(new[] { "Compiling Demo", "Undefined label" }, File.ReadAllLines(name + ".log"));
            Assert.Equal("Undefined label" + Environment.NewLine, logger.Errors);
            File.Delete(name + ".log");
        }

        /// <summary>
        /// Raises events as MSBuild does: an error goes to ErrorRaised, and every event to AnyEventRaised.
        /// </summary>
#pragma warning disable CS0067 // the events the logger does not use are never raised
        private class EventSource : IEventSource
        {
            public event BuildMessageEventHandler MessageRaised;
            public event BuildErrorEventHandler ErrorRaised;
            public event BuildWarningEventHandler WarningRaised;
            public event BuildStartedEventHandler BuildStarted;
            public event BuildFinishedEventHandler BuildFinished;
            public event ProjectStartedEventHandler ProjectStarted;
            public event ProjectFinishedEventHandler ProjectFinished;
            public event TargetStartedEventHandler TargetStarted;
            public event TargetFinishedEventHandler TargetFinished;
            public event TaskStartedEventHandler TaskStarted;
            public event TaskFinishedEventHandler TaskFinished;
            public event CustomBuildEventHandler CustomEventRaised;
            public event BuildStatusEventHandler StatusEventRaised;
            public event AnyEventHandler AnyEventRaised;

            /// <summary>
            /// ErrorRaised fires before AnyEventRaised, and no other typed event fires. The build
            /// message in the test therefore reaches the logger only through AnyEventRaised.
            /// </summary>
            public void Raise(BuildEventArgs e)
            {
                if (e is BuildErrorEventArgs error)
                {
                    ErrorRaised?.Invoke(this, error);
                }
                AnyEventRaised?.Invoke(this, e);
            }
        }
#pragma warning restore CS0067
    }
}

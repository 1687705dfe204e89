/*
 * Records MSBuild events for a build: each event's message is written and flushed to a file named
 * after the given name plus ".log", and error messages are also collected in memory for Errors.
 * Initialize must run first, since it creates both the writer and the buffer, and Shutdown closes
 * the file.
 */
using System.IO;
using System.Text;
using Microsoft.Build.Utilities;
using Microsoft.Build.Framework;

namespace
Elmerio.Sal.Compiler
{
    internal class MSBuildLogger : Logger
    {
        private StreamWriter writer;
        private string logName;
        private StringBuilder errBuff;

        public MSBuildLogger(string logName)
        {
            this.logName = logName;
        }

        public string Errors
        {
            get { return errBuff.ToString(); }
        }

        public override void Initialize(IEventSource eventSource)
        {
            writer = new StreamWriter(logName + ".log");
            errBuff = new StringBuilder();
            
            eventSource.ErrorRaised +=
                new BuildErrorEventHandler(eventSource_ErrorRaised);
            eventSource.AnyEventRaised +=
               new AnyEventHandler(eventSource_AnyEventRaised);
        }

        void eventSource_AnyEventRaised(object sender, BuildEventArgs e)
        {
            // Flushing after each line keeps the log file current even if Shutdown is never
            // reached.
            writer.WriteLine(e.Message);
            writer.Flush();
        }

        void eventSource_ErrorRaised(object sender,BuildErrorEventArgs e) 
        {
            // Error events also reach eventSource_AnyEventRaised, so each error appears in both
            // the log file and this buffer.
            errBuff.AppendLine(e.Message);
        }

        public override void Shutdown()
        {
            base.Shutdown();
            writer.Close();
        }
    }
}

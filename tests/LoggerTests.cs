using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using PostSharp.Aspects;
using sync;
using Xunit;

namespace Sync.Tests
{
    public class LoggerTests
    {
        /// <summary>
        /// Does the weaver's part: calls the three hooks for a real method.
        /// </summary>
        [Fact]
        public void HooksWriteEntryExitAndExceptionLinesToDebugOutput()
        {
            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            MethodBase method = typeof(FileSync).GetMethod("uploadFile");
            MethodExecutionArgs args = new MethodExecutionArgs { Method = method };
            Logger logger = new Logger();

            // The listener is attached only around the hook calls. It is removed in finally so it
            // never outlives the test, even if a hook throws.
            Trace.Listeners.Add(listener);
            try
            {
                logger.OnEntry(args);
                logger.OnExit(args);
                logger.OnException(args);
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }
            listener.Flush();

            // The final "" is there because the last line ends with a newline, so splitting leaves
            // an empty last element.
            Assert.Equal(
                new[] { "entry:" + method + "-", "exit:" + method + "-", "Exception:" + method + "-", "" },
                output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None));
        }
    }
}

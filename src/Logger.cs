/*
 * PostSharp method-boundary aspect that, for each method it is applied to, writes "entry:",
 * "exit:" or "Exception:" with the method signature to the Debug output and passes the signature
 * on to writeLog.
 */
using System;
using PostSharp.Aspects;
using System.Diagnostics;

namespace sync
{
    /// <summary>
    /// PostSharp requires aspect classes to be serializable.
    /// </summary>
    [Serializable]
    public class Logger : OnMethodBoundaryAspect
    {
        public override void OnEntry(MethodExecutionArgs args)
        {
            base.OnEntry(args);

            String logBayrak = "";

            Debug.WriteLine("entry:" + args.Method + "-" + logBayrak);

            writeLog(args.Method.ToString());
        }

        void writeLog(String msg)
        {
        }

        public override void OnException(MethodExecutionArgs args)
        {
            base.OnException(args);

            String logBayrak = "";

            Debug.WriteLine("Exception:" + args.Method + "-" + logBayrak);

            writeLog(args.Method.ToString());
        }

        public override void OnExit(MethodExecutionArgs args)
        {
            base.OnExit(args);

            String logBayrak = "";

            Debug.WriteLine("exit:" + args.Method + "-" + logBayrak);

            writeLog(args.Method.ToString());
        }
    }
}

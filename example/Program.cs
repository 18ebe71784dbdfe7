/*
 * Turns each command-line argument into a thrown and caught exception, passes it to every ErrorLog
 * writer and prints whether each call reported success. AppTitle and DebugLogPath are set once,
 * before the loop, because the writers read them; with no arguments nothing is logged.
 */
namespace Pelnomex.Logging.Example
{
    using System;
    using System.Diagnostics;

    public class Program
    {
        public static void Main(string[] args)
        {
            ErrorLog.AppTitle = "Example";
            ErrorLog.DebugLogPath = "ExampleDebug.txt";
            for (int i = 0; i < args.Length; i++)
            {
                // The first argument gets "REF-1", the second "REF-2", and so on.
                string RefNumber = "REF-" + (i + 1);
                try
                {
                    // Throwing, rather than only constructing, gives the exception the stack trace
                    // and TargetSite that the following lines read.
                    throw new ApplicationException(args[i]);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ErrorRoutine (event log) : {0}", ErrorLog.ErrorRoutine(true, ex));
                    Console.WriteLine("ErrorRoutine (log file)  : {0}", ErrorLog.ErrorRoutine(false, ex));
                    Console.WriteLine("WriteErrorLog {0}      : {1}", RefNumber, ErrorLog.WriteErrorLog(ex, RefNumber));
                    // WritePelnomexExceptionLog takes only the reference number, so these static
                    // fields must be filled before it is called.
                    PelnomexException.Source = ex.Source;
                    PelnomexException.Method = ex.TargetSite.Name;
                    PelnomexException.Message = ex.Message;
                    // Passing true asks the trace to capture file names and line numbers where
                    // they are available.
                    PelnomexException.StackTrace = new StackTrace(ex, true);
                    Console.WriteLine("WritePelnomexExceptionLog: {0}", ErrorLog.WritePelnomexExceptionLog(RefNumber));
                    Console.WriteLine("WriteDebugLog            : {0}", ErrorLog.WriteDebugLog(args[i]));
                }
            }
        }
    }
}

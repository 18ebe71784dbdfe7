/*
 * Holds one shared set of exception details in static properties for WritePelnomexExceptionLog;
 * the private constructor prevents instances.
 */
using System.Diagnostics;

namespace Pelnomex.Logging
{
    public class PelnomexException
    {
        public static string Source { get; set; }

        public static string Method { get; set; }

        public static string Message { get; set; }

        public static StackTrace StackTrace { get; set; }

        private PelnomexException() { }


    }
}

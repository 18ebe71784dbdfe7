/*
 * Records exceptions either to the Windows Application event log or to an appended text file, and
 * records debug messages to a separate file. ErrorRoutine first looks for an optional
 * LoggingStatus.Config XML file, beside the executable and then in a parent folder. When that file
 * exists, ErrorRoutine logs only if the file's first LoggingEnabled element reads 1. The text-file
 * writers use LogFilePath when it is set, otherwise a dated file named from AppTitle in the
 * current directory, which they create on demand. All settings are shared static properties, and
 * the logging methods catch failures and return false instead of throwing.
 */
namespace Pelnomex.Logging
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;

    public class ErrorLog
    {
        /// <summary>
        /// Prefix of the default dated log file name and the Source line of debug entries.
        /// </summary>
        public static string AppTitle
        {
            get;
            set;
        }
        /// <summary>
        /// When null or empty, the text-file writers fall back to the dated default file; when set
        /// but missing, CustomErrorRoutine creates the file and its folder.
        /// </summary>
        public static string LogFilePath { get; set; }
        /// <summary>
        /// Used by WriteDebugLog only and has no default, so a null path makes the StreamWriter
        /// constructor throw and that method return false.
        /// </summary>
        public static string DebugLogPath { get; set; }
        /// <summary>
        /// Also returns true when logging is disabled, so true means nothing failed rather than
        /// that an entry was written; the event log branch records only the exception message under
        /// a fixed source.
        /// </summary>
        public static bool ErrorRoutine(bool bLogType, Exception objException)
        {
            try
            {
                // The config file is read on every call, so editing it takes effect without a
                // restart.
                if (!CheckLoggingEnabled())
                {
                    return true;
                }
                // Log errors to event viewer if bLogType is true, else log to the custom log file.
                if (bLogType)
                {
                    string strSrc = "ErrorSample";
                    // Checking for or creating the source can throw when the process lacks rights,
                    // and the catch below reports that as false.
                    if (!EventLog.SourceExists(strSrc))
                    {
                        EventLog.CreateEventSource(strSrc, "Application");
                    }

                    using (EventLog objLog = new EventLog())
                    {
                        objLog.Source = strSrc;
                        objLog.WriteEntry(objException.Message, EventLogEntryType.Error);
                    }
                }
                else
                {
                    if (!CustomErrorRoutine(objException))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Logging stays on when no config file is found; an unreadable file or a missing element
        /// turns it off, because GetValueFromXml returns false on any exception.
        /// </summary>
        private static bool CheckLoggingEnabled()
        {
            string LoggingStatusConfigFile = GetLoggingStatusConfigFileName();
            if (LoggingStatusConfigFile.Equals(string.Empty))
            {
                return true;
            }

            return GetValueFromXml(LoggingStatusConfigFile);

        }
        /// <summary>
        /// If GetApplicationPath returns empty, the second check uses a bare relative name, which
        /// is resolved against the current directory.
        /// </summary>
        private static string GetLoggingStatusConfigFileName()
        {
            string ConfigFile = AppDomain.CurrentDomain.BaseDirectory + @"LoggingStatus.Config";
            if (File.Exists(ConfigFile))
            {
                return ConfigFile;
            }
            ConfigFile = GetApplicationPath() + @"LoggingStatus.Config";
            if (File.Exists(ConfigFile))
            {
                return ConfigFile;
            }
            return string.Empty;

        }
        /// <summary>
        /// Only the exact text 1 enables logging, so 0, 1 padded with spaces, an empty element, or
        /// a missing element all give false; a missing element makes Item(0) null, and reading its
        /// InnerText throws into the catch.
        /// </summary>
        private static bool GetValueFromXml(string strXmlPath)
        {
            try
            {
                // FileShare.ReadWrite lets the config be read while another process holds it open
                // for writing.
                using (FileStream FSFilestream = new FileStream(strXmlPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // A null resolver keeps the parser from loading external resources that the
                    // file references.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(FSFilestream);
                    XmlNodeList nodeList_LoggingEnabled = xmlDoc.GetElementsByTagName("LoggingEnabled");
                    string Logging = nodeList_LoggingEnabled.Item(0).InnerText;
                    if (Logging.Equals("0"))
                    {
                        return false;
                    }
                    else if (Logging.Equals("1"))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Makes sure the target file exists before WriteErrorLog appends to it, then logs with an
        /// empty reference number.
        /// </summary>
        private static bool CustomErrorRoutine(Exception objException)
        {
            FileStream objFileStream;
            if (string.IsNullOrEmpty(LogFilePath)) // Path not specified
            {
                // Today's default file is created on demand; if that fails the later write fails.
                GetLogFilePath();
            }
            else if (!File.Exists(LogFilePath)) // specified file not found : create new w/file name
            {
                // A path without the platform separator fails here, so a bare file name in
                // LogFilePath that does not yet exist makes this method return false.
                if (!CheckDirectory(LogFilePath))
                {
                    return false;
                }
                // The stream is opened only to create an empty file and is closed at once; an
                // exception here reaches ErrorRoutine's catch.
                objFileStream = new FileStream(LogFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                objFileStream.Close();
            }
            bool status = true;
            if (!WriteErrorLog(objException, ""))
            {
                status = false;
            }
            return status;
        }
        /// <summary>
        /// An exception that was never thrown has no TargetSite or StackTrace, so the dereferences
        /// below throw and the method returns false. The lines already written are still flushed
        /// when the writer is disposed.
        /// </summary>
        public static bool WriteErrorLog(Exception objException, string RefNumber)
        {
            // Today's file is looked up on each call, so a new file starts after midnight.
            string strLogFilePath = LogFilePath;
            if (string.IsNullOrEmpty(LogFilePath)) // Path not specified
            {
                // An empty result from GetLogFilePath makes the StreamWriter constructor throw, so
                // the method returns false.
                strLogFilePath = GetLogFilePath();
            }
            bool status = false;
            try
            {
                // Opens in append mode, creating the file if it is absent; each call opens and
                // closes the file, so nothing stays buffered between calls.
                using (StreamWriter objWriter = new StreamWriter(strLogFilePath, true))
                {
                    objWriter.WriteLine("Machine       : {0}", Environment.MachineName);
                    objWriter.WriteLine("Reference#    : {0}", RefNumber);
                    objWriter.WriteLine("Source        : {0}", objException.Source.ToString().Trim());
                    objWriter.WriteLine("Method        : {0}", objException.TargetSite.Name.ToString());
                    // Date and time come from two separate DateTime.Now reads, formatted in the
                    // current culture.
                    objWriter.WriteLine("Date          : {0}", DateTime.Now.ToShortDateString());
                    objWriter.WriteLine("Time          : {0}", DateTime.Now.ToLongTimeString());
                    objWriter.WriteLine("Error         : {0}", objException.Message.ToString().Trim());
                    objWriter.WriteLine("Stack Trace   : {0}", objException.StackTrace.ToString().Trim());
                    objWriter.WriteLine("^^-------------------------------------------------------------------^^");
                    objWriter.Flush();
                    status = true;
                }
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }
        /// <summary>
        /// Takes its details from the static PelnomexException properties, so they must be set just
        /// before this call and are shared by all threads.
        /// </summary>
        public static bool WritePelnomexExceptionLog(string RefNumber)
        {
            // Today's file is looked up on each call, so a new file starts after midnight.
            string strLogFilePath = LogFilePath;
            if (string.IsNullOrEmpty(LogFilePath)) // Path not specified
            {
                strLogFilePath = GetLogFilePath();
            }
            bool status = false;
            try
            {
                using (StreamWriter objWriter = new StreamWriter(strLogFilePath, true))
                {
                    objWriter.WriteLine("Machine       : {0}", Environment.MachineName);
                    objWriter.WriteLine("Reference#    : {0}", RefNumber);
                    // Null properties print as empty values, and the StackTrace object is
                    // formatted through its ToString.
                    objWriter.WriteLine("Source        : {0}", PelnomexException.Source);
                    objWriter.WriteLine("Method        : {0}", PelnomexException.Method);
                    objWriter.WriteLine("Date          : {0}", DateTime.Now.ToShortDateString());
                    objWriter.WriteLine("Time          : {0}", DateTime.Now.ToLongTimeString());
                    objWriter.WriteLine("Error         : {0}", PelnomexException.Message);
                    objWriter.WriteLine("Stack Trace   : {0}", PelnomexException.StackTrace);
                    objWriter.WriteLine("^^-------------------------------------------------------------------^^");
                    objWriter.Flush();
                    status = true;
                }
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }

        #region Debug Routine

        /// <summary>
        /// Creates today's log file as a side effect when LogFilePath is unset, even though this
        /// method only writes to DebugLogPath.
        /// </summary>
        public static bool WriteDebugLog(string Message)
        {
            if (string.IsNullOrEmpty(LogFilePath)) // Path not specified
            {
                GetLogFilePath();
            }
            bool status = false;
            try
            {
                // Frame 0 is this method, so frame 1 supplies the caller's name for the Method
                // line.
                StackTrace stackTrace = new StackTrace();
                using (StreamWriter objWriter = new StreamWriter(DebugLogPath, true))
                {
                    objWriter.WriteLine("Machine\t: {0}", Environment.MachineName);
                    objWriter.WriteLine("Source\t: {0}", AppTitle);
                    objWriter.WriteLine("Method\t: {0}", stackTrace.GetFrame(1).GetMethod().Name);
                    objWriter.WriteLine("Date\t\t: {0}", DateTime.Now.ToShortDateString());
                    objWriter.WriteLine("Time\t\t: {0}", DateTime.Now.ToLongTimeString());
                    objWriter.WriteLine("Message\t: {0}", Message);
                    objWriter.WriteLine("^^-------------------------------------------------------------------^^");
                    objWriter.Flush();
                }
                // Set after the writer is disposed, so a failure while closing the file still
                // yields false.
                status = true;
            }
            catch (Exception)
            {
                status = false;
            }
            return status;
        }
        #endregion Debug Routine
        /// <summary>
        /// The file sits in the current working directory, not the application folder; the method
        /// returns string.Empty if building or creating it fails.
        /// </summary>
        private static string GetLogFilePath()
        {
            try
            {
                string LogFile;
                // The interpolation inserts AppTitle and leaves the escaped {0:yyyyMMdd} as a
                // format item, so a title of Sales gives Sales{0:yyyyMMdd}.txt and then Sales plus
                // an eight-digit date plus .txt. Braces inside AppTitle would corrupt that format
                // and land in the catch.
                LogFile = Path.Combine(Environment.CurrentDirectory, string.Format($"{ErrorLog.AppTitle}{{0:yyyyMMdd}}.txt", DateTime.Now));
                if (File.Exists(LogFile))
                {
                    return LogFile;
                }
                // An AppTitle containing directory separators puts the file in subfolders, which
                // CheckDirectory creates.
                if (!CheckDirectory(LogFile))
                {
                    return string.Empty;
                }
                FileStream objFileStream = new FileStream(LogFile, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                objFileStream.Close();
                return LogFile;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Takes everything before the last separator as the folder and creates it, including any
        /// missing parents. For example, C:\Logs\app.txt gives C:\Logs; leading and trailing spaces
        /// are trimmed first.
        /// </summary>
        private static bool CheckDirectory(string strLogPath)
        {
            try
            {
                // Only the platform's directory separator counts; a path without one gives -1,
                // Substring throws and the method returns false.
                int nIdx = strLogPath.Trim().LastIndexOf(Path.DirectorySeparatorChar);
                string strDirPath = strLogPath.Trim().Substring(0, nIdx);
                if (!Directory.Exists(strDirPath))
                {
                    Directory.CreateDirectory(strDirPath);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Walks up from the base directory by cutting at backslashes. For example,
        /// C:\App\bin\Debug\ loses its trailing separator to give C:\App\bin\Debug, then its last
        /// folder to give C:\App\bin, and then returns C:\App\. A path with no backslash gives
        /// string.Empty.
        /// </summary>
        private static string GetApplicationPath()
        {
            try
            {
                string ApplicationPath = AppDomain.CurrentDomain.BaseDirectory;
                int AppPathIndex = ApplicationPath.LastIndexOf(@"\");
                string BinFolder = string.Empty;
                if (AppPathIndex > 0)
                {
                    BinFolder = ApplicationPath.Substring(0, AppPathIndex);
                }
                int indexOfBinFolder = BinFolder.LastIndexOf(@"\");
                string FolderName = string.Empty;
                if (indexOfBinFolder > 0)
                {
                    FolderName = BinFolder.Substring(0, indexOfBinFolder);
                }
                // Strips only a trailing bin folder name, keeping the separator before it.
                return FolderName.EndsWith(@"\bin") ? FolderName.Substring(0, FolderName.Length - 3) : FolderName;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}

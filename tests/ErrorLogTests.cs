/*
 * Checks the ErrorLog writers against real files, the Windows Application event log and a
 * LoggingStatus.Config switch. The constructor gives each test a fresh temporary directory as the
 * current directory and resets the static settings, so a daily log with no LogFilePath lands where
 * DailyLog looks; Dispose undoes this. Exceptions come from Thrown so that they carry a stack
 * trace, and the assertions search the written text for its labelled fields.
 */
namespace Pelnomex.Logging.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using Xunit;

    // ErrorLog and PelnomexException hold static state, so no two tests may run at once.
    [CollectionDefinition("ErrorLog", DisableParallelization = true)]
    [Collection("ErrorLog")]
    public class ErrorLogTests : IDisposable
    {
        /// <summary>
        /// Kept so that Dispose can put the process back in the directory it started in.
        /// </summary>
        private readonly string OldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so no two runs share a folder.
        /// </summary>
        private readonly string TempDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        // Joined as ErrorLog joins it: xunit's AppDomain gives a base directory with no trailing
        // separator, where a program's has one.
        private readonly string ConfigFile = AppDomain.CurrentDomain.BaseDirectory + "LoggingStatus.Config";

        /// <summary>
        /// Clearing LogFilePath makes the record writers fall back to the daily file in the current
        /// directory, which the tests read through DailyLog.
        /// </summary>
        public ErrorLogTests()
        {
            Directory.CreateDirectory(TempDirectory);
            Environment.CurrentDirectory = TempDirectory;
            ErrorLog.AppTitle = "Test";
            ErrorLog.LogFilePath = null;
            ErrorLog.DebugLogPath = Path.Combine(TempDirectory, "debug.txt");
        }

        public void Dispose()
        {
            // Leaves the temporary directory first, because Windows will not delete the process's
            // current directory.
            Environment.CurrentDirectory = OldDirectory;
            Directory.Delete(TempDirectory, true);
            // Removes any switch written by the theory so that later tests log again; File.Delete
            // does nothing when the file is absent.
            File.Delete(ConfigFile);
        }

        /// <summary>
        /// With AppTitle "Test", the name is "Test", then the date as eight digits in year, month,
        /// day order, then ".txt".
        /// </summary>
        private string DailyLog => Path.Combine(TempDirectory, string.Format("Test{0:yyyyMMdd}.txt", DateTime.Now));

        /// <summary>
        /// Catching its own throw gives the exception a real stack trace and TargetSite, whose
        /// method name "Thrown" the assertions look for.
        /// </summary>
        private static Exception Thrown(string message)
        {
            try
            {
                throw new InvalidOperationException(message);
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        [Fact]
        public void ErrorRoutineWritesTheMessageToTheEventLog()
        {
            // The Guid lets Single pick out this run's entry from everything else in the
            // Application log.
            string message = "event " + Guid.NewGuid();

            Assert.True(ErrorLog.ErrorRoutine(true, Thrown(message)));

            EventLogEntry entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Single(e => e.Message == message);
            // The expected source is "ErrorSample" even though AppTitle is "Test".
            Assert.Equal("ErrorSample", entry.Source);
            Assert.Equal(EventLogEntryType.Error, entry.EntryType);
        }

        [Fact]
        public void ErrorRoutineAppendsTheRecordToTheDailyLog()
        {
            Assert.True(ErrorLog.ErrorRoutine(false, Thrown("to the file")));

            string log = File.ReadAllText(DailyLog);
            Assert.Contains("Machine       : " + Environment.MachineName, log);
            Assert.Contains("Method        : Thrown", log);
            Assert.Contains("Error         : to the file", log);
            // The labels are padded to a common width, so the matched text must keep exactly these
            // spaces.
            Assert.Contains("Stack Trace   : at Pelnomex.Logging.Tests.ErrorLogTests.Thrown", log);
        }

        [Fact]
        public void ErrorRoutineCreatesTheFolderOfLogFilePath()
        {
            // The "new" subfolder does not exist yet, so the test passes only if ErrorRoutine
            // creates it.
            ErrorLog.LogFilePath = Path.Combine(TempDirectory, "new", "errors.log");

            Assert.True(ErrorLog.ErrorRoutine(false, Thrown("new folder")));

            Assert.Contains("Error         : new folder", File.ReadAllText(ErrorLog.LogFilePath));
        }

        /// <summary>
        /// Only the element text "1" turns logging on; "0", "true" and a missing element all turn
        /// it off. ErrorRoutine returns true in every case, so only the file's existence shows
        /// whether a record was written.
        /// </summary>
        [Theory]
        [InlineData("<LoggingStatus><LoggingEnabled>1</LoggingEnabled></LoggingStatus>", true)]
        [InlineData("<LoggingStatus><LoggingEnabled>0</LoggingEnabled></LoggingStatus>", false)]
        [InlineData("<LoggingStatus><LoggingEnabled>true</LoggingEnabled></LoggingStatus>", false)]
        [InlineData("<LoggingStatus />", false)]
        public void LoggingStatusConfigSwitchesLogging(string config, bool written)
        {
            File.WriteAllText(ConfigFile, config);

            Assert.True(ErrorLog.ErrorRoutine(false, Thrown("switched")));

            Assert.Equal(written, File.Exists(DailyLog));
        }

        [Fact]
        public void WriteErrorLogAppendsTheReferenceNumber()
        {
            Assert.True(ErrorLog.WriteErrorLog(Thrown("referenced"), "R-1"));
            // Both references must appear, which shows that the second call appends rather than
            // replaces.
            Assert.True(ErrorLog.WriteErrorLog(Thrown("again"), "R-2"));

            string log = File.ReadAllText(DailyLog);
            Assert.Contains("Reference#    : R-1", log);
            Assert.Contains("Reference#    : R-2", log);
        }

        [Fact]
        public void WriteErrorLogFailsForAnExceptionNeverThrown()
        {
            // An exception that was never thrown has no stack trace or TargetSite, and the writer
            // must report false instead of throwing.
            Assert.False(ErrorLog.WriteErrorLog(new Exception("not thrown"), "R-3"));
        }

        [Fact]
        public void WritePelnomexExceptionLogWritesTheStaticDetails()
        {
            PelnomexException.Source = "Billing";
            PelnomexException.Method = "Charge";
            PelnomexException.Message = "card declined";
            // Captured here, so the trace's top frame is this test method, whose name the last
            // assertion expects in the log.
            PelnomexException.StackTrace = new StackTrace();

            Assert.True(ErrorLog.WritePelnomexExceptionLog("R-4"));

            string log = File.ReadAllText(DailyLog);
            Assert.Contains("Reference#    : R-4", log);
            Assert.Contains("Source        : Billing", log);
            Assert.Contains("Method        : Charge", log);
            Assert.Contains("Error         : card declined", log);
            Assert.Contains("WritePelnomexExceptionLogWritesTheStaticDetails", log);
        }

        [Fact]
        public void WriteDebugLogNamesTheCallingMethod()
        {
            Assert.True(ErrorLog.WriteDebugLog("debug message"));

            string log = File.ReadAllText(ErrorLog.DebugLogPath);
            // Debug records use tab-separated labels, and Source is the AppTitle set in the
            // constructor.
            Assert.Contains("Source\t: Test", log);
            Assert.Contains("Method\t: WriteDebugLogNamesTheCallingMethod", log);
            Assert.Contains("Message\t: debug message", log);
        }

        [Fact]
        public void WriteDebugLogFailsWithoutDebugLogPath()
        {
            // With no path, the call must return false rather than throw.
            ErrorLog.DebugLogPath = null;

            Assert.False(ErrorLog.WriteDebugLog("lost"));
        }
    }
}

/*
 * Drives a LoggingNode attached to a Host's monitoring control and checks the CSV file it writes
 * to a temp path. Each test gets a fresh path and node from the constructor, and Dispose removes
 * the host and the file. Log is the shared step: it switches logging on, sends CAN frames, and
 * blocks until the model's item-added event has reported that many items through OnHandled. It
 * then switches logging off. The tests read back the section header line, the column header line
 * and the data rows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using Xunit;

namespace BusMonitoringControl.Tests
{
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance keeps tests from sharing a file; File.Delete in Dispose
        /// does nothing when no file was ever written.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        private readonly Host m_Host = new Host();
        private readonly LoggingNode m_Logging;
        /// <summary>
        /// Items reported since the last reset in Log; written by the event handler, read by the
        /// polling in Log.
        /// </summary>
        private int m_Handled;

        public LoggingTests()
        {
            m_Logging = new LoggingNode("Logging", m_Host.Hardware, ProtocolType.CAN, m_Path);
            m_Host.Control.SetMonitoredObject(m_Logging);
        }

        public void Dispose()
        {
            m_Host.Dispose();
            File.Delete(m_Path);
        }

        /// <summary>Logs one run of these frames, waiting until the control has handled them.</summary>
        private void Log(LoggingNode logging, params uint[] ids)
        {
            BusMonitoringControlModel model = (BusMonitoringControlModel)m_Host.Control.GetMonitoringClient();
            logging.IsLoggingRunning = true;
            // Reset before subscribing, so the wait below counts only items of this run.
            m_Handled = 0;
            model.MoniterItemAddedEvent += OnHandled;
            m_Host.Send(ids.Select(id => (torneTec.BusNavigator.Internal.IBnDAQMonitoringMsg)Host.Can(1.0, Host.CtrlA, id, Direction.Rx, 0x10, 0x00, 0x50)).ToArray());
            // Waits on the total item count rather than on a number of events, since one event can
            // report several items.
            Host.WaitFor(() => m_Handled == ids.Length);
            model.MoniterItemAddedEvent -= OnHandled;
            logging.IsLoggingRunning = false;
        }

        private void OnHandled(object sender, MoniterItemAddedEventArgs args)
        {
            // Adds the event's item count atomically, as Log polls this field while the handler
            // runs.
            Interlocked.Add(ref m_Handled, args.MonitorItemData.Length);
        }

        [Fact]
        public void ANewFileHoldsTheHeadersTheFramesAndTheirCounts()
        {
            Log(m_Logging, 0x100, 0x200);

            string[] lines = File.ReadAllLines(m_Path);
            // After the section header come the column headers and one row per frame; 0x100 is
            // written in decimal as 256, followed by the data length 3 and the bytes 10-00-50.
            Assert.Equal(new[] { Host.BusLoggerHeader, "001.0000,000.0010,1,256,0,3,10-00-50,S,11", "001.0000,000.0010,1,512,0,3,10-00-50,S,11" }, lines.Skip(1));
            string[] header = lines[0].Split(',');
            // The section header gives the frame count as a 16-digit hex value, here 2 for two
            // frames.
            Assert.Equal(new[] { "Bus", "CAN", "NumMessages", "0x0000000000000002", "NumChars" }, header.Take(5));
            // Its sixth field, read as hex, must equal the file size less three.
            Assert.Equal(new FileInfo(m_Path).Length - 3, Convert.ToInt64(header[5], 16));
        }

        [Fact]
        public void AStateChangeWhileRunningOpensANewSectionThatLogsEachFrameOnce()
        {
            m_Logging.IsLoggingRunning = true;
            // The state-changed event is not public, so it is raised through reflection while
            // logging is already on.
            typeof(BusMonitoringControlModel).GetMethod("RaiseMonitoringStateChangedEvent", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(m_Host.Control.GetMonitoringClient(), null);
            Log(m_Logging, 0x100);

            string[] lines = File.ReadAllLines(m_Path);
            // One data row and a count of 1: the frame is not written into both the old and the
            // new section.
            Assert.Equal(new[] { Host.BusLoggerHeader, "001.0000,000.0010,1,256,0,3,10-00-50,S,11" }, lines.Skip(1));
            Assert.Equal("0x0000000000000001", lines[0].Split(',')[3]);
        }

        [Fact]
        public void ASecondLoggingNodeTakesOverFromTheFirst()
        {
            string path = m_Path + ".2.csv";
            LoggingNode second = new LoggingNode("Second", m_Host.Hardware, ProtocolType.CAN, path);
            m_Host.Control.SetMonitoredObject(second);

            m_Logging.IsLoggingRunning = true;
            // Once the second node is monitored, starting the first no longer starts the model,
            // and its file is never created.
            Assert.False(((BusMonitoringControlModel)m_Host.Control.GetMonitoringClient()).IsStarted);
            m_Logging.IsLoggingRunning = false;
            Log(second, 0x100);

            Assert.Equal(new[] { Host.BusLoggerHeader, "001.0000,000.0010,1,256,0,3,10-00-50,S,11" }, File.ReadAllLines(path).Skip(1));
            Assert.False(File.Exists(m_Path));
            File.Delete(path);
        }

        [Fact]
        public void AnAppendedSecondSectionIsTheOneThatLoads()
        {
            m_Logging.OverwriteEnabled = false;
            Log(m_Logging, 0x100, 0x200);
            // With overwriting off, this second run appends a second section instead of replacing
            // the file.
            Log(m_Logging, 0x300);

            using (LogFileLoader loader = new LogFileLoader())
            {
                Assert.Equal(LogLoadResult.LogFileLoaded, loader.LoadLogFile(m_Path, m_Logging));
                // Only the frame of the latest section, 0x300, is loaded, although the file keeps
                // both sections.
                Assert.Equal(new uint[] { 0x300 }, loader.LoggedData.Select(d => d.ID));
            }
            Assert.Equal(2, File.ReadAllLines(m_Path).Count(l => l.StartsWith("Bus,CAN,NumMessages,")));
        }

        [Fact]
        public void ATimedRunStopsByItself()
        {
            m_Logging.ContinousLogging = false;
            m_Logging.Duration = 0.2;
            // No frames are sent, so the run can end only through its 0.2 s duration.
            m_Host.RunUntilStopped(() => m_Logging.IsLoggingRunning = true);
            // The section was closed: its character count is patched in.
            string[] header = File.ReadAllLines(m_Path)[0].Split(',');
            Assert.Equal("0x0000000000000000", header[3]);
            Assert.Equal(new FileInfo(m_Path).Length - 3, Convert.ToInt64(header[5], 16));
        }

        [Fact]
        public void AnExistingFileWithoutTheHeadersIsLeftAsItWasAndLoggingStops()
        {
            File.WriteAllText(m_Path, "not a log file\nsecond line\n");
            m_Logging.OverwriteEnabled = false;

            // A file without the expected headers makes starting report error 1001 and switch
            // logging back off.
            string errors = Host.Errors(() => m_Logging.IsLoggingRunning = true);

            Assert.False(m_Logging.IsLoggingRunning);
            Assert.Contains("error 1001: Logging", errors);
            Assert.Equal("not a log file\nsecond line\n", File.ReadAllText(m_Path));
        }
    }
}

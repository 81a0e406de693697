/*
 * Writes log files in the section layout that Host.Section builds and loads them through the
 * control's model. The tests check which frames become rows, how the cells read, which inputs
 * report error 1104, and that saved rows load back with the same values. xUnit makes a new
 * instance for each test, so each test has its own file, and Dispose deletes it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using torneTec.BusNavigator.Internal;
using Xunit;
using TreeNode = torneTec.BusNavigator.BusMonitoringControl.TreeNode;

namespace BusMonitoringControl.Tests
{
    public class LogFileTests : IDisposable
    {
        /// <summary>
        /// A GUID name per instance keeps tests from sharing a file; the missing-file case relies
        /// on it not existing yet.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        private static string[] Keys(Host host)
        {
            return host.View.Nodes.Cast<TreeNode>().Select(n => n.Key).ToArray();
        }

        [Fact]
        public void LoadShowsTheFramesOfTheLastSectionOnly()
        {
            // The first section holds 0x100 on controller 1; the second holds 0x200 (512, Tx) on
            // controller 1 and 0x300 (768, Rx) on controller 2, and only these two are expected.
            File.WriteAllText(m_Path, Host.Section("000.1000,000.1000,1,256,0,1,11,S,11")
                + Host.Section("000.2000,000.1000,1,512,1,2,22-33,S,11", "000.3000,000.1000,2,768,0,1,44,S,12"), Encoding.UTF8);
            using (Host host = new Host())
            {
                host.Control.SetMonitoredObject(host.Monitor);
                host.Load(m_Path);
                host.Draw().Dispose();

                Assert.Equal(new[] { "0x200_Ctrl_1_Dir_Tx", "0x300_Ctrl_2_Dir_Rx" }, Keys(host));
                TreeNode node = host.View.Nodes[0];
                // Cells run time, delta time, name, direction, length, data and controller; Dir 1
                // reads as Tx and data 22-33 as "22 33".
                Assert.Equal(new[] { "000.1000", "000.2000", "BrakeData", "Tx", "2", "22 33", "Ctrl A" },
                    Enumerable.Range(0, 7).Select(i => node.Row.Cells[i].Text).ToArray());
            }
        }

        [Fact]
        public void AMissingEmptyOrMalformedFileReports1104WithItsPath()
        {
            using (Host host = new Host())
            {
                host.Control.SetMonitoredObject(host.Monitor);
                // Four cases report 1104 with the path: no file, an empty file, lines without a
                // section header, and a line declaring two data bytes but carrying one.
                Assert.Contains("error 1104: " + m_Path, Host.Errors(() => host.Load(m_Path)));
                File.WriteAllText(m_Path, "");
                Assert.Contains("error 1104: " + m_Path, Host.Errors(() => host.Load(m_Path)));
                File.WriteAllText(m_Path, "Time,DeltaTime\n000.1000,000.1000,1,256,0,1,11,S,11\n", Encoding.UTF8);
                Assert.Contains("error 1104: " + m_Path, Host.Errors(() => host.Load(m_Path)));
                File.WriteAllText(m_Path, Host.Section("000.1000,000.1000,1,256,0,2,11,S,11"), Encoding.UTF8);
                Assert.Contains("error 1104: " + m_Path, Host.Errors(() => host.Load(m_Path)));
                Assert.Equal(0, host.View.Nodes.Count);
            }
        }

        [Fact]
        public void LoadKeepsTheMonitoredControllersFramesInsideAPassAndOutsideEveryBlockRange()
        {
            File.WriteAllText(m_Path, Host.Section(
                "000.1000,000.1000,1,256,0,1,11,S,11", "000.2000,000.1000,1,336,0,1,11,S,11",
                "000.3000,000.1000,1,512,0,1,11,S,11", "000.4000,000.1000,2,256,0,1,11,S,12",
                "000.5000,000.1000,1,272,1,1,11,S,11"), Encoding.UTF8);
            using (Host host = new Host())
            {
                // The filter's parent is Ctrl A, so only controller 1's records count.
                host.Monitor.Parent = new MonitoringFilter { Parent = host.Hardware.Controllers[0] };
                host.Monitor.MonitoringConfig.MonitoringPassInfos.Add(new MonitoringInfo { MinId = 0x100, MaxId = 0x1FF });
                host.Monitor.MonitoringConfig.MonitoringBlockInfos.Add(new MonitoringInfo { MinId = 0x150, MaxId = 0x150 });
                // This block sets only a direction; the expected keys show it drops the Tx record
                // 0x110 although MinId and MaxId keep their uint.MaxValue defaults.
                host.Monitor.MonitoringConfig.MonitoringBlockInfos.Add(new MonitoringInfo { MsgDirection = Direction.Tx });
                host.Control.SetMonitoredObject(host.Monitor);
                host.Load(m_Path);
                // 0x150 (336) is blocked, 0x200 lies outside the pass range, the second 0x100 is
                // on controller 2 and 0x110 is Tx, leaving 0x100 Rx.
                Assert.Equal(new[] { "0x100_Ctrl_1_Dir_Rx" }, Keys(host));
                Assert.DoesNotContain(host.View.Columns.Cast<STColumn>(), c => c.Text == "Controller");

                // None of the records belongs to the monitored controller.
                File.WriteAllText(m_Path, Host.Section("000.4000,000.1000,2,256,0,1,11,S,12"), Encoding.UTF8);
                Assert.Contains("error 1104", Host.Errors(() => host.Load(m_Path)));
            }
        }

        [Fact]
        public void SavedFramesLoadBackWithTheSameValues()
        {
            using (Host host = new Host())
            {
                host.Start();
                // A standard CAN frame, an extended one on Ctrl B, a LIN frame with status 0x30
                // (loopback and enhanced checksum, no error bits) and a LIN event.
                host.Send(Host.Can(1.25, Host.CtrlA, 0x100, Direction.Rx, 0x10, 0x00, 0x50),
                          DAQMonitoringMsg.CAN(1.5, 0.25, Host.CtrlB, 0x18FEF100, Direction.Tx, true, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }),
                          DAQMonitoringMsg.LIN(1.75, 0.25, Host.CtrlLin, 0x21, new byte[] { 0, 60 }, 90, 0x30),
                          DAQMonitoringMsg.LINEvent(2.0, 0.25, Host.CtrlLin, 2, 4));
                Host.WaitFor(() => host.View.Nodes.Count == 4);
                host.Monitor.IsMonitoring = false;
                host.Draw().Dispose();
                Func<string[][]> rows = () => host.View.Nodes.Cast<TreeNode>()
                    .Select(n => new[] { n.Key }.Concat(Enumerable.Range(0, 7).Select(i => n.Row.Cells[i].Text)).ToArray()).ToArray();
                string[][] shown = rows();

                BusLogger.SaveMonitorData(m_Path, host.View.Nodes.Cast<TreeNode>().Select(n => n.MonitorData).ToArray());
                host.Load(m_Path);
                host.Draw().Dispose();
                Assert.Equal(shown, rows());

                new FileInfo(m_Path).IsReadOnly = true;
                Assert.Contains("error 1002", Host.Errors(() => BusLogger.SaveMonitorData(m_Path, new[] { host.View.Nodes[0].MonitorData })));
                // Clearing the flag lets Dispose delete the file, since File.Delete throws on a
                // read-only file.
                new FileInfo(m_Path).IsReadOnly = false;
            }
        }
    }
}

/*
 * Checks three ways the monitoring options' ring buffer bounds what the view shows: by frame count
 * with eviction, by frame count with monitoring halted, and by time. Frames builds CAN frames on
 * CtrlA one second apart, so each ID gets its own static node.
 */
using System.Linq;
using System.Threading;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using torneTec.BusNavigator.Internal;
using Xunit;

namespace BusMonitoringControl.Tests
{
    public class RingBufferTests
    {
        private static IBnDAQMonitoringMsg[] Frames(double time, params uint[] ids)
        {
            // Frame i gets time + i, so Frames(2, 0x200, 0x300, 0x400, 0x500) carries times 2 to
            // 5.
            return ids.Select((id, i) => (IBnDAQMonitoringMsg)Host.Can(time + i, Host.CtrlA, id, Direction.Rx, 1)).ToArray();
        }

        [Fact]
        public void SizeModeKeepsTheNewestFramesInTheStaticAndTheHierarchicalLayout()
        {
            using (Host host = new Host())
            {
                host.Monitor.HostMonitoringOptions.RingBufferSize = 3;
                host.Start();
                host.Send(Frames(1, 0x100));
                Host.WaitFor(() => host.View.Nodes.Count == 1);
                // An expanded message node holds its signal rows; it goes as a whole.
                host.Toggle(0);
                host.Send(Frames(2, 0x200, 0x300, 0x400, 0x500));
                Host.WaitFor(() => host.View.Nodes.Find("0x500_Ctrl_1_Dir_Rx") != null);
                // Five frames pass through a ring of three, so 0x100, though expanded, and 0x200
                // are evicted.
                Assert.Equal(new[] { "0x300", "0x400", "0x500" }, host.NodeTexts());

                host.Menu("Floating", "Hierarchical", "By message ID");
                host.Send(Frames(6, 0x500, 0x500));
                Host.WaitFor(() => host.View.Nodes.Count == 1);
                // The hierarchical layout is rebuilt from the ring. After the frames at 6 and 7,
                // the ring holds 0x500 at 5, 6 and 7, so there is one node with three rows.
                Assert.Equal(new[] { 5.0, 6.0, 7.0 }, host.View.Nodes.Find("0x500").TreeRows.Cast<TreeRow>().Select(r => r.MonitorData.Time));
            }
        }

        [Fact]
        public void WithRingModeOffMonitoringStopsOnceTheSizeIsReached()
        {
            using (Host host = new Host())
            {
                host.Monitor.HostMonitoringOptions.RingBufferSize = 3;
                host.Monitor.HostMonitoringOptions.RingBufferMode = RingBufferMode.RingBufferModeOff;
                host.Start();
                host.Send(Frames(1, 0x100, 0x200, 0x300, 0x400, 0x500));
                Host.WaitFor(() => !host.Monitor.IsMonitoring);
                host.Send(Frames(6, 0x600));
                // The pause gives the late frame time to appear if it were still accepted.
                Thread.Sleep(200);
                Assert.Equal(new[] { "0x100", "0x200", "0x300" }, host.NodeTexts());
            }
        }

        [Fact]
        public void TimeModeStopsGrowingAfterTheRingTime()
        {
            using (Host host = new Host())
            {
                host.Monitor.HostMonitoringOptions.RingBufferType = RingBufferType.RingBufferTypeTime;
                host.Monitor.HostMonitoringOptions.RingBufferTime = 0.3;
                host.Start();
                host.Send(Frames(1, 0x100, 0x200));
                Thread.Sleep(600);
                host.Send(Frames(3, 0x300, 0x400, 0x500));
                Host.WaitFor(() => host.View.Nodes.Find("0x500_Ctrl_1_Dir_Rx") != null);
                // Two frames arrive within the 0.3 s window, and the 600 ms pause outlasts it. Of
                // the three later frames only the newest two stay, so the view is held at two.
                Assert.Equal(new[] { "0x400", "0x500" }, host.NodeTexts());
            }
        }
    }
}

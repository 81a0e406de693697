/*
 * Feeds six CAN frames through a Host into the static view. It checks that frames sharing ID,
 * controller and direction collapse into one node that shows the newest frame's values.
 */
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using Xunit;

namespace BusMonitoringControl.Tests
{
    public class MonitoringTests
    {
        [Fact]
        public void StaticViewShowsOneNodePerIdControllerAndDirectionWithTheLatestFrame()
        {
            using (Host host = new Host())
            {
                host.Start();
                host.Send(Host.Can(1.0, Host.CtrlA, 0x100, Direction.Rx, 0x10, 0x00, 0x50),
                          Host.Can(1.1, Host.CtrlA, 0x200, Direction.Tx, 0x01),
                          Host.Can(1.2, Host.CtrlB, 0x300, Direction.Rx, 0xAA, 0xBB));
                // 0x100 now arrives on CtrlA Rx, on CtrlA Tx and on CtrlB Rx; only the first
                // reuses an existing node, which gives five nodes in all.
                host.Send(Host.Can(2.0, Host.CtrlA, 0x100, Direction.Rx, 0x20, 0x01, 0x5A),
                          Host.Can(2.1, Host.CtrlA, 0x100, Direction.Tx, 0x30),
                          Host.Can(2.2, Host.CtrlB, 0x100, Direction.Rx, 0x40));
                Host.WaitFor(() => host.View.Nodes.Count == 5 && host.View.Nodes.Find("0x100_Ctrl_2_Dir_Rx") != null);
                host.Draw();

                TreeNode node = host.View.Nodes.Find("0x100_Ctrl_1_Dir_Rx");
                Assert.Equal("0x100", node.Text);
                // The CtrlA Rx node of 0x100 shows the second of its frames: time 002.0000 and
                // bytes 20 01 5A.
                Assert.Equal(new[] { "000.0010", "002.0000", "EngineData", "Rx", "3", "20 01 5A", "Ctrl A" },
                    System.Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5, 6 }, i => node.Row.Cells[i].Text));
                Assert.Equal("BodyData", host.View.Nodes.Find("0x300_Ctrl_2_Dir_Rx").Row.Cells[2].Text);
                Assert.Equal("Ctrl B", host.View.Nodes.Find("0x100_Ctrl_2_Dir_Rx").Row.Cells[6].Text);
                // Names are looked up per controller: 0x100 is EngineData on CtrlA but unnamed on
                // CtrlB.
                Assert.Equal("", host.View.Nodes.Find("0x100_Ctrl_2_Dir_Rx").Row.Cells[2].Text);
                Assert.Equal("Tx", host.View.Nodes.Find("0x200_Ctrl_1_Dir_Tx").Row.Cells[3].Text);
            }
        }
    }
}

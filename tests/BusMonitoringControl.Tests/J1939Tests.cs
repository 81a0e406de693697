/*
 * Sends the control two J1939 broadcast (BAM) transfers of parameter group 0xFEE3 as extended CAN
 * frames from Ctrl A. It then checks that only the complete transfer gets a row of its own. That
 * row is keyed by the reassembled identifier and shows the configured message name, all 17 bytes
 * and the decoded signal.
 */
using System.Linq;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using torneTec.BusNavigator.Internal;
using Xunit;

namespace BusMonitoringControl.Tests
{
    public class J1939Tests
    {
        private static DAQMonitoringMsg Frame(uint id, params byte[] data)
        {
            return DAQMonitoringMsg.CAN(1.0, 0, Host.CtrlA, id, Direction.Rx, true, data);
        }

        [Fact]
        public void ACompleteBamSessionGivesOneRowWithTheConfiguredMessageAndAMissingPacketNone()
        {
            // Bytes 15 and 16 are 0xE8 and 0x03, so RefTorque (16 bits from bit 120, factor 1)
            // decodes to 0x03E8 = 1000, the 1000 Nm checked at the end.
            byte[] data = Enumerable.Range(0, 17).Select(i => (byte)i).ToArray();
            data[15] = 0xE8;
            data[16] = 0x03;
            using (Host host = new Host())
            {
                host.Start();
                // Source address 1 loses its second packet; source address 0 sends all three.
                host.Send(Frame(0x1CECFF01, 32, 17, 0, 3, 0xFF, 0xE3, 0xFE, 0x00),
                          Frame(0x1CEBFF01, new byte[] { 1 }.Concat(data.Take(7)).ToArray()),
                          Frame(0x1CEBFF01, new byte[] { 3 }.Concat(data.Skip(14)).Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }).ToArray()));
                host.Send(Frame(0x1CECFF00, 32, 17, 0, 3, 0xFF, 0xE3, 0xFE, 0x00),
                          Frame(0x1CEBFF00, new byte[] { 1 }.Concat(data.Take(7)).ToArray()),
                          Frame(0x1CEBFF00, new byte[] { 2 }.Concat(data.Skip(7).Take(7)).ToArray()),
                          Frame(0x1CEBFF00, new byte[] { 3 }.Concat(data.Skip(14)).Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }).ToArray()));
                // Five rows: the announce and data frames of each source, plus the reassembled
                // message of source 0.
                Host.WaitFor(() => host.View.Nodes.Count == 5);

                TreeNode node = host.View.Nodes[4];
                Assert.Equal("0x1CFEE300_Ctrl_1_Dir_Rx", node.Key);
                Assert.Null(host.View.Nodes.Find("0x1CFEE301_Ctrl_1_Dir_Rx"));
                // Expanding row 4 and drawing it fills the cells of the row and of its signal
                // rows, which the asserts read.
                host.Toggle(4);
                host.Draw().Dispose();
                Assert.Equal("EngineConfiguration", node.Row.Cells[2].Text);
                Assert.Equal("17", node.Row.Cells[4].Text);
                Assert.Equal(string.Concat(data.Select(b => b.ToString("X2") + " ")), node.Row.Cells[5].Text);
                Assert.Equal("1000 Nm", node.TreeRows[0].Cells[5].Text);
            }
        }
    }
}

/*
 * Exercises the monitoring control's tree view through the Host: layout switches from the context
 * menu, sorting by header click, decoded signal rows, row colours, column resizing, and scrolling
 * by key, wheel and scroll bar. Host.Menu follows a context menu path, and Click hits the header
 * at the given coordinates, dragging when given a third value. Toggle hits the plus/minus glyph of
 * a visible row, and Draw renders the view to a bitmap. ArrowPixels renders the first column
 * header alone to tell which way its sort arrow points.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using torneTec.BusNavigator.Internal;
using Xunit;
using TreeNode = torneTec.BusNavigator.BusMonitoringControl.TreeNode;

namespace BusMonitoringControl.Tests
{
    public class ViewTests
    {
        [Fact]
        public void ContextMenuSwitchesLayoutsAndRebuildsTheNodesFromTheRing()
        {
            using (Host host = new Host())
            {
                host.Start();
                host.Send(Host.Can(1.0, Host.CtrlA, 0x100, Direction.Rx, 1),
                          Host.Can(1.0, Host.CtrlA, 0x200, Direction.Rx, 2),
                          Host.Can(2.0, Host.CtrlA, 0x100, Direction.Rx, 3));
                // In the static view there are two nodes, and the wait holds until 0x100 shows its
                // second frame at 2.0.
                Host.WaitFor(() => host.View.Nodes.Count == 2 && host.View.Nodes[0].MonitorData.Time == 2.0);

                host.Menu("Floating", "Normal");
                // The normal layout lists every frame held, three, rather than one per ID.
                Assert.Equal(3, host.View.Nodes.Count);

                host.Menu("Floating", "Hierarchical", "By message ID");
                Assert.Equal(new[] { "0x100", "0x200" }, host.NodeTexts());
                Assert.Equal(2, host.View.Nodes.Find("0x100").TreeRows.Count);

                host.Menu("Floating", "Hierarchical", "By time");
                Assert.Equal(new[] { "001.0000", "002.0000" }, host.NodeTexts());
                // Grouped by time, both frames at 1.0 fall under 001.0000.
                Assert.Equal(2, host.View.Nodes.Find("001.0000").TreeRows.Count);
                Assert.Equal("Time", host.View.Columns[0].Text);
                Assert.Equal("ID", host.View.Columns[2].Text);
                host.View.Nodes[0].IsExpanded = true;
                host.Draw().Dispose();
                Assert.Equal("0x200", host.View.Nodes[0].TreeRows[1].Cells[1].Text);

                // Grouped by message ID, the ID header sorts the nodes and the Time header the rows of each.
                host.Menu("Floating", "Hierarchical", "By message ID");
                // x = 20 lies in the ID header: the first click sorts the nodes ascending, the
                // second descending.
                host.Click(20, 10);
                Assert.Equal(new[] { "0x100", "0x200" }, host.NodeTexts());
                host.Click(20, 10);
                Assert.Equal(new[] { "0x200", "0x100" }, host.NodeTexts());
                // x = 170 lies in the Time header. Two clicks leave the node order alone and sort
                // the rows within each node descending, so 0x100 lists 2.0 before 1.0.
                host.Click(170, 10);
                host.Click(170, 10);
                Assert.Equal(new[] { "0x200", "0x100" }, host.NodeTexts());
                Assert.Equal(new[] { 2.0, 1.0 }, host.View.Nodes[1].TreeRows.Cast<TreeRow>().Select(r => r.MonitorData.Time));

                host.Menu("Static");
                // Back in the static layout, the nodes are rebuilt in ascending ID order with ID
                // as the first column.
                Assert.Equal(new[] { "0x100", "0x200" }, host.NodeTexts());
                Assert.Equal("ID", host.View.Columns[0].Text);
            }
        }

        [Fact]
        public void PlusMinusClickShowsDecodedSignalsAndLinRowsThatFollowNewFrames()
        {
            using (Host host = new Host())
            {
                host.Start();
                host.Send(DAQMonitoringMsg.LIN(1.0, 0, Host.CtrlLin, 0x21, new byte[] { 0, 60 }, 90, 0x21),
                          DAQMonitoringMsg.LINEvent(1.1, 0, Host.CtrlLin, 1, 1),
                          Host.Can(1.2, Host.CtrlA, 0x100, Direction.Rx, 0x10, 0x00, 0x50));
                Host.WaitFor(() => host.View.Nodes.Count == 3);
                // Expanded bottom up because Toggle works on visible rows; expanding row 0 first
                // would push the other nodes down.
                host.Toggle(2);
                host.Toggle(1);
                host.Toggle(0);

                Func<int, string[]> rows = i => host.View.Nodes[i].TreeRows.Cast<TreeRow>().Select(r => r.Text + "=" + r.Cells[5].Text).ToArray();
                // LIN frame: raw byte 60 shows as 60 %, the checksum byte 90 is listed, and the
                // protocol fields follow in angle brackets.
                Assert.Equal(new[] { "Window=60 %", "<Checksum>=90", "<Mode>=Enhanced checksum", "<Type>=Unconditional", "<Status>=Checksum error" }, rows(0));
                Assert.Equal(new[] { "<Event>=Wake up", "<Event detail>=Wake-up signal received" }, rows(1));
                // CAN 0x100 with bytes 10 00 50 decodes to 8 km/h and 40 C.
                Assert.Equal(new[] { "Speed=8 km/h", "Temp=40 C" }, rows(2));
                using (Bitmap bitmap = host.Draw())
                {
                    // Bitmap rows map to visible rows: 0 is the LIN node and 1–5 are its five
                    // signal rows. Row 6 is the event node, 7–8 are its rows, and 9 is the CAN
                    // node, which is neither red nor blue.
                    Assert.True(Host.HasTextColour(bitmap, 0, c => c.R > 200 && c.G < 80 && c.B < 80), "an error frame is red");
                    Assert.True(Host.HasTextColour(bitmap, 6, c => c.B > 200 && c.R < 80 && c.G < 80), "an event frame is blue");
                    Assert.False(Host.HasTextColour(bitmap, 9, c => c.R > 200 && c.G < 80 && c.B < 80 || c.B > 200 && c.R < 80 && c.G < 80));
                }

                host.Send(Host.Can(2.0, Host.CtrlA, 0x100, Direction.Rx, 0x20, 0x00));
                Host.WaitFor(() => host.View.Nodes[2].MonitorData.Time == 2.0);
                host.Draw().Dispose();
                // The open node follows the new frame. A first byte of 0x20 doubles the speed to
                // 16 km/h, and with only two bytes Temp has no value.
                Assert.Equal(new[] { "Speed=16 km/h", "Temp=--- C" }, rows(2));
            }
        }

        [Fact]
        public void HeaderClickSortsNodesAndShowsTheArrowEdgeDragResizesAndBarsKeysAndWheelScroll()
        {
            using (Host host = new Host())
            using (Form form = new Form { ClientSize = new Size(900, 100) })
            {
                form.Controls.Add(host.Control);
                form.Show();
                host.Start();
                host.Send(new uint[] { 0x300, 0x100, 0x200, 0x500, 0x400, 0x600, 0x700, 0x800 }
                    .Select(id => (IBnDAQMonitoringMsg)Host.Can(1.0, Host.CtrlB, id, Direction.Rx, 1)).ToArray());
                Host.WaitFor(() => host.View.Nodes.Count == 8);

                host.Click(20, 10);
                // Eight IDs arrive out of order; one ID-header click sorts them ascending.
                Assert.Equal(new[] { "0x100", "0x200", "0x300", "0x400", "0x500", "0x600", "0x700", "0x800" }, host.NodeTexts());
                int[] ascending = ArrowPixels(host);
                host.Click(20, 10);
                Assert.Equal("0x800", host.NodeTexts()[0]);
                int[] descending = ArrowPixels(host);
                // Ascending leaves fewer arrow pixels in the upper half and descending more, so
                // the arrow's tip flips.
                Assert.True(ascending[0] < ascending[1] && descending[0] > descending[1], "the arrow points up, then down");
                // RECT converts from a Rectangle and back unchanged.
                Assert.Equal(new Rectangle(10, 20, 30, 40), new RECT(new Rectangle(10, 20, 30, 40)).ToRectangle());

                // Dragging from the ID column's right edge at x = 75 to x = 120 sets that column's
                // width to 120.
                host.Click(75, 10, 120);
                Assert.Equal(120, host.View.Columns[0].Width);

                // Four rows or fewer are visible: the glyph of the top row belongs to the node scrolled to.
                host.View.Refresh();
                Application.DoEvents();
                System.Windows.Forms.Message down = System.Windows.Forms.Message.Create(IntPtr.Zero, 256, (IntPtr)System.Windows.Forms.Keys.Down, IntPtr.Zero);
                // The Down key scrolls one row, so the glyph of the top row now expands node 1.
                host.View.PreProcessMessage(ref down);
                host.Toggle(0);
                Assert.True(host.View.Nodes[1].IsExpanded, "key");
                System.Windows.Forms.Message typed = System.Windows.Forms.Message.Create(IntPtr.Zero, 0x102, (IntPtr)'a', IntPtr.Zero);
                Assert.False(host.View.PreProcessMessage(ref typed), "a typed character is dispatched");
                // One wheel notch down scrolls SystemInformation.MouseWheelScrollLines further
                // rows.
                host.Mouse("OnMouseWheel", new MouseEventArgs(MouseButtons.None, 0, 0, 0, -120));
                host.Toggle(0);
                Assert.True(host.View.Nodes[1 + SystemInformation.MouseWheelScrollLines].IsExpanded, "wheel");
                // Setting the bar back to 0 scrolls to the top, where the glyph belongs to node 0
                // again.
                host.View.Controls.OfType<VScrollBar>().Single().Value = 0;
                host.Toggle(0);
                Assert.True(host.View.Nodes[0].IsExpanded, "bar");
            }
        }

        /// <summary>Dark pixels of the sort arrow in the upper and lower half of the ID header.</summary>
        private static int[] ArrowPixels(Host host)
        {
            // Index 0 counts pixels above y = 10, index 1 the rest.
            int[] halves = new int[2];
            using (Bitmap bitmap = new Bitmap(75, 22))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                host.View.DrawColumnHeader(graphics, new Rectangle(0, 0, 75, 22), host.View.Columns[0]);
                for (int y = 0; y < 22; y++)
                {
                    for (int x = 0; x < 75; x++)
                    {
                        // Only pixels of exactly this colour count toward the arrow.
                        if (bitmap.GetPixel(x, y).ToArgb() == unchecked((int)0xFF404040))
                        {
                            halves[y < 10 ? 0 : 1]++;
                        }
                    }
                }
            }
            return halves;
        }
    }
}

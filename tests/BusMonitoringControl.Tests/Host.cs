using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using Message = torneTec.BusNavigator.Automation.Message;
using TreeNode = torneTec.BusNavigator.BusMonitoringControl.TreeNode;
using torneTec.BusNavigator.Internal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusMonitoringControl.Tests
{
    /// <summary>The host's part: a CAN hardware with two controllers, a monitor under it, and
    /// the control joined to the monitor as the host joins it.</summary>
    internal sealed class Host : IDisposable
    {
        public const uint CtrlA = 1, CtrlB = 2, CtrlLin = 3;

        public readonly Hardware Hardware = new Hardware("CAN hardware", BusType.CAN);
        public readonly MonitorNode Monitor;
        public readonly torneTec.BusNavigator.BusMonitoringControl.BusMonitoringControl Control;
        public readonly BusMonitoringControlView View;

        public Host(object monitorParent = null)
        {
            CommunicationMatrix a = new CommunicationMatrix((int)CtrlA, 11);
            a.Messages.Add(new Message(0x100, "EngineData")
                .Add(new CANSignal { Name = "Speed", Unit = "km/h", SignalStartBit = 0, Length = 16, Factor = 0.5, DataType = 2 })
                .Add(new CANSignal { Name = "Temp", Unit = "C", SignalStartBit = 16, Length = 8, Offset = -40, DataType = 2 }));
            a.Messages.Add(new Message(0x200, "BrakeData"));
            a.Messages.Add(new Message(0xFEE3, "EngineConfiguration")
                .Add(new CANSignal { Name = "RefTorque", Unit = "Nm", SignalStartBit = 120, Length = 16, DataType = 2 }));
            CommunicationMatrix b = new CommunicationMatrix((int)CtrlB, 12);
            b.Messages.Add(new Message(0x300, "BodyData"));
            CommunicationMatrix lin = new CommunicationMatrix((int)CtrlLin, 13);
            lin.Messages.Add(new LINMessage(0x21, "DoorStatus", FrameType.Unconditional)
                .Add(new LINSignal { Name = "Window", Unit = "%", SignalStartBit = 8, Length = 8 }));
            Hardware.AddController("Ctrl A", a);
            Hardware.AddController("Ctrl B", b);
            Hardware.AddController("LIN", lin);
            Monitor = new MonitorNode("Monitor", monitorParent ?? Hardware, ProtocolType.CAN);

            Control = new torneTec.BusNavigator.BusMonitoringControl.BusMonitoringControl();
            Control.Size = new Size(900, 600);
            View = (BusMonitoringControlView)Control.Controls[0];
        }

        public void Start()
        {
            Control.SetMonitoredObject(Monitor);
            Monitor.IsMonitoring = true;
        }

        public void Send(params IBnDAQMonitoringMsg[] frames)
        {
            Control.GetMonitoringClient().OnNewMessages(new List<IBnDAQMonitoringMsg>(frames));
        }

        /// <summary>Loads a log file as the Load... menu item does, and waits until the view has
        /// seen the load end.</summary>
        public void Load(string path)
        {
            RunUntilStopped(() => View.BusMonitoringControlModel.LoadLogFile(path));
        }

        /// <summary>Runs the action and waits until the control's view or logger has handled the
        /// end of the run that it starts.</summary>
        public void RunUntilStopped(Action action)
        {
            BusMonitoringControlModel model = (BusMonitoringControlModel)Control.GetMonitoringClient();
            using (ManualResetEvent stopped = new ManualResetEvent(false))
            {
                EventHandler handler = (sender, e) => { if (!model.IsStarted) stopped.Set(); };
                model.MonitoringStateChangedEvent += handler;
                action();
                Assert.True(stopped.WaitOne(5000), "the run ends");
                model.MonitoringStateChangedEvent -= handler;
            }
        }

        /// <summary>What the error handler reports while the action runs.</summary>
        public static string Errors(Action action)
        {
            System.IO.TextWriter error = Console.Error;
            System.IO.StringWriter writer = new System.IO.StringWriter();
            Console.SetError(writer);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(error);
            }
            return writer.ToString();
        }

        /// <summary>A log file section: its header, with the byte count of the section, the
        /// column header and the lines.</summary>
        public static string Section(params string[] lines)
        {
            string body = "\n" + BusLoggerHeader + "\n" + string.Concat(lines.Select(l => l + "\n"));
            string header = "Bus,CAN,NumMessages,0x{0:x16},NumChars,0x{1:x16},Time,12:00:00,Date,13-Dec-26";
            int size = string.Format(header, 0, 0).Length + body.Length;
            return string.Format(header, lines.Length, size) + body;
        }

        public const string BusLoggerHeader = "Time,DeltaTime,ControllerID,MsgID,Dir,DataLen,Data,Type,DatabaseID";

        public static DAQMonitoringMsg Can(double time, uint ctrl, uint id, Direction dir, params byte[] data)
        {
            return DAQMonitoringMsg.CAN(time, 0.001, ctrl, id, dir, false, data);
        }

        public string[] NodeTexts()
        {
            return View.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>Draws the rows as a paint does, which fills the cells.</summary>
        public Bitmap Draw()
        {
            Bitmap bitmap = new Bitmap(View.Width, View.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                View.DrawRows(graphics);
            }
            return bitmap;
        }

        /// <summary>Clicks the context menu item at that path, as a user does.</summary>
        public void Menu(params string[] path)
        {
            ToolStripItemCollection items = View.ContextMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        /// <summary>Presses and releases the left button at a point of the view.</summary>
        public void Click(int x, int y, int releaseX = -1)
        {
            Mouse("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            Mouse("OnMouseMove", new MouseEventArgs(MouseButtons.Left, 1, releaseX < 0 ? x : releaseX, y, 0));
            Mouse("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, releaseX < 0 ? x : releaseX, y, 0));
        }

        /// <summary>Clicks the plus/minus glyph of the row at that index from the top.</summary>
        public void Toggle(int row)
        {
            Click(9, 22 + row * 18 + 5);
        }

        public void Mouse(string handler, MouseEventArgs e)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(View, new object[] { e });
        }

        /// <summary>True when the rows of that band hold text of about that colour.</summary>
        public static bool HasTextColour(Bitmap bitmap, int row, Func<Color, bool> colour)
        {
            for (int y = 22 + row * 18; y < 22 + (row + 1) * 18; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    if (colour(bitmap.GetPixel(x, y)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Control.Dispose();
        }
    }
}

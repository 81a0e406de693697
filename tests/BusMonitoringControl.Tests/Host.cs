using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusMonitoringControl;
using torneTec.BusNavigator.Internal;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusMonitoringControl.Tests
{
    /// <summary>The host's part: a CAN hardware with two controllers, a monitor under it, and
    /// the control joined to the monitor as the host joins it.</summary>
    internal sealed class Host : IDisposable
    {
        public const uint CtrlA = 1, CtrlB = 2;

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
            CommunicationMatrix b = new CommunicationMatrix((int)CtrlB, 12);
            b.Messages.Add(new Message(0x300, "BodyData"));
            Hardware.AddController("Ctrl A", a);
            Hardware.AddController("Ctrl B", b);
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

        public static DAQMonitoringMsg Can(double time, uint ctrl, uint id, Direction dir, params byte[] data)
        {
            return DAQMonitoringMsg.CAN(time, 0.001, ctrl, id, dir, false, data);
        }

        /// <summary>Draws the rows as a paint does, which fills the cells.</summary>
        public void Draw()
        {
            using (Bitmap bitmap = new Bitmap(View.Width, View.Height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                View.DrawRows(graphics);
            }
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

// The host's part, and no more: builds a host configuration in code, embeds the control in a
// window and replays the frames of a log file through it as the DAQ device would deliver them.
// Given a second file name, it logs the replayed frames to that file through a logging node.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;
using Message = torneTec.BusNavigator.Automation.Message;
using BusMonitoringControl = torneTec.BusNavigator.BusMonitoringControl.BusMonitoringControl;

namespace BusMonitoringExample
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: BusMonitoringExample FRAMES.csv [LOGFILE.csv]");
                return 2;
            }
            // Setting up the hardware does not depend on the log file, so it is ready before any
            // frame is read. Every line of the frames file is handed to DAQMonitoringMsg.Parse,
            // and a line for which Parse returns null is skipped rather than stopping the run.
            Hardware hardware = BuildConfiguration();
            List<IBnDAQMonitoringMsg> frames = new List<IBnDAQMonitoringMsg>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                DAQMonitoringMsg frame = DAQMonitoringMsg.Parse(line);
                if (frame != null)
                {
                    frames.Add(frame);
                }
            }

            BusMonitoringControl control = new BusMonitoringControl();
            // With a log file named, no window is opened and the replay runs on the main thread.
            // Logging is switched on before the first frame and off only after Replay returns,
            // including its closing one-second pause, so every replayed frame falls inside the
            // running period.
            if (args.Length > 1)
            {
                // GetFullPath resolves a relative log file name against the current directory.
                LoggingNode logging = new LoggingNode("Logging", hardware, ProtocolType.CAN, Path.GetFullPath(args[1]));
                control.SetMonitoredObject(logging);
                logging.IsLoggingRunning = true;
                Replay(control.GetMonitoringClient(), frames);
                logging.IsLoggingRunning = false;
                control.Dispose();
                return 0;
            }

            // Without a log file, a monitoring node drives the control inside a window. The node
            // is attached to the control and monitoring is switched on before the window exists,
            // so both are in place when the replay starts.
            MonitorNode monitor = new MonitorNode("Monitor", hardware, ProtocolType.CAN);
            Form form = new Form { Text = "Bus monitoring - " + Path.GetFileName(args[0]), Size = new Size(1000, 500) };
            form.Controls.Add(control);
            control.SetMonitoredObject(monitor);
            monitor.IsMonitoring = true;
            // The replay starts only once the window is shown. It runs on its own thread so the UI
            // thread stays free to pump messages, and as a background thread it does not keep the
            // process alive if the window is closed mid-replay.
            form.Shown += delegate
            {
                new Thread(delegate()
                {
                    // This blocks the replay thread for the time span of the frames plus one
                    // second.
                    Replay(control.GetMonitoringClient(), frames);
                    // Monitoring stops when the replay is done, which enables Load... and Save....
                    form.BeginInvoke(new MethodInvoker(delegate { monitor.IsMonitoring = false; }));
                }) { IsBackground = true }.Start();
            };
            // Application.Run returns when the window closes, and only then does Main return 0.
            Application.Run(form);
            return 0;
        }

        /// <summary>Hands the frames over in batches of 50 ms, at the pace of their time stamps,
        /// then gives the control's own thread time for the last batch before the node stops.</summary>
        private static void Replay(IBnMonitoringClient client, List<IBnDAQMonitoringMsg> frames)
        {
            Stopwatch watch = Stopwatch.StartNew();
            int index = 0;
            while (index < frames.Count)
            {
                // A batch takes the first unsent frame and every following frame stamped less than
                // 50 ms after it. For stamps 10.00, 10.02, 10.049 and 10.06, the first batch takes
                // three frames and the next one starts at 10.06. The first frame always qualifies,
                // so each pass makes progress.
                double batchStart = frames[index].Timestamp;
                List<IBnDAQMonitoringMsg> batch = new List<IBnDAQMonitoringMsg>();
                while (index < frames.Count && frames[index].Timestamp < batchStart + 0.05)
                {
                    batch.Add(frames[index++]);
                }
                // The batch's offset from the first frame, in milliseconds, minus the wall time
                // already spent. For the batch at 10.06, 60 ms are due; after 45 ms the thread
                // sleeps 15. When the replay is behind, the value is negative and the batch goes
                // out at once without catching up.
                int wait = (int)((batchStart - frames[0].Timestamp) * 1000 - watch.ElapsedMilliseconds);
                if (wait > 0)
                {
                    Thread.Sleep(wait);
                }
                // OnNewMessages is called on the replaying thread, not on the UI thread.
                client.OnNewMessages(batch);
            }
            Thread.Sleep(1000);
        }

        /// <summary>One hardware with two CAN controllers and a LIN controller, each with an
        /// active communication matrix.</summary>
        private static Hardware BuildConfiguration()
        {
            CommunicationMatrix powertrain = new CommunicationMatrix(1, 1);
            // EngineSpeed has a factor of 0.25, so a raw value of 4000 reads as 1000 rpm.
            // OilTemp's offset of -40 turns a raw 130 into 90 C. AmbientTemp is a 32-bit single.
            powertrain.Messages.Add(new Message(0x100, "EngineData")
                .Add(new CANSignal { Name = "EngineSpeed", Unit = "rpm", SignalStartBit = 0, Length = 16, Factor = 0.25, DataType = 2 })
                .Add(new CANSignal { Name = "Torque", Unit = "Nm", SignalStartBit = 23, Length = 16, DataType = 1, ByteLayout = 1 }));
            powertrain.Messages.Add(new Message(0x120, "Temperatures")
                .Add(new CANSignal { Name = "OilTemp", Unit = "C", SignalStartBit = 0, Length = 8, Offset = -40, DataType = 2 })
                .Add(new CANSignal { Name = "AmbientTemp", Unit = "C", SignalStartBit = 32, Length = 32, DataType = 3 }));
            powertrain.Messages.Add(new Message(0xFEE3, "EngineConfiguration")
                .Add(new CANSignal { Name = "SpeedAtIdle", Unit = "rpm", SignalStartBit = 0, Length = 16, Factor = 0.125, DataType = 2 })
                .Add(new CANSignal { Name = "ReferenceTorque", Unit = "Nm", SignalStartBit = 120, Length = 16, DataType = 2 }));

            CommunicationMatrix body = new CommunicationMatrix(2, 2);
            // GearRatio and ReverseSpeed both occupy bits 8 to 15. Which of the two applies is
            // selected by the Mode signal, the mode manager, matching ModeIndex 1 or 2.
            body.Messages.Add(new Message(0x300, "Gearbox")
                .Add(new CANSignal { Name = "Mode", Unit = "", SignalStartBit = 0, Length = 8, DataType = 2, IsModeManager = true })
                .Add(new CANSignal { Name = "GearRatio", Unit = "", SignalStartBit = 8, Length = 8, Factor = 0.1, DataType = 2, Type = 2, ModeIndex = 1 })
                .Add(new CANSignal { Name = "ReverseSpeed", Unit = "km/h", SignalStartBit = 8, Length = 8, DataType = 2, Type = 2, ModeIndex = 2 }));
            body.Messages.Add(new Message(0x310, "Lights")
                .Add(new CANSignal { Name = "Brightness", Unit = "%", SignalStartBit = 8, Length = 12, Factor = 0.1, DataType = 2, ByteLayout = 2 }));

            CommunicationMatrix lin = new CommunicationMatrix(3, 3);
            lin.Messages.Add(new LINMessage(0x21, "DoorStatus", FrameType.Unconditional)
                .Add(new LINSignal { Name = "DoorOpen", Unit = "", SignalStartBit = 0, Length = 1 })
                .Add(new LINSignal { Name = "WindowPosition", Unit = "%", SignalStartBit = 8, Length = 8 }));

            Hardware hardware = new Hardware("DAQ device", BusType.CAN);
            // ConfigurationHelper finds a frame's controller by scanning these controllers in the
            // order added and takes the first whose active matrix has the frame's unique id. Each
            // matrix here is built with different numbers, so no two controllers collide.
            hardware.AddController("Powertrain", powertrain);
            hardware.AddController("Body", body);
            hardware.AddController("LIN Body", lin);
            return hardware;
        }
    }
}

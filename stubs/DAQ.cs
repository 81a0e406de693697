// Stand-in for the DAQ device that delivers frames to the control: one received frame, with its
// fields packed the way MonitorData (TreeItem.cs) reads them.
using System;
using System.Collections.Generic;
using System.Globalization;
using torneTec.BusNavigator.Automation;

namespace torneTec.BusNavigator.Internal
{
    public class DAQMonitoringMsg : IBnDAQMonitoringMsg
    {
        public ProtocolType BusType { get; set; }
        public uint FrameID { get; set; }
        public uint ID { get; set; }
        public uint Service { get; set; }
        public uint Data1 { get; set; }
        public uint Data2 { get; set; }
        public ushort DLC { get; set; }
        public uint CANUniqueId { get; set; }
        public double Timestamp { get; set; }
        public double DeltaTime { get; set; }
        public ContentType TypeOfFrame { get; set; }
        public uint LINEventID { get; set; }
        public uint LINEventSubID { get; set; }
        public bool ErrorInFrame { get; set; }
        public FrameStatus[] StatusOfFrame { get; set; } = new FrameStatus[0];

        /// <summary>A CAN frame: direction in Service bit 0, extended ID in bit 30.</summary>
        public static DAQMonitoringMsg CAN(double time, double deltaTime, uint uniqueId, uint id, Direction direction, bool extended, byte[] data)
        {
            DAQMonitoringMsg msg = Frame(ProtocolType.CAN, time, deltaTime, uniqueId, id, data);
            msg.Service = (uint)direction | (extended ? 1u << 30 : 0);
            msg.TypeOfFrame = ContentType.Message;
            return msg;
        }

        /// <summary>A LIN frame: the status byte (bit 0 checksum error, 1 slave not responding,
        /// 2 data lost, 3 framing error, 4 loopback, which is the direction, 5 enhanced checksum) in
        /// ID bits 16-23, the checksum in Service bits 8-15.</summary>
        public static DAQMonitoringMsg LIN(double time, double deltaTime, uint uniqueId, uint id, byte[] data, uint checksum, uint status)
        {
            DAQMonitoringMsg msg = Frame(ProtocolType.LIN, time, deltaTime, uniqueId, id, data);
            msg.ID = id | ((status & 0xFF) << 16);
            msg.Service = (checksum & 0xFF) << 8;
            msg.TypeOfFrame = ContentType.Frame;
            msg.ErrorInFrame = (status & 0xF) != 0;
            List<FrameStatus> flags = new List<FrameStatus>();
            for (int bit = 0; bit < 6; bit++)
            {
                if (((status >> bit) & 1) != 0)
                {
                    flags.Add((FrameStatus)bit);
                }
            }
            msg.StatusOfFrame = flags.ToArray();
            return msg;
        }

        /// <summary>A LIN event (wake-up, sleep, errors), reported with frame ID 255.</summary>
        public static DAQMonitoringMsg LINEvent(double time, double deltaTime, uint uniqueId, uint eventId, uint eventSubId)
        {
            DAQMonitoringMsg msg = Frame(ProtocolType.LIN, time, deltaTime, uniqueId, 255, new byte[0]);
            msg.TypeOfFrame = ContentType.Event;
            msg.LINEventID = eventId;
            msg.LINEventSubID = eventSubId;
            return msg;
        }

        /// <summary>
        /// A frame from a line of the control's log format (Time, DeltaTime, ControllerID, MsgID,
        /// Dir, DataLen, Data, Type, DatabaseID, and for LIN checksum and status, or event ID and
        /// sub ID for message ID 255); null for a line that is no frame.
        /// </summary>
        public static DAQMonitoringMsg Parse(string line)
        {
            string[] items = line.Trim().Split(',');
            if (items.Length != 9 && items.Length != 11)
            {
                return null;
            }
            try
            {
                double time = double.Parse(items[0], CultureInfo.InvariantCulture);
                double deltaTime = double.Parse(items[1], CultureInfo.InvariantCulture);
                uint uniqueId = uint.Parse(items[2]), id = uint.Parse(items[3]), direction = uint.Parse(items[4]);
                string[] hex = items[6].Length == 0 ? new string[0] : items[6].Split('-', ' ');
                byte[] data = Array.ConvertAll(hex, h => byte.Parse(h, NumberStyles.HexNumber));
                if (items.Length == 9)
                {
                    return CAN(time, deltaTime, uniqueId, id, (Direction)direction, items[7] == "E", data);
                }
                uint checksumOrEventId = uint.Parse(items[9]), statusOrEventSubId = uint.Parse(items[10]);
                return id == 255 ? LINEvent(time, deltaTime, uniqueId, checksumOrEventId, statusOrEventSubId) : LIN(time, deltaTime, uniqueId, id, data, checksumOrEventId, statusOrEventSubId);
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                return null;
            }
        }

        private static DAQMonitoringMsg Frame(ProtocolType busType, double time, double deltaTime, uint uniqueId, uint id, byte[] data)
        {
            DAQMonitoringMsg msg = new DAQMonitoringMsg { BusType = busType, Timestamp = time, DeltaTime = deltaTime, CANUniqueId = uniqueId, FrameID = id, ID = id, DLC = (ushort)data.Length };
            for (int i = 0; i < data.Length && i < 8; i++)
            {
                if (i < 4)
                {
                    msg.Data1 |= (uint)data[i] << (i * 8);
                }
                else
                {
                    msg.Data2 |= (uint)data[i] << ((i - 4) * 8);
                }
            }
            return msg;
        }
    }
}

// Stand-in for the host's bus-coding library (torneTec.BusCodingLib): decodes the signals of a
// message from its payload, and reassembles J1939 transport-protocol sessions (J1939-21).
using System;
using System.Collections.Generic;

namespace torneTec.BusCodingLib
{
    /// <summary>Where the start bit sits and how the signal runs through the bytes.</summary>
    public enum CANSignalType
    {
        /// <summary>Little endian; the start bit is the least significant bit.</summary>
        socketCANIntel,
        /// <summary>Big endian; the start bit is the most significant bit.</summary>
        socketCANMotorola,
        /// <summary>Big endian; the start bit is the least significant bit.</summary>
        canoeMotorola,
        /// <summary>Big endian with bits counted from the most significant bit of byte 0; the start bit is the most significant bit.</summary>
        inverseMotorola
    }

    public enum CANSignalDataType
    {
        Unknown,
        Signed,
        Unsigned,
        Single
    }

    public enum BitCountingType
    {
        Intel,
        Motorola
    }

    public class BusMessageException : Exception
    {
        public BusMessageException(string message) : base(message)
        {
        }
    }

    public interface IBusSignal
    {
        string Name { get; }
        string Unit { get; }
        bool SignalValueValid { get; }
        double GetPhysicalValue();
    }

    public interface IBusMessage
    {
        IBusSignal NewSignal(string name, string unit, uint startBit, byte length, CANSignalType signalType, double factor, double offset,
            bool isModeManager, bool isModeDependent, ulong modeIndex, CANSignalDataType dataType);
        IBusSignal NewSignal(string name, string unit, uint startBit, byte length, bool isSigned, bool isLittleEndian,
            BitCountingType bitCounting, double factor, double offset, CANSignalDataType dataType);
        void AddSignal(IBusSignal signal);
        void DecodeMessage(byte[] payload);
        IBusSignal GetSignal(string name);
        List<IBusSignal> GetAllSignals();
    }

    public class BusMessage : IBusMessage
    {
        private readonly List<IBusSignal> m_Signals = new List<IBusSignal>();

        public BusMessage(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public IBusSignal NewSignal(string name, string unit, uint startBit, byte length, CANSignalType signalType, double factor, double offset,
            bool isModeManager, bool isModeDependent, ulong modeIndex, CANSignalDataType dataType)
        {
            return new BusSignal(name, unit, Layout(startBit, length, signalType, dataType), factor, offset, isModeManager, isModeDependent, modeIndex, dataType);
        }

        /// <summary>The LIN form: little endian signals, or big endian ones whose start bit is
        /// counted as the most (Motorola) or least (Intel) significant bit.</summary>
        public IBusSignal NewSignal(string name, string unit, uint startBit, byte length, bool isSigned, bool isLittleEndian,
            BitCountingType bitCounting, double factor, double offset, CANSignalDataType dataType)
        {
            CANSignalType signalType = isLittleEndian ? CANSignalType.socketCANIntel
                : (bitCounting == BitCountingType.Motorola ? CANSignalType.socketCANMotorola : CANSignalType.canoeMotorola);
            if (isSigned && dataType == CANSignalDataType.Unknown)
            {
                dataType = CANSignalDataType.Signed;
            }
            return NewSignal(name, unit, startBit, length, signalType, factor, offset, false, false, 0, dataType);
        }

        public void AddSignal(IBusSignal signal)
        {
            m_Signals.Add(signal);
        }

        /// <summary>Decodes every signal; a mode-dependent signal is valid only while the
        /// mode-manager signal holds its mode index.</summary>
        public void DecodeMessage(byte[] payload)
        {
            BusSignal modeManager = null;
            foreach (BusSignal signal in m_Signals)
            {
                signal.Decode(payload);
                if (signal.IsModeManager && modeManager == null)
                {
                    modeManager = signal;
                }
            }
            foreach (BusSignal signal in m_Signals)
            {
                if (signal.IsModeDependent && (modeManager == null || !modeManager.SignalValueValid || modeManager.Raw != signal.ModeIndex))
                {
                    signal.SignalValueValid = false;
                }
            }
        }

        public IBusSignal GetSignal(string name)
        {
            return m_Signals.Find(delegate(IBusSignal s) { return s.Name == name; });
        }

        public List<IBusSignal> GetAllSignals()
        {
            return new List<IBusSignal>(m_Signals);
        }

        /// <summary>The payload bit positions (byte * 8 + bit, bit 0 the least significant) of the
        /// signal, least significant signal bit first.</summary>
        private static int[] Layout(uint startBit, byte length, CANSignalType signalType, CANSignalDataType dataType)
        {
            if (length == 0 || length > 64 || (dataType == CANSignalDataType.Single && length != 32))
            {
                throw new BusMessageException("Signal length " + length + " cannot be decoded");
            }
            int[] bits = new int[length];
            int bit = (int)startBit;
            for (int i = 0; i < length; i++)
            {
                if (bit < 0)
                {
                    throw new BusMessageException("Signal at start bit " + startBit + " runs out of the payload");
                }
                switch (signalType)
                {
                    case CANSignalType.socketCANMotorola:
                        // From the most significant bit down, continuing at bit 7 of the next byte.
                        bits[length - 1 - i] = bit;
                        bit = (bit % 8 == 0) ? bit + 15 : bit - 1;
                        break;
                    case CANSignalType.canoeMotorola:
                        // From the least significant bit up, continuing at bit 0 of the previous byte.
                        bits[i] = bit;
                        bit = (bit % 8 == 7) ? bit - 15 : bit + 1;
                        break;
                    case CANSignalType.inverseMotorola:
                        bits[length - 1 - i] = (bit / 8) * 8 + 7 - (bit % 8);
                        bit++;
                        break;
                    default:
                        bits[i] = bit++;
                        break;
                }
            }
            return bits;
        }
    }

    internal class BusSignal : IBusSignal
    {
        private readonly int[] m_Bits;
        private readonly double m_Factor;
        private readonly double m_Offset;
        private readonly CANSignalDataType m_DataType;

        public BusSignal(string name, string unit, int[] bits, double factor, double offset, bool isModeManager, bool isModeDependent,
            ulong modeIndex, CANSignalDataType dataType)
        {
            Name = name;
            Unit = unit;
            m_Bits = bits;
            m_Factor = factor;
            m_Offset = offset;
            IsModeManager = isModeManager;
            IsModeDependent = isModeDependent;
            ModeIndex = modeIndex;
            m_DataType = dataType;
        }

        public string Name { get; private set; }
        public string Unit { get; private set; }
        public bool SignalValueValid { get; set; }
        public bool IsModeManager { get; private set; }
        public bool IsModeDependent { get; private set; }
        public ulong ModeIndex { get; private set; }
        public ulong Raw { get; private set; }

        /// <summary>Invalid when the payload is too short for the signal.</summary>
        public void Decode(byte[] payload)
        {
            Raw = 0;
            SignalValueValid = payload != null;
            for (int i = 0; SignalValueValid && i < m_Bits.Length; i++)
            {
                int bit = m_Bits[i];
                SignalValueValid = bit / 8 < payload.Length;
                if (SignalValueValid && ((payload[bit / 8] >> (bit % 8)) & 1) != 0)
                {
                    Raw |= 1UL << i;
                }
            }
        }

        public double GetPhysicalValue()
        {
            double value;
            int length = m_Bits.Length;
            if (m_DataType == CANSignalDataType.Single)
            {
                value = BitConverter.ToSingle(BitConverter.GetBytes((uint)Raw), 0);
            }
            else if (m_DataType == CANSignalDataType.Signed && length < 64 && (Raw >> (length - 1)) != 0)
            {
                value = (long)Raw - (1L << length);
            }
            else if (m_DataType == CANSignalDataType.Signed)
            {
                value = (long)Raw;
            }
            else
            {
                value = Raw;
            }
            return value * m_Factor + m_Offset;
        }
    }

    public interface ILongMessage
    {
        uint ContainedPGN { get; }
        byte[] Payload { get; }
        uint CanID { get; }
        UInt16 ReceivedBytes { get; }
        uint CANUniqueID { get; }
        double TimeStamp { get; }
    }

    public class LongMessageException : Exception
    {
        public LongMessageException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One J1939 transport session: a TP.CM BAM or RTS frame (PF 0xEC) opens it with the total
    /// size, the packet count and the PGN; TP.DT frames (PF 0xEB) of the same source address on the
    /// same bus carry a sequence number and seven bytes each.
    /// </summary>
    public class LongMessage : ILongMessage
    {
        private const byte PF_TP_CM = 0xEC;
        private const byte PF_TP_DT = 0xEB;
        private const byte CONTROL_RTS = 16;
        private const byte CONTROL_BAM = 32;

        private readonly byte[] m_Buffer;
        private readonly uint m_SourceAddress;
        private readonly uint m_Priority;
        private readonly int m_Packets;
        private readonly int m_Size;
        private int m_ReceivedPackets;

        public static bool IsRTSorBAMMessage(uint id, byte[] payload)
        {
            return PduFormat(id) == PF_TP_CM && payload != null && payload.Length >= 8
                && (payload[0] == CONTROL_BAM || payload[0] == CONTROL_RTS);
        }

        public LongMessage(double time, uint id, uint uniqueId, byte[] payload)
        {
            if (!IsRTSorBAMMessage(id, payload))
            {
                throw new LongMessageException("Not a TP.CM BAM or RTS frame");
            }
            m_Size = payload[1] | (payload[2] << 8);
            m_Packets = payload[3];
            ContainedPGN = (uint)(payload[5] | (payload[6] << 8) | (payload[7] << 16));
            m_SourceAddress = id & 0xFF;
            m_Priority = (id >> 26) & 0x7;
            m_Buffer = new byte[m_Packets * 7];
            CANUniqueID = uniqueId;
            TimeStamp = time;
        }

        public uint ContainedPGN { get; private set; }
        public uint CANUniqueID { get; private set; }
        public double TimeStamp { get; private set; }
        public bool HasProtocolError { get; private set; }

        /// <summary>The identifier the PGN has as a single frame from the same source.</summary>
        public uint CanID
        {
            get { return (m_Priority << 26) | (ContainedPGN << 8) | m_SourceAddress; }
        }

        public UInt16 ReceivedBytes
        {
            get { return (UInt16)Math.Min(m_ReceivedPackets * 7, m_Size); }
        }

        public byte[] Payload
        {
            get
            {
                byte[] payload = new byte[ReceivedBytes];
                Array.Copy(m_Buffer, payload, payload.Length);
                return payload;
            }
        }

        /// <summary>True for a TP.DT frame of this session; notExpected is set when its sequence
        /// number is not the next one.</summary>
        public bool IsExpectedMessage(double time, uint id, uint uniqueId, byte[] payload, ref bool notExpected)
        {
            bool isSession = PduFormat(id) == PF_TP_DT && (id & 0xFF) == m_SourceAddress && uniqueId == CANUniqueID;
            notExpected = isSession && (payload == null || payload.Length == 0 || payload[0] != m_ReceivedPackets + 1);
            return isSession;
        }

        public void AddMessage(double time, uint id, uint uniqueId, byte[] payload)
        {
            if (payload == null || payload.Length < 8)
            {
                throw new LongMessageException("A TP.DT frame carries 8 bytes");
            }
            if (payload[0] != m_ReceivedPackets + 1 || m_ReceivedPackets >= m_Packets)
            {
                HasProtocolError = true;
                return;
            }
            Array.Copy(payload, 1, m_Buffer, m_ReceivedPackets * 7, 7);
            m_ReceivedPackets++;
            TimeStamp = time;
        }

        public bool MessageIsComplete()
        {
            return !HasProtocolError && m_ReceivedPackets == m_Packets;
        }

        private static uint PduFormat(uint id)
        {
            return (id >> 16) & 0xFF;
        }
    }
}

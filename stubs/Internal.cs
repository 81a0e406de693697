// Stand-in for the host application's monitoring interfaces (torneTec.BusNavigator.Internal).
using System.Collections.Generic;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;

namespace torneTec.BusNavigator.Internal
{
    /// <summary>A node of the host that can be monitored or logged.</summary>
    public interface IBnMonitoringConfigurationProvider
    {
        IBnMonitoringConfig MonitoringConfig { get; }
    }

    public interface IBnMonitoringConfig
    {
        BusType BusType { get; }
        /// <summary>Pass ranges; null passes nothing, empty passes everything.</summary>
        IList<IBnMonitoringInfo> MonitoringPassInfos { get; }
        IList<IBnMonitoringInfo> MonitoringBlockInfos { get; }
    }

    /// <summary>What the host calls on the embedded control.</summary>
    public interface IBnBusMonitoringControl
    {
        void SetParentWindowHandle(int Handle);
        void SetMonitoredObject(IBnMonitoringConfigurationProvider monitoringProviderObject);
        IBnMonitoringClient GetMonitoringClient();
    }

    /// <summary>Receives the frames of the DAQ device, as a List&lt;IBnDAQMonitoringMsg&gt;.</summary>
    public interface IBnMonitoringClient
    {
        void OnNewMessages(object Messages);
    }

    /// <summary>One frame received by the DAQ device.</summary>
    public interface IBnDAQMonitoringMsg
    {
        ProtocolType BusType { get; }
        uint FrameID { get; }
        /// <summary>LIN: bits 16-23 hold the frame status, bit 20 the direction.</summary>
        uint ID { get; }
        /// <summary>CAN: bit 0 direction, bit 30 extended ID. LIN: bits 8-15 checksum.</summary>
        uint Service { get; }
        /// <summary>Payload bytes 0-3, lowest byte first.</summary>
        uint Data1 { get; }
        /// <summary>Payload bytes 4-7, lowest byte first.</summary>
        uint Data2 { get; }
        ushort DLC { get; }
        uint CANUniqueId { get; }
        double Timestamp { get; }
        double DeltaTime { get; }
        ContentType TypeOfFrame { get; }
        uint LINEventID { get; }
        uint LINEventSubID { get; }
        bool ErrorInFrame { get; }
        FrameStatus[] StatusOfFrame { get; }
    }

    public interface IBnHostMonitoringOptions
    {
        RingBufferMode RingBufferMode { get; }
        double RingBufferSize { get; }
        /// <summary>Seconds.</summary>
        double RingBufferTime { get; }
        RingBufferType RingBufferType { get; }
    }

    public enum RingBufferMode
    {
        RingBufferModeOff,
        RingBufferModeOn
    }

    public enum RingBufferType
    {
        RingBufferTypeTime,
        RingBufferTypeSize
    }

    /// <summary>LIN frame status flags; their order is the bit order of the status byte.</summary>
    public enum FrameStatus
    {
        FRAMESTATUS_CHECKSUM,
        FRAMESTATUS_SLAVENORESPONSE,
        FRAMESTATUS_DATALOST,
        FRAMESTATUS_FRAMINGERROR,
        FRAMESTATUS_LOOPBACK,
        FRAMESTATUS_ENHANCEDCHECKSUM
    }
}

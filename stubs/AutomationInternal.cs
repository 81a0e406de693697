// Stand-in for the host application's object model interfaces
// (torneTec.BusNavigator.Automation.Internal). HostObjects.cs implements them.
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.Automation.Internal
{
    /// <summary>A monitoring node.</summary>
    public interface IBnMonitor
    {
        ProtocolType ProtocolType { get; }
        object Parent { get; }
        /// <summary>Setting it raises IMonitorInternal.MonitoringStateChangedEvent.</summary>
        bool IsMonitoring { get; set; }
        IBnHostMonitoringOptions HostMonitoringOptions { get; }
    }

    /// <summary>A logging node.</summary>
    public interface IBnLogging
    {
        ProtocolType ProtocolType { get; }
        string LogFilePath { get; }
        bool OverwriteEnabled { get; }
        bool ContinousLogging { get; }
        /// <summary>Seconds.</summary>
        double Duration { get; }
        /// <summary>Setting it raises ILoggingInternal.LoggerRunningStateChangedEvent.</summary>
        bool IsLoggingRunning { get; set; }
    }

    public interface IBnMonitoringFilter
    {
        object Parent { get; }
    }

    public interface IBnController
    {
        /// <summary>Null when the controller has none.</summary>
        IBnCommunicationMatrix ActiveCommunicationMatrix { get; }
    }

    public interface IBnCommunicationMatrix
    {
        /// <summary>The controller unique id that the DAQ reports for its frames.</summary>
        int UniqueID { get; }
    }

    public interface IBnHardware
    {
        BusType BusType { get; }
    }

    public interface IBnProcessor
    {
    }

    public interface IBnMessage
    {
        string Name { get; }
        IBnPhysicalSignals PhysicalSignals { get; }
    }

    public interface IBnPhysicalSignals
    {
        int Count { get; }
        object Item(int index);
    }

    public interface IBnPhysicalSignal
    {
        string Name { get; }
        string Unit { get; }
        int SignalStartBit { get; }
        int Length { get; }
        double Offset { get; }
    }

    public interface IBnCANPhysicalSignal : IBnPhysicalSignal
    {
        /// <summary>0 unknown, 1 signed, 2 unsigned, 3 single.</summary>
        int DataType { get; }
        /// <summary>A CANMMConstants.CANMMMessageType value.</summary>
        int ByteLayout { get; }
        double Factor { get; }
        bool IsModeManager { get; }
        /// <summary>2 marks a mode-dependent signal.</summary>
        int Type { get; }
        int ModeIndex { get; }
    }

    public interface IBnLINPhysicalSignal : IBnPhysicalSignal
    {
        double Factor { get; }
    }

    /// <summary>A pass or block range; uint.MaxValue and Direction.Any match anything.</summary>
    public interface IBnMonitoringInfo
    {
        uint MinId { get; }
        uint MaxId { get; }
        uint UniqueID { get; }
        Direction MsgDirection { get; }
    }
}

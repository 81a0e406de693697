// Stand-in for the host application's object model: hardware, controllers with their active
// communication matrix, messages and signals, a monitoring filter, a monitoring node and a
// logging node. Only what the control and its example need; nothing is read from files.
using System;
using System.Collections.Generic;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.Automation
{
    /// <summary>A node of the host's tree.</summary>
    public abstract class HostObject
    {
        public string Name { get; set; }
        public object Parent { get; set; }
    }

    public class Hardware : HostObject, IBnHardware
    {
        public Hardware(string name, BusType busType)
        {
            Name = name;
            BusType = busType;
            Controllers = new List<Controller>();
        }

        public BusType BusType { get; private set; }
        public List<Controller> Controllers { get; private set; }

        public Controller AddController(string name, CommunicationMatrix activeMatrix)
        {
            Controller controller = new Controller { Name = name, Parent = this, ActiveCommunicationMatrix = activeMatrix };
            Controllers.Add(controller);
            return controller;
        }
    }

    public class Controller : HostObject, IBnController
    {
        public IBnCommunicationMatrix ActiveCommunicationMatrix { get; set; }
    }

    public class CommunicationMatrix : IBnCommunicationMatrix
    {
        public CommunicationMatrix(int uniqueId, int databaseId)
        {
            UniqueID = uniqueId;
            DatabaseId = databaseId;
            Messages = new List<Message>();
        }

        public int UniqueID { get; private set; }
        public int DatabaseId { get; private set; }
        public List<Message> Messages { get; private set; }

        public Message Find(uint id)
        {
            return Messages.Find(delegate(Message m) { return m.ID == id; });
        }
    }

    public class Message : IBnMessage, IBnPhysicalSignals
    {
        private readonly List<IBnPhysicalSignal> m_Signals = new List<IBnPhysicalSignal>();

        public Message(uint id, string name)
        {
            ID = id;
            Name = name;
        }

        public uint ID { get; private set; }
        public string Name { get; private set; }
        public IBnPhysicalSignals PhysicalSignals { get { return this; } }
        public int Count { get { return m_Signals.Count; } }
        public object Item(int index) { return m_Signals[index]; }

        public Message Add(IBnPhysicalSignal signal)
        {
            m_Signals.Add(signal);
            return this;
        }
    }

    public class LINMessage : Message, ILINMessageInternal
    {
        public LINMessage(uint id, string name, FrameType frameType) : base(id, name)
        {
            LincfgFrameType = frameType;
        }

        public FrameType LincfgFrameType { get; private set; }
    }

    public abstract class PhysicalSignal : IBnPhysicalSignal
    {
        public string Name { get; set; }
        public string Unit { get; set; }
        public int SignalStartBit { get; set; }
        public int Length { get; set; }
        public double Offset { get; set; }
        public double Factor { get; set; } = 1;
    }

    public class LINSignal : PhysicalSignal, IBnLINPhysicalSignal
    {
    }

    public class CANSignal : PhysicalSignal, IBnCANPhysicalSignal
    {
        public int DataType { get; set; }
        public int ByteLayout { get; set; }
        public bool IsModeManager { get; set; }
        public int Type { get; set; }
        public int ModeIndex { get; set; }
    }

    public class MonitoringFilter : HostObject, IBnMonitoringFilter
    {
    }

    public class MonitoringInfo : IBnMonitoringInfo
    {
        public uint MinId { get; set; } = uint.MaxValue;
        public uint MaxId { get; set; } = uint.MaxValue;
        public uint UniqueID { get; set; } = uint.MaxValue;
        public Direction MsgDirection { get; set; } = Direction.Any;
    }

    public class MonitoringConfig : IBnMonitoringConfig
    {
        public BusType BusType { get; set; }
        public IList<IBnMonitoringInfo> MonitoringPassInfos { get; set; } = new List<IBnMonitoringInfo>();
        public IList<IBnMonitoringInfo> MonitoringBlockInfos { get; set; } = new List<IBnMonitoringInfo>();
    }

    public class HostMonitoringOptions : IBnHostMonitoringOptions
    {
        public RingBufferMode RingBufferMode { get; set; } = RingBufferMode.RingBufferModeOn;
        public double RingBufferSize { get; set; } = 10000;
        public double RingBufferTime { get; set; } = 60;
        public RingBufferType RingBufferType { get; set; } = RingBufferType.RingBufferTypeSize;
    }

    /// <summary>The part of a monitoring or logging node that the control reads as provider.</summary>
    public abstract class MonitoredNode : HostObject, IBnMonitoringConfigurationProvider
    {
        protected MonitoredNode(string name, object parent, ProtocolType protocolType)
        {
            Name = name;
            Parent = parent;
            ProtocolType = protocolType;
            MonitoringConfig = new MonitoringConfig { BusType = (BusType)protocolType };
        }

        public ProtocolType ProtocolType { get; private set; }
        public MonitoringConfig MonitoringConfig { get; private set; }
        IBnMonitoringConfig IBnMonitoringConfigurationProvider.MonitoringConfig { get { return MonitoringConfig; } }

        /// <summary>Sets a state and raises the handler when it changes, as the host does.</summary>
        protected void Change(ref bool state, bool value, EventHandler handler)
        {
            if (state != value)
            {
                state = value;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }

    public class MonitorNode : MonitoredNode, IBnMonitor, IMonitorInternal
    {
        private bool m_IsMonitoring;

        public MonitorNode(string name, object parent, ProtocolType protocolType) : base(name, parent, protocolType)
        {
            HostMonitoringOptions = new HostMonitoringOptions();
        }

        public event EventHandler MonitoringStateChangedEvent;

        public HostMonitoringOptions HostMonitoringOptions { get; private set; }
        IBnHostMonitoringOptions IBnMonitor.HostMonitoringOptions { get { return HostMonitoringOptions; } }

        public bool IsMonitoring
        {
            get { return m_IsMonitoring; }
            set { Change(ref m_IsMonitoring, value, MonitoringStateChangedEvent); }
        }
    }

    public class LoggingNode : MonitoredNode, IBnLogging, ILoggingInternal
    {
        private bool m_IsLoggingRunning;

        public LoggingNode(string name, object parent, ProtocolType protocolType, string logFilePath) : base(name, parent, protocolType)
        {
            LogFilePath = logFilePath;
            OverwriteEnabled = true;
            ContinousLogging = true;
        }

        public event EventHandler LoggerRunningStateChangedEvent;

        public string LogFilePath { get; set; }
        public bool OverwriteEnabled { get; set; }
        public bool ContinousLogging { get; set; }
        public double Duration { get; set; }

        public bool IsLoggingRunning
        {
            get { return m_IsLoggingRunning; }
            set { Change(ref m_IsLoggingRunning, value, LoggerRunningStateChangedEvent); }
        }
    }
}

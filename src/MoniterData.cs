/*
 * Wraps a received long message as monitor data and buffers monitor records for host monitoring.
 * JMonitorData reads most values live from the wrapped message, resolves its name once at
 * construction and builds a hex data string on first use. HostMonitoingOptionManager keeps records
 * in a list in arrival order. Once options are set, Start resets the list and arms either a timer
 * or a record counter, Add feeds records in and may mark the ring full, and Remove hands back the
 * oldest. RecordCounter counts additions against a size, and CANMMConstants holds shared codes and
 * LIN display text.
 */
using System;
using System.Collections.Generic;
using System.Text;


using torneTec.BusCodingLib;
using torneTec.BusNavigator;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Monitor record for one long message, always marked virtual and with an extended ID;
    /// DeltaTime is always zero and MonitoringMsg is always null.
    /// </summary>
    public class JMonitorData : IMonitorData
    {
        /// <summary>
        /// Set only in the constructor, so later configuration changes do not show up in Name.
        /// </summary>
        string m_MessageName = string.Empty;
        /// <summary>
        /// Cache for Data; string.Empty means the text has not been built yet.
        /// </summary>
        string m_Data = string.Empty;
        object m_View = null;
        ILongMessage longMsg = null;
        object m_Parent = null;
        Automation.Direction messageDirection;
        /// <summary>
        /// The three fields are assigned before the name lookup because that lookup reads
        /// CANUniqueID, PGN and BusType, which all depend on longMsg and the parent.
        /// </summary>
        public JMonitorData(ILongMessage longMsg, Automation.Direction messageDirection, object parent)
        {
            this.longMsg = longMsg;
            this.messageDirection = messageDirection;
            this.m_Parent = parent;
            this.m_MessageName = ConfigurationHelper.GetMessageName(this.CANUniqueID, this.PGN, parent, this.BusType); 
        }  
		#region  IMonitorData Implementation

        public UInt32 PGN
        {
            get { return this.longMsg.ContainedPGN; }
        }

        public bool ExtendedID
        {
            get { return true; }
        }

        public bool IsVirtual
        {
            get { return true; }
        }

        public object Parent
        {
            get { return this.m_Parent; }
        }
               
        /// <summary>
        /// Walks up the Parent chain through dynamic member access until it reaches an IBnHardware
        /// and returns that hardware's bus type; every object on the way must expose a Parent
        /// member, and the walk is repeated on each read.
        /// </summary>
        public BusType BusType
        {
            get
            {
                BusType bustype = BusType.BTNoType;
                if (this.Parent is IBnProcessor)
                {
                    throw new NotImplementedException("GetBusType() in BusMonitoringControl.MonitorData not implemented.");
                }
                else
                {
                    object tempParent = this.Parent;
                    while(!(tempParent is IBnHardware))
                        tempParent = ((dynamic)tempParent).Parent;
                    bustype =(tempParent as IBnHardware).BusType;
                }                   
                return bustype;
            }
        }

        public byte[] Payload
        {
            get { return this.longMsg.Payload; }
        }

        public string Name
        {
            get { return this.m_MessageName; }
        }

        public UInt32 ID
        {
            get { return this.longMsg.CanID; }
        }

        public SByte SDirection
        {
            // Casts the Direction value straight to a signed byte, so its numeric value must fit
            // in -128..127.
            get { return (SByte)this.MessageDirection; }
        }

        public Automation.Direction MessageDirection
        {
            get { return this.messageDirection; }
        }

        public UInt16 DataLength
        {
            // Taken from the message's received byte count rather than from Payload.Length.
            get { return this.longMsg.ReceivedBytes; }
        }

        public UInt32 CANUniqueID
        {
            get { return this.longMsg.CANUniqueID; }
        }

        private torneTec.BusNavigator.BusMonitoringControl.MessageType MessageType
        {
            get { return MessageType.E; }
        }

        public double Time
        {
            get { return this.longMsg.TimeStamp; }
        }

        public double DeltaTime
        {
            get { return 0; }
        }

        public string Data
        {
            get
            {
                // Builds the text on first read: each payload byte becomes two upper-case hex
                // digits and a space, so bytes 0x1A and 0x05 give "1A 05 " with a trailing space;
                // an empty payload yields an empty string, which leaves the cache marked as not
                // built.
                if (m_Data == string.Empty)
                {
                    StringBuilder dataBuilder = new StringBuilder();
                    dataBuilder.Length = 0;
                    for (int i = 0; i < this.Payload.Length; i++)
                    {
                        dataBuilder.AppendFormat("{0:X2} ", this.Payload[i]);
                    }
                    m_Data = dataBuilder.ToString();  
                }
                return m_Data;
            }
        }

        public object AssociatedView
        {
            get { return this.m_View; }
            set { this.m_View = value; }
        }
        
        public int DatabaseID
        {
            get
            {
                // Looked up on every read from the message's unique ID, the parent and the bus
                // type; the setter discards its value, so assignments have no effect.
                return ConfigurationHelper.GetDatabaseId(this.longMsg.CANUniqueID, this.m_Parent, this.BusType);
            }
            set { }
        }

        public IBnDAQMonitoringMsg MonitoringMsg
        {
            // No monitoring message is attached to this record kind, so callers get null.
            get { return null; }
        }

        #region LIN Properties

        /// <summary>
        /// LIN members hold fixed values here: getters return zero, false, ContentType.Invalid or
        /// FrameType.Unconditional, and setters ignore their input.
        /// </summary>
        public uint LINEventID
        {
            get { return 0; }
            set { }
        }

        public uint LINEventSubID
        {
            get { return 0; }
            set { }
        }

        public uint LINChecksum
        {
            get { return 0; }
            set { }
        }

        public uint LINFrameStatus
        {
            get { return 0; }
            set { }
        }

        public bool LINFrameError
        {
            get { return false; }
            set { }
        }

        public ContentType LINFrameType
        {
            get { return ContentType.Invalid; }
            set { }
        }

        public FrameType LINCFGFrameType
        {
            get { return FrameType.Unconditional; }
        }

        #endregion
        #endregion
    }

    /// <summary>
    /// Buffers monitor records in arrival order and decides when the buffer counts as full, either
    /// by elapsed time or by record count, raising StopMonitoringEvent on fullness only when ring
    /// buffer mode is off.
    /// </summary>
    public class HostMonitoingOptionManager : IDisposable
    {
        /// <summary>
        /// Raised at most once per run, when IsRingFull turns true while RingBufferMode is
        /// RingBufferModeOff.
        /// </summary>
        public event System.EventHandler StopMonitoringEvent;
        IBnHostMonitoringOptions m_MonitoringOptions = null;
        List<IMonitorData> m_Ring = null;        
        bool m_IsRunning = false;
        bool m_IsRingFull = false;
        /// <summary>
        /// Stays zero until known: set to the configured size for count-based buffers at Start, or
        /// to the record count reached when a time window ends.
        /// </summary>
        double m_MaxRecords = 0;
        TimeKeeper m_TimeKeeper = null;
        RecordCounter m_RecordCounter = null;

        public HostMonitoingOptionManager()
        {
            this.m_Ring = new List<IMonitorData>();
        }

        /// <summary>
        /// Appends in every case; fullness is tracked here only when a record counter exists, that
        /// is for count-based buffers started with maintainBuffer true. With size 3, the third Add
        /// makes Increment return 0 and marks the ring full, and later Adds keep getting 0 without
        /// raising the event again.
        /// </summary>
        public void Add(IMonitorData monitorData)
        {
            this.m_Ring.Add(monitorData);
            if (m_RecordCounter != null)
            {
                if (this.m_RecordCounter.Increment() == 0)
                {
                    this.IsRingFull = true;
                }
            }
        }

        /// <summary>
        /// Takes the oldest record from the front of the list; on an empty list the index access
        /// throws, the exception is swallowed and null is returned.
        /// </summary>
        public IMonitorData Remove()
        {            
            try
            {
                IMonitorData monitorData = this.m_Ring[0];                
                this.m_Ring.Remove(monitorData);
                return monitorData;
            }
            catch
            {            
            }
            return null;
        }

        public List<IMonitorData> MonitorRing
        {
            // Returns the live list itself, so callers read and change the buffer directly.
            get { return m_Ring; }
        }
        
        public IBnHostMonitoringOptions HostMonitoringOptions
        {
            // Options can be replaced only while stopped, because Start and the ring-buffer
            // properties read them.
            set
            {
                if (!m_IsRunning)
                {
                    m_MonitoringOptions = value;
                }
                else
                {
                    throw new Exception("Can not set HostMonitoringOptions when monitoring is ON");
                }
            }
        }

        /// <summary>
        /// Ends a time-based window: stops and drops the keeper, fixes MaxRecords at the records
        /// gathered so far (250 records at the end of the window gives 250), then marks the ring
        /// full.
        /// </summary>
        private void OnTimeCompleted(Object sender, EventArgs e)
        {
            m_TimeKeeper.Stop();
            m_TimeKeeper = null;
            m_MaxRecords = this.m_Ring.Count;
            this.IsRingFull = true;
        }

        private void RaiseStopMonitoringEvent()
        {
            if (StopMonitoringEvent != null)
            {
                StopMonitoringEvent(this, EventArgs.Empty);
            }
        }

        public bool IsRunning
        {
            get { return this.m_IsRunning; }
        }

        /// <summary>
        /// Clears the list and every counter before checking options, so a failed start still
        /// leaves an empty buffer and m_IsRunning false; calling Start while already running
        /// throws.
        /// </summary>
        public void Start(bool maintainBuffer)
        {   
            if (!m_IsRunning)
            {
                this.m_Ring.Clear();
                m_IsRunning = true;           
                m_IsRingFull = false;
                m_MaxRecords = 0;
                m_RecordCounter = null;
                m_TimeKeeper = null;
                if (m_MonitoringOptions == null)
                {
                    m_IsRunning = false;
                    throw new Exception("Can not started since host monitoring information not available");                    
                }                      
                // Without maintainBuffer neither a timer nor a counter is created, so the ring
                // never becomes full and MaxRecords stays zero.
                if (maintainBuffer)
                {
                    if (this.RingBufferType == RingBufferType.RingBufferTypeTime)
                    {
                        // RingBufferTime is in seconds; 2.5 becomes 2500 ms for the keeper.
                        m_TimeKeeper = new TimeKeeper(this.RingBufferTime * 1000); // to convert seconds to mS
                        m_TimeKeeper.TimeCompleted += new EventHandler(OnTimeCompleted);
                        m_TimeKeeper.Start();
                        m_RecordCounter = null;                        
                    }
                    else
                    {
                        // Any buffer type other than time uses count-based tracking with the
                        // configured size.
                        m_RecordCounter = new RecordCounter();
                        m_RecordCounter.Size = this.RingBufferSize;
                        m_MaxRecords = RingBufferSize;
                    }
                }
             
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Stops and drops any time keeper; the buffer, record counter and full flag stay as they
        /// are until the next Start resets them.
        /// </summary>
        public void Stop()
        {
            m_IsRunning = false;
            if (m_TimeKeeper != null)
            {
                m_TimeKeeper.Stop();
                m_TimeKeeper = null;    
            }
        }

        #region HostMonitoring Options Reference
        /// <summary>
        /// These forward to the current options and need HostMonitoringOptions to have been set
        /// first.
        /// </summary>
        public RingBufferMode RingBufferMode
        {
            get { return this.m_MonitoringOptions.RingBufferMode; }  
        }

        public double RingBufferSize
        {
            get { return this.m_MonitoringOptions.RingBufferSize; }            
        }

        public double RingBufferTime
        {
            get { return this.m_MonitoringOptions.RingBufferTime; }
        }

        public RingBufferType RingBufferType
        {
            get { return this.m_MonitoringOptions.RingBufferType; }
        }

        #endregion

        public bool IsRingFull
        {
            get { return this.m_IsRingFull; }
            // Only a change of value acts; setting the same value again returns early, so the stop
            // event is not raised twice in a run.
            private set 
            {
                if (value == m_IsRingFull)
                    return;
                m_IsRingFull = value;
                if ((m_IsRingFull) && (this.RingBufferMode == RingBufferMode.RingBufferModeOff))
                {
                    RaiseStopMonitoringEvent();
                }
            }
        }

        public double MaxRecords
        {
            get { return this.m_MaxRecords; }
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (m_Ring != null)
            {
                m_Ring.Clear();
                m_Ring = null;
            }

            if (m_TimeKeeper != null)
            {
                m_TimeKeeper.Stop();
                m_TimeKeeper = null;
            }

            if (m_RecordCounter != null)
            {
                m_RecordCounter = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Internal calss used to track the number fo records added to ring buffer
    /// </summary>
    class RecordCounter
    {
        /// <summary>
        /// Kept as a double so it compares directly with the double Size taken from the options.
        /// </summary>
        double m_NumberOfRecords = default(double);
        double m_Size = default(double);
        public double Size
        {
            set { m_Size = value; }
        }
        public RecordCounter()
        {
        }

        /// <summary>
        /// Returns 1 while the count is below Size and 0 from the call that reaches it onward; with
        /// Size left at its default of 0, the very first call already returns 0.
        /// </summary>
        public int Increment()
        {
            m_NumberOfRecords = m_NumberOfRecords + 1;
            if (m_NumberOfRecords >= m_Size) return 0;
            return 1;
        }
    }

    /// <summary>
    /// Shared codes for ID and signal kinds, byte-order modes, and display strings for LIN frame
    /// status, type, events and event details.
    /// </summary>
    public static class CANMMConstants
    {
        public const byte StandardID = 0;
        public const byte ExtendedID = 1;

        public const byte StandardSignal = 0;
        public const byte ModeManagerSignal = 1;
        public const byte ModeDependentSignal = 2;

        public const int SignedSignal = 1;

        public enum CANMMMessageType
        {
            Intel_Standard = 0,  //IntelMode
            Motorola_Forward_MSB = 1,    //MotorolaModeMSBForward
            Motrola_Forward_LSB = 2, //MotorolaModeLSBForward
            Motorola_Backward = 3, //MotorolaModeBackward
        };
        
        public const string STR_LIN_FRAME_STATUS_TEXT = "<Status>";
        public const string STR_LIN_FRAME_TYPE_TEXT = "<Type>";
        public const string STR_LIN_FRAME_MODE_TEXT = "<Mode>";
        public const string STR_LIN_FRAME_CHECKSUM_TEXT = "<Checksum>";

        public const string STR_LIN_FRAME_EVENT_NAME = "LIN Event Frame";
        public const string STR_LIN_FRAME_EVENT_TEXT = "<Event>";
        public const string STR_LIN_FRAME_EVENT_DETAIL_TEXT = "<Event detail>";

        public const string STR_LIN_FRAME_STATUS_SEPERATOR = ", ";
        //////////////////// LIN Frame status text //////////////////////
        public const string STR_FRAME_ERR_OK = "Ok";
        public const string STR_FRAME_ERR_CHECKSUM = "Checksum error";
        public const string STR_FRAME_CLASSIC_CHECKSUM = "Classic checksum";
        public const string STR_FRAME_ENHANCED_CHECKSUM = "Enhanced checksum";
        public const string STR_FRAME_LOOPBACK = "Loopback";
        public const string STR_FRAME_ERR_SNR = "Slave not responding";
        public const string STR_FRAME_ERR_DATA_LOST = "Data lost";
        public const string STR_FRAME_ERR_FRAMING = "Framing error";

        //////////////////// LIN Frame type text //////////////////////
        public const string STR_TYPE_UNCONDITIONAL   = "Unconditional";
        public const string STR_TYPE_EVENTTRIGGERED  = "Event triggered";
        public const string STR_TYPE_SPORADIC = "Sporadic";

        //////////////////// LIN Event frame text //////////////////////
        public const string STR_EVENT_WAKEUP = "Wake up";
        public const string STR_EVENT_SLEEP = "Sleep";
        public const string STR_EVENT_HEADER = "Header error";
        public const string STR_EVENT_BUS = "Bus error";
        public const string STR_EVENT_SYSTEM = "System error";

        //////////////////// LIN Event frame Event detail text //////////////////////
        // wakeup
        public const string STR_EVENT_WAKEUP_SIGNALRECEIVED = "Wake-up signal received";
        public const string STR_EVENT_WAKEUP_HEADERRECEIVED = "Header received";

        // sleep
        public const string STR_EVENT_SLEEP_COMMANRECEIVED = "Sleep command received";
        public const string STR_EVENT_SLEEP_NOBUSACTIVITY = "No bus activity";
        public const string STR_EVENT_SLEEP_INTERNALFUNCTIONCALL = "Forced by internal function call";

        // Header 
        public const string STR_EVENT_HEADER_SYNCFIELD = "Header sync field error";
        public const string STR_EVENT_HEADER_PIDPARITY = "Header PID parity error"; 
        public const string STR_EVENT_HEADER_BIT = "Header bit error";

        // Bus event detail
        public const string STR_EVENT_BUS_EXTRABYTES = "Extra bytes detected";

        // System event detail
        public const string STR_EVENT_SYSTEM_DATALOST = "Data lost";
    }  
}

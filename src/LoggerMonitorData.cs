/*
 * Parses one line of a comma-separated bus log file into a read-only message record that serves as
 * IMonitorData for the view and as ILoggerData for LIN details. The constructor classifies the
 * line. A data line of nine columns (CAN) or eleven (LIN) is parsed and marked Valid. Any other
 * line, or one that fails to parse, is tested as the column header or a section-info line.
 * ToString writes the fields back in the same column order. The message name and LIN frame type
 * are looked up in the bus configuration through the parent object.
 */
using System;
using System.Text;
using System.Globalization;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class LoggerMonitorData : ILoggerData, IMonitorData
    {
        private double m_Time;
        private double m_DeltaTime;
        private uint m_CanUniqueId;
        private uint m_MsgId;
        /// <summary>
        /// Raw direction column; MessageDirection casts it to Automation.Direction.
        /// </summary>
        private sbyte m_Direction;

        private byte m_DataLength;
        /// <summary>
        /// Payload bytes, one per DataLen after a successful parse; null when parsing never reached
        /// the data column.
        /// </summary>
        private byte[] m_DataBytes;
        private string m_Data = string.Empty; // DataString
        private string m_MessageName = string.Empty; // MessageName
        private string m_ControllerName = string.Empty; // ControllerName
        private string m_Type = string.Empty; // Standard or extended
        /// <summary>
        /// Stays -1 until a data line sets it; the constructor only looks up a message name for
        /// values above zero.
        /// </summary>
        private int m_DataBaseID = -1;

        /// <summary>
        /// View object tied to this record, set by whatever displays it.
        /// </summary>
        private object m_View = null;
        private object m_Parent;

        private LogFileLineType m_LogFileLineType = LogFileLineType.Invalid;

        // LIN specific members
        private uint m_LINEventID;
        private uint m_LINEventSubID;
        private string m_LINModeString = string.Empty;
        private uint m_LINChecksum;
        private bool m_LINEnhancedChecksum;
        private bool m_LINLoopback;
        private uint m_LINFrameStatus;
        private string m_LINFrameStatusString = string.Empty;
        private bool m_LINFrameError;
        /// <summary>
        /// Stays Invalid for CAN lines; LIN lines set it to Event or Data.
        /// </summary>
        private Automation.ContentType m_LINFrameType = Automation.ContentType.Invalid;
        private BusConfigurationDocument.FrameType m_LINCFGFrameType;

        /// <summary>
        /// Only LIN lines set this; while it is INVALID, BusType derives the type from the parent.
        /// </summary>
        private Automation.BusType m_BusType = Automation.BusType.INVALID;
        
        /// <summary>
        /// Column names of a CAN data line in file order; its length (9) is the column count
        /// ParseLine expects, and LIN lines carry two more.
        /// </summary>
        internal static readonly string[] LogFileHeader = new string[] 
            {"Time", "DeltaTime", "ControllerID", "MsgID", "Dir", "DataLen", "Data", "Type", "DatabaseID"};

        /// <summary>
        /// Keywords that must all appear in a line for it to count as section info.
        /// </summary>
        internal static readonly string[] LogFileSectionInfo = new string[] 
            {"NumMessages", "NumChars", "Time", "Date"}; 

        internal static readonly char STR_FILE_COLUMN_SEPERATOR = ',';
        internal static readonly char STR_DATA_BYTE_SEPERATOR = '-';
        /// <summary>
        /// Removed from both ends of each line before it is split.
        /// </summary>
        internal static readonly char[] STR_FILE_LINE_SEPERATORS = new char[] { '\r', '\n' };

        public LoggerMonitorData(string logFileLine, object parent)
        {
            // Empty input is marked Invalid without parsing, and Parent stays null.
            if ( String.IsNullOrEmpty(logFileLine) )
            {
                m_LogFileLineType = LogFileLineType.Invalid;
                return;
            }

            m_Parent = parent;
            ParseLine(logFileLine);

            // Requires a database ID above zero and no name yet; LIN event lines already carry a
            // fixed name from ParseLine.
            if (DatabaseID > 0 && String.IsNullOrEmpty(m_MessageName))
                m_MessageName = BusConfigurationDocument.ConfigurationHelper.GetMessageName(CANUniqueID, DatabaseID, this.ID, parent, BusType);
        }

        private void EvaluateHeader(string logFileLine)
        {
            // Try to interpret as header
            if (string.Compare(logFileLine, BusLogger.LogFileHeader, true) == 0)
            {
                m_LogFileLineType = LogFileLineType.Header;
                return;
            }

            // Try to interpret as SectionInfo
            m_LogFileLineType = LogFileLineType.SectionInfo;
            foreach (string sectionInfo in LogFileSectionInfo)
            {
                if ( logFileLine.Contains(sectionInfo) == false)
                {
                    m_LogFileLineType = LogFileLineType.Invalid;
                    return;
                }
            }
       }

        private void ParseLine(string logFileLine)
        {
            try
            {
                // Reset first, so an exception below leaves the line Invalid until EvaluateHeader
                // decides otherwise.
                m_LogFileLineType = LogFileLineType.Invalid;
                logFileLine = logFileLine.Trim(STR_FILE_LINE_SEPERATORS);
                string[] items = logFileLine.Split(STR_FILE_COLUMN_SEPERATOR);

                // 9 columns is a CAN data line and 11 (9 + 2) a LIN one; any other count can only
                // be a header or section info.
                if (items.Length == LogFileHeader.Length || items.Length - 2 == LogFileHeader.Length)
                {
                    m_Time = double.Parse(items[0],MonitorData.s_customNumberInfo);
                    m_DeltaTime = double.Parse(items[1],MonitorData.s_customNumberInfo);
                    m_CanUniqueId = uint.Parse(items[2], NumberFormatInfo.InvariantInfo);
                    m_MsgId = uint.Parse(items[3], NumberFormatInfo.InvariantInfo);
                    m_Direction = sbyte.Parse(items[4], NumberFormatInfo.InvariantInfo);
                    m_DataLength = byte.Parse(items[5], NumberFormatInfo.InvariantInfo);

                    // Example: DataLen 2 with Data "0A-FF" gives the bytes 0x0A and 0xFF, parsed
                    // as hex. Fewer byte tokens than DataLen throws, and the catch marks the line
                    // Invalid; extra tokens are ignored.
                    m_DataBytes = new byte[m_DataLength];
                    string[] bytes =
                        items[6].Split(STR_DATA_BYTE_SEPERATOR);
                    for (int i = 0; i < m_DataLength; i++)
                    {
                        m_DataBytes[i] = byte.Parse(bytes[i], NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo);
                    }

                    m_Type = items[7];
                    m_DataBaseID = int.Parse(items[8], NumberFormatInfo.InvariantInfo);

                    // LIN logging
                    if (items.Length - 2 == LogFileHeader.Length)
                    {
                        m_BusType = Automation.BusType.BusType_LIN;
                        if (m_MsgId == 255)
                        {
                            m_LINFrameType = Automation.ContentType.Event;
                            m_LINChecksum = 0;
                            m_LINFrameStatus = 0;
                            m_LINFrameError = false;
                            m_LINEventID = uint.Parse(items[9], NumberFormatInfo.InvariantInfo);
                            m_LINEventSubID = uint.Parse(items[10], NumberFormatInfo.InvariantInfo);
                            m_MessageName = CANMMConstants.STR_LIN_FRAME_EVENT_NAME;
                        }
                        else
                        {
                            m_LINFrameType = Automation.ContentType.Data;
                            m_LINChecksum = uint.Parse(items[9], NumberFormatInfo.InvariantInfo);
                            m_LINFrameStatus = uint.Parse(items[10], NumberFormatInfo.InvariantInfo);
                            // Any of the four lowest status bits marks an error: status 4 (binary
                            // 100) is an error, status 16 is not.
                            m_LINFrameError = (m_LINFrameStatus & 0x1) == 1 || ((m_LINFrameStatus >> 1) & 1) == 1 || ((m_LINFrameStatus >> 2) & 1) == 1 || ((m_LINFrameStatus >> 3) & 1) == 1;
                            m_LINEventID = 0;
                            m_LINEventSubID = 0;
                            // Looks the message up in the configuration, so Parent, CANUniqueID,
                            // DatabaseID and ID must already be set.
                            m_LINCFGFrameType = GetLINCFGFrameType();
                        }
                    }

                    m_LogFileLineType = LogFileLineType.Valid;
                }
                else
                {
                    this.EvaluateHeader(logFileLine);
                }
            }
            catch
            {
                // Any parse failure, such as a non-numeric field, ends here; the line is then only
                // checked as a header or section info.
                m_LogFileLineType = LogFileLineType.Invalid;
                this.EvaluateHeader(logFileLine);
            }
        }

        /// <summary>
        /// Returns NONE when the configuration has no such message or the message is not a LIN
        /// message.
        /// </summary>
        private BusConfigurationDocument.FrameType GetLINCFGFrameType()
        {
            BusConfigurationDocument.FrameType linCFGFrameType = BusConfigurationDocument.FrameType.NONE;

            Automation.Internal.IBnMessage message = BusConfigurationDocument.ConfigurationHelper.GetMessage(this.CANUniqueID, this.DatabaseID, this.ID, this.Parent, Automation.BusType.BusType_LIN);
            if (message != null)
            {
                if (message is BusConfigurationDocument.ILINMessageInternal)
                    linCFGFrameType = (message as BusConfigurationDocument.ILINMessageInternal).LincfgFrameType;
            }

            return linCFGFrameType;
        }

        #region ILoggerMonitorData Members
        public object Parent
        {
            get { return m_Parent; }
        }

        public Automation.BusType BusType
        {
            get
            {
                // The result is not cached. For CAN lines it is worked out on each read from the
                // parent's protocol, and it defaults to CAN when the parent is neither a monitor
                // nor a logging object.
                if (m_BusType == Automation.BusType.INVALID)
                {
                    Automation.BusType busType = Automation.BusType.BusType_CAN;
                    if (Parent is Automation.Internal.IBnMonitor)
                        busType = (Parent as Automation.Internal.IBnMonitor).ProtocolType == Automation.ProtocolType.LIN ? Automation.BusType.BusType_LIN : Automation.BusType.BusType_CAN;
                    else if (Parent is Automation.Internal.IBnLogging)
                        busType = (Parent as Automation.Internal.IBnLogging).ProtocolType == Automation.ProtocolType.LIN ? Automation.BusType.BusType_LIN : Automation.BusType.BusType_CAN;

                    return busType;
                }

                return m_BusType;
            }
        }

        public bool IsVirtual
        {
            get { return false; }
        }

        public bool ExtendedID
        {
            get
            {
                // The Type column holds "E" for an extended ID; any other value, lowercase "e"
                // included, counts as not extended.
                return m_Type.Equals("E");
            }
        }

        public byte[] Payload
        {
            get { return m_DataBytes; }
        }

        public string Name
        {
            get { return m_MessageName; }
        }

        public uint ID
        {
            get { return m_MsgId; }
        }

        public sbyte SDirection
        {
            get { return m_Direction; }
        }

        public Automation.Direction MessageDirection
        {
            get { return (Automation.Direction)this.SDirection; }
        }

        public ushort DataLength
        {
            get { return m_DataLength; }
        }

        public uint CANUniqueID
        {
            get { return m_CanUniqueId; }
        }

        public double Time
        {
            get { return m_Time; }
        }

        public double DeltaTime
        {
            get { return m_DeltaTime; }
        }

        public string Data
        {
            get
            {
                if (m_DataBytes == null)
                    return string.Empty;
                // Example: the bytes 0x0A and 0xFF give "0A FF"; no bytes give an empty string.
                return GetDataBytes(m_DataBytes).Replace("-", " ");
            }
        }

        public object AssociatedView
        {
            get { return m_View; }
            set { m_View = value; }
        }

        public Internal.IBnDAQMonitoringMsg MonitoringMsg
        {
            // Log records carry no DAQ message, so this is always null.
            get { return null; }
        }
        #endregion

        #region ILoggerData Members
        /// <summary>
        /// The setters of these LIN members discard their value; the fields are filled only by
        /// ParseLine.
        /// </summary>
        public uint LINEventID
        {
            set {  }
            get { return this.m_LINEventID; }
        }
        public uint LINEventSubID
        {
            set { }
            get { return this.m_LINEventSubID; }
        }
        public uint LINChecksum
        {
            set { }
            get { return this.m_LINChecksum; }
        }
        public uint LINFrameStatus
        {
            set { }
            get { return this.m_LINFrameStatus; }
        }
        public bool LINFrameError
        {
            set {  }
            get { return this.m_LINFrameError; }
        }

        public Automation.ContentType LINFrameType
        {
            set { }
            get { return this.m_LINFrameType; }
        }

        public BusConfigurationDocument.FrameType LINCFGFrameType
        {
            get { return this.m_LINCFGFrameType; }
        }

        #endregion

        /// <summary>
        /// Writes the nine base columns in LogFileHeader order with the same separators and number
        /// formats that ParseLine reads.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.Time.ToString(Constants.NumberFormat, MonitorData.s_customNumberInfo) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.DeltaTime.ToString(Constants.NumberFormat, MonitorData.s_customNumberInfo) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.CANUniqueID.ToString(CultureInfo.InvariantCulture) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.ID.ToString(CultureInfo.InvariantCulture) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.SDirection.ToString(CultureInfo.InvariantCulture) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.DataLength.ToString(CultureInfo.InvariantCulture) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(this.GetDataBytes(m_DataBytes) + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(m_Type + STR_FILE_COLUMN_SEPERATOR);
            sb.Append(DatabaseID.ToString(CultureInfo.InvariantCulture));

            // The two LIN columns are appended only for Data or Event frames, which gives the
            // eleven-column form that ParseLine accepts.
            if (this.BusType == Automation.BusType.BusType_LIN)
            {
                if (this.LINFrameType == Automation.ContentType.Data)
                {
                    sb.Append(STR_FILE_COLUMN_SEPERATOR + this.LINChecksum.ToString(CultureInfo.InvariantCulture));
                    sb.Append(STR_FILE_COLUMN_SEPERATOR + this.LINFrameStatus.ToString(CultureInfo.InvariantCulture));
                }
                else if (this.LINFrameType == Automation.ContentType.Event)
                {
                    sb.Append(STR_FILE_COLUMN_SEPERATOR + this.LINEventID.ToString(CultureInfo.InvariantCulture));
                    sb.Append(STR_FILE_COLUMN_SEPERATOR + this.LINEventSubID.ToString(CultureInfo.InvariantCulture));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// BitConverter gives uppercase hex pairs joined by '-', the format of the Data column;
        /// null or empty input gives an empty string.
        /// </summary>
        private string GetDataBytes(byte[] loggerdata)
        {
            string dataString = string.Empty;

            if (loggerdata != null && loggerdata.Length > 0)
            {
                dataString = BitConverter.ToString(loggerdata);
            }

            return dataString;
        }

        public LogFileLineType LogFileLineType
        {
            get
            {
                return m_LogFileLineType;
            }
        }

        #region IMonitorData Members

        /// <summary>
        /// Unlike the other fields this one is writable, so a caller can reassign the database ID
        /// after parsing.
        /// </summary>
        public int DatabaseID
        {
            get { return m_DataBaseID; }
            set { m_DataBaseID = value; }
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Automation;
using System.Collections;
using torneTec.BusNavigator.Internal;
namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Text starts as an empty string. Null can be assigned, since the setter does not check it.
    /// </summary>
    public class TreeCell
    {
        #region Private Members

        private String m_Text = String.Empty;
        #endregion

        #region Constructors
        public TreeCell(String text)
        {
            Text = text;
        }

        public TreeCell()
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get/Set the text for the cell
        /// </summary>
        public String Text
        {
            get { return this.m_Text; }
            set { this.m_Text = value; }
        }
        #endregion
    }


    /// <summary>
    /// One display line of a tree node. Its first cell carries the row text, and MonitorData links
    /// it to the message shown.
    /// </summary>
    public class TreeRow
    {
        #region Private Members

        private TreeCells m_Cells;
        private TreeNode m_ParentNode;
        private IMonitorData m_MonitorData;
        private bool m_IsDirty;
        #endregion

        #region Constructors
        public TreeRow(TreeNode parentNode)
        {
            m_Cells = new TreeCells();
            m_ParentNode = parentNode;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Get the TreeCells Collection associated with this Item
        /// </summary>
        public TreeCells Cells
        {
            get { return this.m_Cells; }
        }

        /// <summary>
        /// Get/Set the text associated with this tree item
        /// </summary>
        public String Text
        {
            get
            {
                // The row text always lives in Cells[0].
                return Cells[0].Text;
            }
            set
            {
                Cells[0].Text = value;
            }
        }

        /// <summary>
        /// Using MonitorData as a User data.
        /// </summary>
        public IMonitorData MonitorData
        {
            get
            {
                return m_MonitorData;
            }
            set
            {
                // Every assignment marks the row dirty, even one that repeats the same object or
                // sets null.
                m_MonitorData = value;
                m_IsDirty = true;
            }
        }

        public bool IsDirty
        {
            get { return m_IsDirty; }
            set { m_IsDirty = value; }
        }

        public TreeNode ParentNode
        {
            get { return m_ParentNode; }
        }
        #endregion
    }

    public class TreeRows : CollectionBase
    {
        #region Private Members

        /// <summary>
        /// OnClear sets this to null, so ParentNode returns null once the collection has been
        /// cleared.
        /// </summary>
        private TreeNode m_ParentNode;
        #endregion

        #region Constructors
        public TreeRows(TreeNode parentNode)
        {
            m_ParentNode = parentNode;
        }
        #endregion

        #region Public Properties
        public TreeNode ParentNode
        {
            get { return m_ParentNode; }
        }

        /// <summary>
        /// Returns the element at the specified index.
        /// </summary>
        public TreeRow this[int index]
        {
            get
            {
                try
                {
                    // An index out of range gives null, not an exception.
                    return ((TreeRow)List[index]);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the row created by the user.
        /// </summary>
        /// <param name="treeRow">The row object to add.</param>       
        public int Add(TreeRow treeRow)
        {
            return (List.Add(treeRow));
        }

        /// <summary>
        /// Removes the specified row object.
        /// </summary>
        /// <param name="treeRow">The row object to remove.</param>
        public void Remove(TreeRow treeRow)
        {
            List.Remove(treeRow);
        }

        /// <summary>
        /// Sort() the rows according to the specified column
        /// </summary>
        /// <param name="nameOfColumn">Name of the column on which to sort the rows</param>
        /// <param name="ascDesc">Direction of the sort</param>
        public void Sort(ColumnName nameOfColumn, SortDirection ascDesc, IBnMonitoringConfigurationProvider iBnMonitoringConfigurationProvider)
        {
            TreeRowsComparer comparer = null;
            // Errors from building the comparer or from sorting are swallowed, so the caller gets
            // no signal that the sort failed.
            try
            {
                //Create a new comparer
                comparer = new TreeRowsComparer(nameOfColumn, ascDesc, iBnMonitoringConfigurationProvider);

                //Sort the data in the items using the TreeRowsComparer.
                InnerList.Sort(comparer);
            }
            catch (Exception)
            {
                // Exception was thrown while sorting, ignore and proceed
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Handles actions needed when clearing out the cell coll
        /// </summary>
        protected override void OnClear()
        {
            // Get rid of any references to this item
            m_ParentNode = null;

            // Call underlying List Clear() method
            InnerList.Clear();
        }
        #endregion
    }

    public class MonitorData : IMonitorData
    {
        #region Members

        // Format info
        public static NumberFormatInfo s_customNumberInfo;

        // Reference to the view
        private Object m_View;

        // BnToolDAQMonitoringMsg
        private IBnDAQMonitoringMsg m_DAQMonitoringMsg;

        // Message name
        private String m_MessageName;

        // Parent (CAN Channel or Event Channel)
        private object m_Parent;

        // Data
        private String m_Data;

        // Payload
        private Byte[] payload;

        // -------------LIN Messages Monitoring placeholders--------------
        private uint m_LINEventID;
        private uint m_LINEventSubID;
        private uint m_LINChecksum;
        private bool m_LINEnhancedChecksum;
        private bool m_LINLoopback;
        private string m_LINModeString;
        private uint m_LINFrameStatus;
        private string m_LINFrameStatusString;
        private bool m_LINFrameError;
        private ContentType m_LINFrameType = ContentType.NA;
        #endregion

        #region Static Constructors

        /// <summary>
        /// The decimal separator is fixed to ".", so Time and DeltaTime are written the same way in
        /// every culture.
        /// </summary>
        static MonitorData()
        {
            s_customNumberInfo = new NumberFormatInfo();
            s_customNumberInfo.NumberDecimalSeparator = ".";
        }
        #endregion

        #region Constructors		
        public MonitorData(IBnDAQMonitoringMsg dAQMonitoringMsg, Object parent)
        {
            m_MessageName = String.Empty;
            m_Data = String.Empty; // used as a cache of payload as a string
            m_LINModeString = String.Empty;
            m_LINFrameStatusString = String.Empty;
            // The message must be stored before any property reads it. DataLength, CANUniqueID and
            // ID all come from it, and a null message fails at the payload size.
            m_DAQMonitoringMsg = dAQMonitoringMsg;
            // The payload array is sized once from the DLC. Payload refills this same array on
            // every read.
            payload = new byte[DataLength];
            // The parent must be set before the name lookup, because DatabaseID reads m_Parent.
            m_Parent = parent;
            m_MessageName = ConfigurationHelper.GetMessageName(this.CANUniqueID, this.DatabaseID, this.ID, parent, dAQMonitoringMsg.BusType);
            //Each LIN Event frame gets the generic message name LIN Event Frame
            //without matching with database
            if ((BusType.LIN == this.BusType) && (ContentType.LINEventFrame == dAQMonitoringMsg.TypeOfFrame))
            {
                // A LIN event frame always gets this fixed name, whatever the database lookup
                // returned.
                m_MessageName = CANMMConstants.STR_LIN_FRAME_EVENT_NAME;
            }
        }
        #endregion

        #region Public Properties

        public Object Parent { get { return m_Parent; } }

        public Automation.BusType BusType
        {
            get
            {
                // Any protocol other than LIN is reported as CAN.
                return (ProtocolType.LIN == m_DAQMonitoringMsg.BusType) ? Automation.BusType.LIN : Automation.BusType.CAN;
            }
        }

        public bool IsVirtual
        {
            get
            {
                return false;
            }
        }

        public bool ExtendedID
        {
            get
            {
                return (this.MessageType == MessageType.E);
            }
        }

        /// <summary>
        /// Retrieve the payload.
        /// </summary>
        public Byte[] Payload
        {
            get
            {
                // Payload is rebuilt from Data1 and Data2 on each read. Every caller gets the same
                // array, so a later read overwrites what an earlier caller holds.
                for (int i = 0; i < payload.Length; i++)
                {
                    if (i < 4)
                    {
                        // Bytes are taken lowest first. Data1 0x44332211 gives payload[0..3] = 11
                        // 22 33 44.
                        payload[i] = (byte)((m_DAQMonitoringMsg.Data1 >> (i * 8)) & 0xFF);
                    }
                    else if (i < 8)
                    {
                        payload[i] = (byte)((m_DAQMonitoringMsg.Data2 >> ((i - 4) * 8)) & 0xFF);
                    }
                    else
                    {
                        // Only 8 bytes fit in Data1 and Data2, so a DLC above 8 throws on the
                        // first read.
                        throw new Exception("DLC > 8 not supported...");
                    }
                }
                return payload;
            }
        }

        /// <summary>
        /// Get the name of the message
        /// </summary>
        public string Name
        {
            get
            {
                return m_MessageName;
            }
        }

        public UInt32 ID
        {
            get
            {
                return m_DAQMonitoringMsg.FrameID;
            }
        }

        /// <summary>
        /// Get the direction bit of the message.
        /// </summary>
        ///		CAN - bit 0	
        ///		LIN - bit 20
        public sbyte SDirection
        {
            get
            {
                if (m_DAQMonitoringMsg.BusType == (ProtocolType.LIN))
                {
                    // For LIN, the direction is bit 20 of ID.
                    return (sbyte)((m_DAQMonitoringMsg.ID >> 20) & 0x1);
                }
                // For CAN, the direction is bit 0 of Service.
                return (sbyte)((m_DAQMonitoringMsg.Service) & 0x1);
            }
        }

        /// <summary>
        /// get the message direction as a value of Automation.Direction
        /// </summary>
        ///		LIN - bit 20
        ///		CAN - bit 0
        public Automation.Direction MessageDirection
        {
            get
            {
                Automation.Direction msgDirection;
                if (m_DAQMonitoringMsg.BusType == ProtocolType.LIN)
                {
                    msgDirection = (Automation.Direction)((m_DAQMonitoringMsg.ID >> 20) & 0x1);
                }
                else
                {
                    msgDirection = (Automation.Direction)((m_DAQMonitoringMsg.Service) & 0x1);
                }
                return msgDirection;
            }
        }

        /// <summary>
        /// Get the number of bytes in this message
        /// </summary>
        public UInt16 DataLength
        {
            get
            {
                return m_DAQMonitoringMsg.DLC;
            }
        }

        /// <summary>
        /// Get the log ID of the message
        /// </summary>
        public UInt32 CANUniqueID
        {
            get
            {
                return m_DAQMonitoringMsg.CANUniqueId;
            }
        }

        /// <summary>
        /// Get the type of the CAN message
        /// </summary>
        private MessageType MessageType
        {
            get
            {
                if (m_DAQMonitoringMsg.BusType == ProtocolType.CAN)
                {
					// For CAN, bit 30 of Service selects extended (E) over standard (S). LIN is
					// always S, so ExtendedID is false for LIN.
					if (((m_DAQMonitoringMsg.Service>>30)&0x1) != 0x01)
					{
						return MessageType.S;
					}
					else
					{
						return MessageType.E;
					}
                }
                else
                {
                    return MessageType.S;
                }
            }
        }

        public double Time
        {
            get
            {
                return m_DAQMonitoringMsg.Timestamp;
            }
        }

        public double DeltaTime
        {
            get
            {
                return m_DAQMonitoringMsg.DeltaTime;
            }
        }

        /// <summary>
        /// On demand conversion of payload from binary to string for speed
        /// getting string every time for 110 days took 1-2 sec
        /// getting string on demand for 110000 messages took ~120 milliseconds
        /// </summary>
        public String Data
        {
            get
            {
                // The text is built once and then kept. With DLC 0 the text is empty, so it is
                // rebuilt on every read.
                if (m_Data == String.Empty)
                {
                    m_Data = ByteString();
                    // The display form separates bytes with spaces. ToString turns them back into
                    // "-" for the file.
                    m_Data = m_Data.Replace("-", " ");
                }

                return m_Data;
            }

        }
        /// <summary>
        /// Get/Set a reference to the TreeRow associated with the MonitorData. 
        /// This is used to lazily create the line
        /// Set this to null to remove previous association
        /// </summary>

        public Object AssociatedView
        {
            get { return m_View; }
            set
            {
                m_View = value;
            }
        }

        /// <summary>
        /// Property to get the database ID of the message
        /// </summary>
        public int DatabaseID
        {
            get
            {
                // The value is looked up on every read, and the setter ignores assigned values.
                return ConfigurationHelper.GetDatabaseId(m_DAQMonitoringMsg.CANUniqueId, m_Parent, BusType);
            }
            set { }
        }

        public IBnDAQMonitoringMsg MonitoringMsg
        {
            get { return m_DAQMonitoringMsg; }
        }

        public UInt32 LINEventID
        {
			// The round trip through invariant text converts to UInt32. It throws if that text is
			// not a non-negative integer within UInt32 range.
			get { return UInt32.Parse(this.m_DAQMonitoringMsg.LINEventID.ToString(CultureInfo.InvariantCulture), NumberFormatInfo.InvariantInfo); }
            set { }
        }

        public UInt32 LINEventSubID
        {
			get { return UInt32.Parse(this.m_DAQMonitoringMsg.LINEventSubID.ToString(CultureInfo.InvariantCulture), NumberFormatInfo.InvariantInfo); }
            set { }
        }

        public UInt32 LINChecksum
        {
			// The checksum is bits 8 to 15 of Service.
			get { return ((this.m_DAQMonitoringMsg.Service >> 8) & 0xFF); }
            set { }
        }

		public UInt32 LINFrameStatus
		{
			// The status is bits 16 to 23 of ID, a span that includes the direction bit 20 used by
			// SDirection.
			get { return ((this.m_DAQMonitoringMsg.ID >> 16) & 0xFF); }
			set { }
		}

        public bool LINFrameError
        {
            get { return this.m_DAQMonitoringMsg.ErrorInFrame; }
            set { }
        }

        public Automation.ContentType LINFrameType
        {
            get { return this.m_DAQMonitoringMsg.TypeOfFrame; }
            set { }
        }

        /// <summary>
        /// Get the CfgFileTypeLIN from the matching tomessage object
        /// </summary>
        public FrameType LINCFGFrameType
        {
            get
            {
                // CAN messages, and LIN messages with no matching database message, report
                // FrameType.Normal.
                if (this.m_DAQMonitoringMsg.BusType == ProtocolType.LIN)
                {
                    Automation.Internal.IBnMessage message = ConfigurationHelper.GetMessage(this.CANUniqueID, this.DatabaseID, this.ID, this.Parent, m_DAQMonitoringMsg.BusType);
                    if ((message != null) && (message is ILINMessageInternal))
                        return (message as ILINMessageInternal).LincfgFrameType;
                }
                return FrameType.Normal;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// String representation of the object for file interactions.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Columns are Time, DeltaTime, CANUniqueID, ID, direction, DLC, data, S/E and
            // DatabaseID, with LIN extras after them. Any exception goes to the caller, so no
            // truncated line is written as if valid.
            try
            {
                
                // Default Columns
                builder.Append((Time.ToString(Constants.NumberFormat, s_customNumberInfo)) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(DeltaTime.ToString(Constants.NumberFormat, s_customNumberInfo) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(CANUniqueID.ToString(CultureInfo.InvariantCulture) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(ID.ToString(CultureInfo.InvariantCulture) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(SDirection.ToString(CultureInfo.InvariantCulture) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(DataLength.ToString(CultureInfo.InvariantCulture) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                // In the file, bytes are joined with "-", as in "11-22-33".
                builder.Append(Data.Replace(" ", "-") + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(this.MessageType.ToString() + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                builder.Append(DatabaseID.ToString(CultureInfo.InvariantCulture));

                // Protocol Platform (bus type) specific columns
                if (BusType == Automation.BusType.LIN)
                {
					// Two extra columns are added only for HeaderResponse (checksum, status) or
					// LINEventFrame (event ID, sub ID). Other LIN frames get none.
					if (LINFrameType == ContentType.HeaderResponse)
					{
						builder.Append(LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR + LINChecksum.ToString(CultureInfo.InvariantCulture));
						builder.Append(LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR + LINFrameStatus.ToString(CultureInfo.InvariantCulture));
					}
					else if (LINFrameType == ContentType.LINEventFrame)
					{
						builder.Append(LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR + LINEventID.ToString(CultureInfo.InvariantCulture));
						builder.Append(LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR + LINEventSubID.ToString(CultureInfo.InvariantCulture));
					}
                }
            }
            catch (Exception)
            {
                throw;
            }
            return builder.ToString();
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Converts the data to hexadecimal representation
        /// </summary>
        /// <returns></returns>
        private String ByteString()
        {
            String stringToReturn = String.Empty;
            // BitConverter lists bytes lowest first on a little-endian machine, matching the order
            // used by Payload.
            stringToReturn = BitConverter.ToString(BitConverter.GetBytes(m_DAQMonitoringMsg.Data1)) + LoggerMonitorData.STR_DATA_BYTE_SEPERATOR + BitConverter.ToString(BitConverter.GetBytes(m_DAQMonitoringMsg.Data2));
            int length = DataLength;
            if (length > 0)
            {
                // Each byte takes 2 hex digits plus a one-character separator, minus the trailing
                // one. DLC 3 keeps 3*2 + 3 - 1 = 8 characters, such as "11-22-33".
                return stringToReturn.Substring(0, (length * 2) + length - 1); // Slice it to show only the used bytes, so 2 digits per byte + 1 spearator - 1 (the last).
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion
    }
}

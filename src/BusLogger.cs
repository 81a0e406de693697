/*
 * Writes bus traffic to a CSV-style log file in sections, each made of a master header line (bus
 * name plus fixed-width placeholders for a message count and a byte count), the column header
 * line, and one line per logged item. The monitoring model's state-change event drives each
 * session: on start the handler opens the file for append or overwrite as configured, writes both
 * header lines and subscribes to item-added events. On every state change and on Dispose,
 * CloseLogger first seeks back into the section header and overwrites the placeholders with the
 * real counts. For a non-continuous session, a TimeKeeper clears IsLoggingRunning when its
 * duration ends. The static SaveMonitorData writes one complete section for an array of items
 * using the same layout and offsets.
 */
using System;
using System.Text;
using System.IO;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Class logs the traffic data into a file based on logger configuration options
    /// </summary>
    public class BusLogger : IDisposable
    {
        #region Constants

        /// <summary>
        /// First token of every master header line; an existing file is only appended to if its
        /// first line starts with it.
        /// </summary>
        private const string LogFileMasterHeaderStart = "Bus";

        #endregion

        #region Variable Declarations

        /// <summary>
        /// Second line of every section; an existing file is only appended to if its second line
        /// contains this text.
        /// </summary>
        internal static string LogFileHeader = "Time,DeltaTime,ControllerID,MsgID," +
            "Dir,DataLen,Data,Type,DatabaseID";

        /// <summary>
        /// Offset of the message-count placeholder within the master header, counted from the
        /// section start. With a one-character separator, "Bus" + sep + "CAN" + sep + "NumMessages"
        /// + sep is 4 + 4 + 12 = 20 characters.
        /// </summary>
        private static int numMessagesOffset = 20;
        /// <summary>
        /// Offset of the byte-count placeholder: 20, plus the 18-character "0x" + 16-digit
        /// placeholder and its separator (19), plus "NumChars" and its separator (9), gives 48.
        /// </summary>
        private static int numCharsOffset = 48;

        /// <summary>
        /// Open only while a session is running; CloseLoggerStream sets it back to null.
        /// </summary>
        private StreamWriter m_logFileWriter = null;

        private IBnLogging m_loggerConfiguration = null;

        /// <summary>
        /// Only created for non-continuous logging; stopped and cleared in CloseLogger.
        /// </summary>
        private TimeKeeper m_TimeKeeper = null;

        private BusMonitoringControlModel m_Model = null;

        /// <summary>
        /// Counts the lines written in the current section; CloseLogger writes it into the header.
        /// </summary>
        private int m_NoOfLoggedMsgs = 0;

        /// <summary>
        /// File length when the current section began, so the header offsets and the byte count are
        /// relative to the section rather than to the file.
        /// </summary>
        private long m_StreamStartPosition = 0;
        /// <summary>
        /// True when an existing file is being appended to. In that case no byte-order mark comes
        /// before the section, so CloseLogger skips the 3-byte correction.
        /// </summary>
        private bool m_IsAppendMode = false;
        /// <summary>
        /// This variable stores the string that is already present in the master header.
        /// </summary>
        private string m_MasterHeaderRecordContents = string.Empty;
        /// <summary>
        /// The field stores the file offset of the No.of logged messages in the
        /// section header (LOG_FILE_HEADER 0)
        /// </summary>
        private int m_numMessagesOffset = numMessagesOffset;

        /// <summary>
        /// The field stores the file offset of the No.of logged characters in the
        /// section header (LOG_FILE_HEADER 0)
        /// </summary>
        private int m_numCharsOffset = numCharsOffset;

        /// <summary>
        /// Specifies weather the master header should contain the entries of the CAN or LIN
        /// </summary>
        private BusType busType = BusType.CAN;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BusLogger(BusMonitoringControlModel busMonitoringModel)
        {
            m_Model = busMonitoringModel;

            // The handler stays subscribed for the object's lifetime; only Dispose removes it.
            m_Model.MonitoringStateChangedEvent += new EventHandler(OnLoggerStateChangedEvent);

            m_loggerConfiguration = m_Model.MonitoringConfigurationProvider as IBnLogging;

            // Any protocol other than LIN is logged as CAN.
            busType = (m_loggerConfiguration.ProtocolType == ProtocolType.LIN) ? BusType.LIN : BusType.CAN;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Every state change first closes the current section so its counts are patched. If the
        /// model is now started, a new section is opened.
        /// </summary>
        private void OnLoggerStateChangedEvent(object sender, EventArgs e)
        {
            // CloseLogger locks the same object again; Monitor locks are re-entrant, so this
            // nested call does not block.
            lock (this)
            {
                CloseLogger();
                if (m_Model.IsStarted)
                {
                    bool isFileReadable = true;
                    m_IsAppendMode = false;
                    m_StreamStartPosition = 0;
                    m_NoOfLoggedMsgs = 0;
                    try
                    {
                        // An existing file is checked only when it will be appended to; when
                        // overwriting, its content is irrelevant.
                        if (File.Exists(m_loggerConfiguration.LogFilePath) &&
                            !m_loggerConfiguration.OverwriteEnabled)
                        {
                            m_IsAppendMode = true;
                            using (StreamReader sr = new StreamReader(m_loggerConfiguration.LogFilePath))
                            {
                                string firstLine = sr.ReadLine();
                                string secondLine = sr.ReadLine();
                                // An empty file makes ReadLine return null, so this line throws,
                                // and the catch below also marks the file unreadable.
                                if (!firstLine.StartsWith(LogFileMasterHeaderStart) ||
                                    !secondLine.Contains(LogFileHeader))
                                {
                                    isFileReadable = false;
                                }
                                sr.Close();
                            }

                        }
                        if (isFileReadable)
                        {
                            // The append flag is the inverse of OverwriteEnabled. For a new file
                            // this still starts at position 0, so the UTF-8 byte-order mark is
                            // written first.
                            m_logFileWriter = new StreamWriter(m_loggerConfiguration.LogFilePath,
                                                             !m_loggerConfiguration.OverwriteEnabled,
                                                             Encoding.UTF8);
                            // Buffered output is flushed once per batch in OnMoniterItemAddedEvent
                            // rather than on every line.
                            m_logFileWriter.AutoFlush = false;
                            // Taken before anything is written, so for a new file it is 0 and
                            // excludes the byte-order mark that precedes the header.
                            this.m_StreamStartPosition = m_logFileWriter.BaseStream.Seek(0, SeekOrigin.End);
                            StringBuilder sb = new StringBuilder();
                            // The busType taken from this logger's configuration decides the name.
                            ConstructSectionHeader(sb, false, busType);
                            m_logFileWriter.WriteLine(sb.ToString());
                            m_logFileWriter.WriteLine(LogFileHeader);

                            // Items are only accepted after both header lines are written, so the
                            // data lines always follow the headers.
                            m_Model.MoniterItemAddedEvent += new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);

                            if (!m_loggerConfiguration.ContinousLogging)
                            {

                                // Duration is multiplied by 1000: a Duration of 5 passes 5000 to
                                // the TimeKeeper.
                                m_TimeKeeper = new TimeKeeper(m_loggerConfiguration.Duration * 1000d);
                                m_TimeKeeper.TimeCompleted +=
                                    new EventHandler(OnTimeCompleted);
                                m_TimeKeeper.Start();
                            }
                        }
                    }
                    catch
                    {
                        isFileReadable = false;
                    }
                    // Reached both for a header mismatch and for any exception while opening. In
                    // either case the stream is closed, the error is shown with the logger's name
                    // and logging is switched off.
                    if (!isFileReadable)
                    {
                        CloseLoggerStream();
                        ErrorHandler.ShowError((int)CommonError.InvalidFileError,
                            DialogFormat.DialogNonBlocking, new string[] { ((ILoggingInternal)m_loggerConfiguration).Name });
                        // Removing a newly created delegate works because delegates compare equal
                        // by target and method, so this detaches the instance subscribed above.
                        m_Model.MoniterItemAddedEvent -= new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                        m_loggerConfiguration.IsLoggingRunning = false;
                    }
                }
                else
                {
                    m_Model.MoniterItemAddedEvent -= new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                }
            }
        }

        private void OnTimeCompleted(object sender, EventArgs e)
        {
            m_loggerConfiguration.IsLoggingRunning = false;
        }

        /// <summary>
        /// Writes one line per non-null, non-virtual item and counts it for the header patch. The
        /// whole batch is then flushed at once.
        /// </summary>
        private void OnMoniterItemAddedEvent(object sender, MoniterItemAddedEventArgs args)
        {
            lock (this)
            {
                try
                {
                    foreach (IMonitorData monitorData in args.MonitorItemData)
                    {
                        if ((monitorData != null) && (monitorData.IsVirtual == false))
                        {
                            m_logFileWriter.WriteLine(monitorData.ToString());
                            m_NoOfLoggedMsgs++;
                        }
                    }
                    m_logFileWriter.Flush();
                }
                catch (Exception ex)
                {
                    ErrorHandler.ShowError(Convert.ToInt32(CommonError.SaveFileError),
                        DialogFormat.DialogNonBlocking);
                    ErrorHandler.SetStackTraceMessage(("Error....." + ex.Message + System.Environment.NewLine + "StackTrace" + ex.StackTrace));
                    m_Model.MoniterItemAddedEvent -= new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                    m_loggerConfiguration.IsLoggingRunning = false;
                }
            }
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Constructs log file entries
        /// </summary>
        /// <param name="sb">stringbuilder object</param>
        /// <param name="calledFromMonitor">true if this method is called by SaveMonitorData method</param>
        /// <param name="monitorDataBusType">monitorData busType, or the logger's busType when not called by SaveMonitorData.</param>
        private static void ConstructSectionHeader(StringBuilder sb, Boolean calledFromMonitor, BusType monitorDataBusType)
        {
            // Clearing the builder lets a caller reuse it; the header must start at the section
            // start for the fixed offsets to hold.
            sb.Length = 0;
            sb.Append(LogFileMasterHeaderStart + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);

            // Both branches append the same name for the given bus type. A type other than CAN or
            // LIN appends no name, which would move the placeholders away from the fixed offsets.
            if (!calledFromMonitor)
            {
                if (monitorDataBusType == BusType.CAN)
                {
                    sb.Append("CAN" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                }
                else if (monitorDataBusType == BusType.LIN)
                {
                    sb.Append("LIN" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                }
            }
            else
            {
                if (monitorDataBusType == BusType.CAN)
                {
                    sb.Append("CAN" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                }
                else if (monitorDataBusType == BusType.LIN)
                {
                    sb.Append("LIN" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
                }
            }

            sb.Append("NumMessages" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            // The placeholder is 18 characters, the same length as the "0x{0:x16}" text later
            // written over it, so patching in place never shifts the bytes after it.
            sb.Append("0x0000000000000000" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            sb.Append("NumChars" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            sb.Append("0x0000000000000000" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            sb.Append("Time" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);

            sb.Append(DateTime.Now.ToString("HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture) + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            sb.Append("Date" + LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);
            sb.Append(DateTime.Now.ToString("dd-MMM-yy", System.Globalization.CultureInfo.InvariantCulture));


        }

        /// <summary>
        /// Patches the message and byte counts into the open section's header, then closes the
        /// stream and stops any timer. Errors are only recorded, never shown.
        /// </summary>
        private void CloseLogger()
        {
            lock (this)
            {
                m_Model.MoniterItemAddedEvent -= new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                try
                {
                    if (m_logFileWriter != null)
                    {
                        // Flushing first moves buffered lines into the base stream, so seeking to
                        // its end measures the full section length.
                        m_logFileWriter.Flush();

                        long currentFileOffset = m_logFileWriter.BaseStream.Seek(0, SeekOrigin.End);

                        // Byte length of the section, from its start position to the current end
                        // of the file.
                        ulong charsLogged = (ulong)(currentFileOffset - m_StreamStartPosition);
                        long numMessagesOffsetLocal = m_numMessagesOffset;
                        long numCharsOffsetLocal = m_numCharsOffset;
                        // In a non-appended file the 3-byte UTF-8 byte-order mark sits before the
                        // header. The offsets move past it and the length excludes it: a 1003-byte
                        // file gives a count of 1000.
                        if (!m_IsAppendMode)
                        {
                            numMessagesOffsetLocal += 3;
                            numCharsOffsetLocal += 3;
                            charsLogged -= 3;
                        }
                        m_logFileWriter.BaseStream.Seek(numMessagesOffsetLocal + this.m_StreamStartPosition, SeekOrigin.Begin);
                        m_logFileWriter.Write(string.Format("0x{0:x16}", m_NoOfLoggedMsgs));
                        // The written text is buffered, so it must be flushed before the base
                        // stream is moved again, or it would land at the second offset.
                        m_logFileWriter.Flush();
                        m_logFileWriter.BaseStream.Seek(numCharsOffsetLocal + this.m_StreamStartPosition, SeekOrigin.Begin);
                        m_logFileWriter.Write(string.Format("0x{0:x16}", charsLogged));
                        CloseLoggerStream();
                    }
                    if (m_TimeKeeper != null)
                    {
                        m_TimeKeeper.Stop();
                        m_TimeKeeper = null;
                    }
                }
                catch (Exception ex)
                {
                    ErrorHandler.SetStackTraceMessage(("Error while closing the logger" + ex.Message + System.Environment.NewLine + "StackTrace" + ex.StackTrace));
                }
            }
        }

        /// <summary>
        /// Closes logger stream
        /// </summary>
        private void CloseLoggerStream()
        {
            // Safe to call repeatedly; it does nothing once the writer has been cleared.
            if (m_logFileWriter != null)
            {
                m_logFileWriter.Flush();
                m_logFileWriter.Close();
                m_logFileWriter.Dispose();
                m_logFileWriter = null;
            }
        }

        /// <summary>
        /// Saves the monitor data to the specifed file
        /// </summary>
        /// <param name="logFilePath">File path</param>
        /// <param name="monitorDataCollection">Monitor Data</param>
        public static void SaveMonitorData(string logFilePath, IMonitorData[] monitorDataCollection)
        {
            try
            {
                if (!IsFileReadOnly(logFilePath))
                {
                    if (monitorDataCollection.Length > 0)
                    {
                        using (StreamWriter logFileWriter = new StreamWriter(logFilePath, false, Encoding.UTF8))
                        {
                            StringBuilder sb = new StringBuilder();
                            // The bus name in the header comes from the first item only.
                            ConstructSectionHeader(sb, true, monitorDataCollection[0].BusType);
                            logFileWriter.WriteLine(sb.ToString());
                            logFileWriter.WriteLine(LogFileHeader);
                            int numMsgs = 0;
                            for (int index = 0; index < monitorDataCollection.Length; index++)
                            {
                                if (monitorDataCollection[index].IsVirtual == false)
                                {
                                    logFileWriter.WriteLine(monitorDataCollection[index].ToString());
                                    numMsgs++;
                                }
                            }
                            logFileWriter.Flush();

                            long charsLogged = logFileWriter.BaseStream.Seek(0, SeekOrigin.End);
                            // The file was written from position 0 with Encoding.UTF8, so the
                            // first 3 bytes are the byte-order mark; the count and both seek
                            // targets account for them.
                            charsLogged -= 3;
                            logFileWriter.BaseStream.Seek(3 + numMessagesOffset, SeekOrigin.Begin);
                            logFileWriter.Write(string.Format("0x{0:x16}", numMsgs));
                            logFileWriter.Flush();
                            logFileWriter.BaseStream.Seek(3 + numCharsOffset, SeekOrigin.Begin);
                            logFileWriter.Write(string.Format("0x{0:x16}", charsLogged));
                            logFileWriter.Flush();
                            logFileWriter.Close();
                        }
                    }

                }
                else
                {
                    ErrorHandler.ShowError(Convert.ToInt32(CommonError.SaveFileError),
                                            DialogFormat.DialogNonBlocking);
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(Convert.ToInt32(CommonError.SaveFileError),
                                        DialogFormat.DialogNonBlocking);
                ErrorHandler.SetStackTraceMessage(("Error in saving data to csv file.." + System.Environment.NewLine + ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns true only for an existing file marked read-only. It returns false for a missing
        /// file or if the check throws, leaving the later write to report the failure.
        /// </summary>
        private static bool IsFileReadOnly(string filePath)
        {
            bool bIsFileReadOnly = false;
            try
            {
                FileInfo objFileInfo = new FileInfo(filePath);
                if (File.Exists(filePath))
                {
                    bIsFileReadOnly = objFileInfo.IsReadOnly;
                }
            }
            catch
            {
            }
            return bIsFileReadOnly;
        }
        #region IDisposable Members
        /// <summary>
        /// Public method for user to dispose the componet and relevant objects.
        /// </summary>
        public void Dispose()
        {
            // Detaching first prevents a later state change from reopening the file after it is
            // closed.
            m_Model.MonitoringStateChangedEvent -= new EventHandler(OnLoggerStateChangedEvent);
            CloseLogger();
        }

        #endregion

        #endregion
    }
}

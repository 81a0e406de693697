/*
 * Reads a multi-section log file and keeps only the entries of its last section as monitor data.
 * LoadLogFile opens the file and calls SetLastSession, which jumps from one section header to the
 * next using each header's hex section size. Data lines are then read one at a time into
 * LoggerMonitorData, and only those marked Valid are kept. The CancelLoading flag is checked
 * before each line. The outcome of the whole load is reported as a LogLoadResult value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using torneTec.BusNavigator.BusConfigurationDocument;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Class to load the log file
    /// </summary>
    public class LogFileLoader : IDisposable
    {
        #region Members
        /// <summary>
        /// First column of a section header that has 8 columns; that header carries the section
        /// size in column 3.
        /// </summary>
        internal static string LogFileSectionStart = "NumMessages";
        /// <summary>
        /// First column of a section header that has 10 columns; that header carries the section
        /// size in column 5.
        /// </summary>
        internal static string LogFileSectionStart_NEW = "Bus";

        /// <summary>
        /// All logged messages
        /// </summary>
        List<IMonitorData> m_LoggedData = new List<IMonitorData>();
        /// <summary>
        /// Flag to cancel the loading
        /// </summary>
        bool m_CancelLoading = false;
        #endregion

        #region Interfaces
        /// <summary>
        /// Method to load the log file
        /// </summary>
        /// <param name="logFilePath"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public LogLoadResult LoadLogFile(string logFilePath, object parent)
        {
            // UnknownError doubles as "no outcome decided yet"; the block after the loop only sets
            // a final result while this value is still present.
            LogLoadResult loadResult = LogLoadResult.UnknownError;
            if (File.Exists(logFilePath))
            {
                using (StreamReader logReader = new StreamReader(logFilePath, Encoding.UTF8))
                {
                    bool isAnyDataPresent = false;

                    // Any exception from header parsing (bad hex, zero size, unknown header) is
                    // reported as an incorrect file rather than thrown to the caller.
                    try
                    {
                        //Find the last session as  a Log File contains multiple
                        //sesstions/sections of data
                        SetLastSession(logReader);
                    }
                    catch
                    {
                        //This is to handle the case where log file is in incorrect format
                        loadResult = LogLoadResult.LogFileIncorrect;
                    }

                    if (loadResult != LogLoadResult.LogFileIncorrect)
                    {
                        //Skip the header
                        logReader.ReadLine();

                        while (!logReader.EndOfStream)
                        {
                            // The flag is read before every line, so a cancel takes effect at the
                            // next line, and lines already added stay in LoggedData.
                            if (!this.m_CancelLoading)
                            {
                                //Every data/item read from the log file is added
                                //to the Log File List
                                try
                                {
                                    IMonitorData monitorDataLine = new LoggerMonitorData(logReader.ReadLine(), parent);

                                    // Lines not marked Valid are skipped but still count as
                                    // present data for the result chosen after the loop.
                                    if ((monitorDataLine as ILoggerData).LogFileLineType == LogFileLineType.Valid)
                                    {
                                        m_LoggedData.Add(monitorDataLine);
                                    }

                                    isAnyDataPresent = true;
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    // A single line that fails to parse discards everything loaded
                                    // so far, so callers never see a partial list with an
                                    // incorrect result.
                                    m_LoggedData.Clear();
                                    ErrorHandler.SetStackTraceMessage(ex.Message);
                                    loadResult = LogLoadResult.LogFileIncorrect;
                                    break;
                                }
                            }
                            else
                            {
                                loadResult = LogLoadResult.LogFileLodingCancelled;
                                break;
                            }
                        }
                    }

                    if (loadResult == LogLoadResult.UnknownError)
                    {
                        // If lines were read but none was Valid, the result is LogFileIncorrect;
                        // it is LogFileEmpty only when no data line was read at all.
                        if (m_LoggedData.Count > 0)
                            loadResult = LogLoadResult.LogFileLoaded;
                        else if (!isAnyDataPresent)
                            loadResult = LogLoadResult.LogFileEmpty;
                        else
                            loadResult = LogLoadResult.LogFileIncorrect;
                    }
                    logReader.Close();
                }
            }
            else
            {
                loadResult = LogLoadResult.LogFileNotExists;
            }
            return loadResult;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Read the log file and find the position of the last session
        /// </summary>
        /// <param name="logReader">Log file reader</param>
        private void SetLastSession(StreamReader logReader)
        {
            //Find the size of the log file
            long streamEndMark = logReader.BaseStream.Seek(0, SeekOrigin.End);
            // Byte offsets start after the first three bytes, the size of a UTF-8 byte order mark,
            // so each section size is added from byte 3. Example: a 1000-byte file whose first
            // header gives 0x200 jumps to 515; if the next header also gives 0x200, 1027 is not
            // below 1000, so the loop stops and that second section is the last one.
            long intialLocation = logReader.BaseStream.Seek(3, SeekOrigin.Begin);

            //Search for the all sections
            while (!logReader.EndOfStream)
            {
                // Every line visited here must be a section header; anything else throws, so the
                // jumps must land exactly on header lines.
                string[] log_file_col = logReader.ReadLine().Split(LoggerMonitorData.STR_FILE_COLUMN_SEPERATOR);

                if ((log_file_col.Length == 8 && log_file_col[0] == LogFileSectionStart) ||
                    (log_file_col.Length == 10 && log_file_col[0] == LogFileSectionStart_NEW))
                {
                    UInt64 section_size;
                    if (log_file_col.Length == 8)
                    {
                        section_size = Convert.ToUInt64(log_file_col[3], 16);
                    }
                    else
                    {
                        section_size = Convert.ToUInt64(log_file_col[5], 16);
                    }

                    if (section_size > 0)
                    {
                        long presentLocation = intialLocation + (long)section_size;
                        //Find the location of the next section
                        if (streamEndMark > presentLocation)
                        {
                            intialLocation += (long)section_size;
                            logReader.BaseStream.Position = intialLocation;
                            // The reader has already buffered bytes from the old position; without
                            // discarding them, the next ReadLine would not start at the new
                            // offset.
                            logReader.DiscardBufferedData();
                        }
                        else
                        {
                            // Stopping here leaves the reader just after the last section's header
                            // line.
                            break;
                        }
                    }
                    else
                    {
                        // A zero size would never advance the position, so it is treated as a
                        // malformed file.
                        throw new Exception("Log File is not in correct format");
                    }
                }
                else
                {
                    throw new Exception("Log File is not in correct format");
                }
            }
        }
        #endregion

        #region Public Properties
        public bool CancelLoading
        {
            set
            {
                this.m_CancelLoading = value;
            }
        }

        public List<IMonitorData> LoggedData
        {
            get
            {
                return this.m_LoggedData;
            }
        }
        #endregion

        #region IDispose members
        /// <summary>
        /// After Dispose, LoggedData returns null.
        /// </summary>
        public void Dispose()
        {
            if (m_LoggedData != null)
            {
                m_LoggedData.Clear();
                m_LoggedData = null;
            }
        }
        #endregion
    }
}

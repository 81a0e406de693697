using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Receives batches of monitored messages, queues them and hands them to listeners from a
    /// dedicated parsing thread while IsStarted is true; also loads recorded log files and filters
    /// them by pass and block ranges.
    /// </summary>
    public class BusMonitoringControlModel : IDisposable, IBnMonitoringClient
    {
        #region Members

        /// <summary>
        /// Holds whole batches (List&lt;IBnDAQMonitoringMsg&gt;), not single messages; every access
        /// goes through Queue.Synchronized because producer and parser run on different threads.
        /// </summary>
        Queue m_MessageQueue = new Queue(800);       

        object m_LogFileLoadingLock = new object();
        object m_MonitoringStateChangeLock = new object();
        object m_LogFileLoadingCancelLock = new object();
        object m_ViewUpdateLock = new object();

        /// <summary>
        /// Starts unsignalled; the parsing thread blocks on it whenever the queue is empty, and it
        /// is set by IsUpdating, by starting with pending data, and by stopping so the thread can
        /// exit.
        /// </summary>
        ManualResetEvent m_TriggerToStartParsing = new ManualResetEvent(false); //Trigger when m_IsUpdating is set to ture

        #endregion

        #region Events

        public event EventHandler MonitoringConfigurationProviderChangedEvent;
        public event EventHandler MonitoringStateChangedEvent;
        public event MoniterItemAddedEventHandler MoniterItemAddedEvent;

        #endregion

        #region Data members
        
        const char STR_FILE_ROW_SEPERATOR  = ';';

        IBnMonitoringConfigurationProvider m_MonitoringConfigurationProvider;

        bool m_IsFilteredMonitoring;
  
        /// <summary>
        /// Notifies if logging/monitoring has started.
        /// </summary>
        bool m_IsStarted;

        bool m_CancelLogFileLoaderThread;

        LogFileLoader m_LogFileLoader;

        bool m_IsUpdating;

        Thread m_persistentThread; //Thread which read monitoring messages queue     

        bool m_StopMonitoring;//Monitoring is stopped or not
 
        #endregion

        #region Public events

        /// <summary>
        /// Add invoker to MonitoringConfigurationProviderChangedEvent
        /// </summary>
        private void RaiseMonitoringConfigurationProviderChangedEvent()
        {
            if (MonitoringConfigurationProviderChangedEvent != null)
            {
                MonitoringConfigurationProviderChangedEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Add invoker to MonitoringStateChangedEvent
        /// </summary>
        private void RaiseMonitoringStateChangedEvent()
        {
            if (MonitoringStateChangedEvent != null)
            {
                MonitoringStateChangedEvent(this, EventArgs.Empty);
            }
        }

        #region IMonitoringClient Members Implementation

        /// <summary>
        /// Called from the monitoring source; anything other than a List&lt;IBnDAQMonitoringMsg&gt;
        /// is silently ignored.
        /// </summary>
        public void OnNewMessages(object Messages)
        {
            List<IBnDAQMonitoringMsg> commonMessageList = Messages as List<IBnDAQMonitoringMsg>;

            if (commonMessageList != null)
            {
                // Queue the monitoring message
                Queue.Synchronized(m_MessageQueue).Enqueue(commonMessageList);

                // Set IsUpdating as true
                IsUpdating = true;
            }
        }

        #endregion

        #region Private events

        /// <summary>
        /// Add invoker to add monitorData items
        /// </summary>
        /// <param name="monitorData"></param>
        private void RaiseMoniterItemAddedEvent(IMonitorData[] monitorData)
        {
            if (MoniterItemAddedEvent != null)
            {
                MoniterItemAddedEvent(this, new MoniterItemAddedEventArgs(monitorData));
            }
        }

        #endregion       

        #endregion
        #region Properties

        /// <summary>
        /// Get/Set MonitoringConfigurationProvider
        /// </summary>
        public IBnMonitoringConfigurationProvider MonitoringConfigurationProvider
        {
            get { return m_MonitoringConfigurationProvider; }
            // Only a changed provider is acted on, so assigning the same instance does not
            // register the state handlers twice.
            set
            {
                if (m_MonitoringConfigurationProvider != value)
                {
                    // Handlers on any previous provider are removed, so only the current
                    // provider drives this model.
                    UnregisterEvents();
                    m_MonitoringConfigurationProvider = value;

                    m_IsFilteredMonitoring = ConfigurationHelper.IsFilteredMonitoring(m_MonitoringConfigurationProvider);
                    
                    RegisterEvents();

                    // Notify Filter type changed
                    RaiseMonitoringConfigurationProviderChangedEvent();
                }
            }
        }

        /// <summary>
        /// Checks if monitoring/logging configured as filtered
        /// </summary>
        public bool IsFilteredMonitoring
        {
            get { return m_IsFilteredMonitoring; }
        }

        /// <summary>
        /// Returns a Logger/Monitor next message with ID and Data
        /// </summary>
        private List<IBnDAQMonitoringMsg> NextMessage
        {
            get
            {
                List<IBnDAQMonitoringMsg> commonMessage = null;

                // Return next message in Queue if it is not empty              
                if (Queue.Synchronized(m_MessageQueue).Count > 0)
                    commonMessage = (List<IBnDAQMonitoringMsg>)Queue.Synchronized(m_MessageQueue).Dequeue();

                return commonMessage;
            }
        }

        /// <summary>
        /// Get/Set IsStarted to FALSE and TRUE
        /// </summary>
        public bool IsStarted
        {
            get 
            {
                lock (m_MonitoringStateChangeLock) { return m_IsStarted; }
            }
            // The state change runs under the lock, but the event is raised after leaving it so
            // handlers can read IsStarted without contending for the lock.
            set
            {
                bool isStateChanged = false;
                lock (m_MonitoringStateChangeLock)
                {
                    if (value != m_IsStarted)
                    {
                        m_IsStarted = value;
                        isStateChanged = true;

                        if (value)
                        {
                            m_StopMonitoring = false;
                            // Start the thread
                            m_persistentThread = new Thread(new ThreadStart(ParseDAQData));

                            // Pre-sets the trigger when messages arrived before the start, so the
                            // new thread does not wait for a batch already queued.
                            if (m_IsUpdating)
                            {
                                m_TriggerToStartParsing.Set();
                            }
                            else
                            {
                                m_TriggerToStartParsing.Reset();
                            }

                            m_persistentThread.Start();                      
                            
                        }
                        else
                        {
                            // Set the stop flag before releasing the trigger so the woken thread
                            // sees it and leaves its loop; queued batches are then discarded.
                            m_StopMonitoring = true;
                            m_TriggerToStartParsing.Set();
                            Queue.Synchronized(m_MessageQueue).Clear();                         
                        }
                    }
                }

                if (isStateChanged)
                {
                    // Notify IsStarted property changed
                    RaiseMonitoringStateChangedEvent();
                }
            }
        }
        #endregion
        
        #region Public methods

        /// <summary>
        /// Load the log file.
        /// </summary>
        /// <param name="logfilePath"></param>
        public void LoadLogFile(string logfilePath)
        {
            // A load is ignored while monitoring is already running; IsStarted is set first so the
            // parsing thread exists before data is sent.
            if (!IsStarted)
            {
                IsStarted = true;

                Thread thread = new Thread(new ParameterizedThreadStart(InternalLoadLogFile));
                thread.Name = "Log File Loader Thread";

                thread.Start(logfilePath);
            }
        }

        /// <summary>
        /// Internal load log file
        /// </summary>
        /// <param name="logfile"></param>
        /// <returns></returns>
        private void InternalLoadLogFile(object logfile)
        {
            try
            {
                // Serialises loads with OnMonitoringStateChangedEvent, which takes this lock to
                // restart monitoring after requesting cancellation.
                lock (m_LogFileLoadingLock)
                {
                    // Reset before creating the loader, because a cancel from an earlier run would
                    // otherwise stop this one immediately.
                    CancelLogFileLoading = false;
                    LogLoadResult logResult;

                    string logfilePath = logfile as string;

                    m_LogFileLoader = new LogFileLoader();

                    logResult = m_LogFileLoader.LoadLogFile(logfilePath, MonitoringConfigurationProvider);

                    // A cancelled load shows no error and delivers no data.
                    if (!CancelLogFileLoading)
                    {
                        switch (logResult)
                        {
                            case LogLoadResult.LogFileNotExists:
                            case LogLoadResult.LogFileIncorrect:
                            case LogLoadResult.LogFileEmpty:
                                ErrorHandler.ShowError(1104, DialogFormat.MessageBox, new string[] { logfilePath });
                                break;
                            case LogLoadResult.LogFileLoaded:
                                LoadLogFileData(m_LogFileLoader.LoggedData, logfilePath);
                                break;
                        }
                    }
                    else
                    {
                        logResult = LogLoadResult.LogFileLodingCancelled;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(Convert.ToInt32(CommonError.MONITORING_READ_PERSISTENT_FILE_FAILURE), DialogFormat.MessageBox, null);
                ErrorHandler.SetStackTraceMessage("Failed to load log file." + ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Reached even after an exception; if the exception came before the loader was created
            // this dereferences null. It runs before IsStarted is cleared, which lets a new load
            // start with its own loader.
            m_LogFileLoader.Dispose();
            m_LogFileLoader = null;

            // If cancel is triggered, do not set IsStarted to false as it might have restarted.
            if (!CancelLogFileLoading) { IsStarted = false; }
        }

        /// <summary>
        /// Get/Set CancelLogFileLoading.
        /// </summary>
        private bool CancelLogFileLoading
        {
            get 
            {
                lock (m_LogFileLoadingCancelLock) { return m_CancelLogFileLoaderThread; }
            }
            // Setting true also forwards the cancel to a loader already running, so a long load
            // stops early.
            set 
            {
                lock (m_LogFileLoadingCancelLock)
                {
                    if (value != m_CancelLogFileLoaderThread)
                    {
                        m_CancelLogFileLoaderThread = value;

                        if (m_CancelLogFileLoaderThread)
                        {
                            if (m_LogFileLoader != null)
                                m_LogFileLoader.CancelLoading = true;
                        }
                    }
                }
            }
        }

        #endregion

        #region Private methods
        
        /// <summary>
        /// Register required event handlers
        /// </summary>
        private void RegisterEvents()
        {
            // Only one interface is subscribed; a provider implementing both gets the monitor
            // event only, matching UnregisterEvents.
            if (MonitoringConfigurationProvider is IMonitorInternal)
            {
                ((IMonitorInternal)MonitoringConfigurationProvider).MonitoringStateChangedEvent += new EventHandler(OnMonitoringStateChangedEvent);
                return;
            }
            else if (MonitoringConfigurationProvider is ILoggingInternal)
            {
                ((ILoggingInternal)MonitoringConfigurationProvider).LoggerRunningStateChangedEvent += new EventHandler(OnMonitoringStateChangedEvent);
            }
        }

        /// <summary>
        /// Unregsiter the event handlers
        /// </summary>
        private void UnregisterEvents()
        {
            if (MonitoringConfigurationProvider is IMonitorInternal)
            {
                ((IMonitorInternal)MonitoringConfigurationProvider).MonitoringStateChangedEvent -= new EventHandler(OnMonitoringStateChangedEvent);
                return;
            }
            else if (MonitoringConfigurationProvider is ILoggingInternal)
            {
                ((ILoggingInternal)MonitoringConfigurationProvider).LoggerRunningStateChangedEvent -= new EventHandler(OnMonitoringStateChangedEvent);
            }

        }

        /// <summary>
        /// Thread function which parses the data from CAN bus monitor
        /// </summary>
        private void ParseDAQData()
        {
            try
            {
                // Runs until IsStarted is set false, which sets m_StopMonitoring and releases the
                // wait, or until a restart has handed the work to a new thread.
                while (!m_StopMonitoring && m_persistentThread == Thread.CurrentThread)
                {
                    // Get next monitoring message
                    List<IBnDAQMonitoringMsg> monitoringMsgDAQList = NextMessage;

                    // if next message is null then monitoring is completed or Pause monitoring has been invoked
                    if (monitoringMsgDAQList == null)
                    {
                        IsUpdating = false;
                        //block this thread until monitoring message come.
                        m_TriggerToStartParsing.Reset();
                        // A batch queued, or a stop asked for, before the reset is not waited for.
                        if (Queue.Synchronized(m_MessageQueue).Count == 0 && !m_StopMonitoring)
                            m_TriggerToStartParsing.WaitOne();
                    }
                    else // still have messages to display
                    {
                        try
                        {
                            //  Add to the Monitored tree
                            if (null != monitoringMsgDAQList)
                            {
                                // Slots for null messages stay null in the array, so listeners
                                // must accept null entries.
                                IMonitorData[] monitorData = new MonitorData[monitoringMsgDAQList.Count];

                                for (int index = 0; index < monitoringMsgDAQList.Count; index++)
                                {
                                    //A known issue of VROS may cause null, Please use try catch or check whether it is null
                                    var monitoringMsg = monitoringMsgDAQList[index];
                                    if (monitoringMsg != null)
                                        monitorData[index] = new MonitorData(monitoringMsg, MonitoringConfigurationProvider);
                                }

                                // Raise monitor item added event
                                RaiseMoniterItemAddedEvent(monitorData);
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorHandler.SetStackTraceMessage(ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                ErrorHandler.SetStackTraceMessage(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Send data to Listners
        /// </summary>
        /// <param name="monitorDataList"></param>
        private void SendLoggerNotification(List<IMonitorData> monitorDataList)
        {
            // Raise monitor item added event
            RaiseMoniterItemAddedEvent(monitorDataList.ToArray());
        }

        /// <summary>
        /// Loads log file data
        /// </summary>
        /// <param name="loggedMessages"></param>
        private void LoadLogFileData(List<IMonitorData> loggedMessages, string logfilePath)
        {
            bool isPassMsg;
            List<IMonitorData> loggedDataList = new List<IMonitorData>();

            int ucanUniqueID = -1;
            bool isControllerAvailable = true;

            IBnController crntController;
            IBnCommunicationMatrix crntCommunicationMatrix;

            // Walks up from the monitor, past an optional filter, to find the owning controller.
            object monitoringFilter = (MonitoringConfigurationProvider as IBnMonitor).Parent;

            if (monitoringFilter is IBnMonitoringFilter)
                monitoringFilter = (monitoringFilter as IBnMonitoringFilter).Parent;
           
            // Check if the selected controller is the one from logevent(config#?.log)

            if (monitoringFilter is IBnController)
            {
                crntController = (IBnController)monitoringFilter;
                try
                {
                    crntCommunicationMatrix = crntController.ActiveCommunicationMatrix;
                    ucanUniqueID = crntCommunicationMatrix.UniqueID;
                    // Cleared only once a controller with an active matrix is found; it turns true
                    // again as soon as any record matches that matrix's UniqueID.
                    isControllerAvailable = false;
                }
                catch
                {
                    // no active commatrix found
                }
            }

            foreach (IMonitorData monitorData in loggedMessages)
            {
                isPassMsg = false;
                // With no controller matrix (ucanUniqueID -1) every record is accepted regardless
                // of its CAN unique id.
                if ((ucanUniqueID == -1) || (monitorData.CANUniqueID == ucanUniqueID))
                {
                    isControllerAvailable = true;

                    if (IsFilteredMonitoring)
                    {
                        //Add to Pass Queue
                        //Check whether the message is in configured pass range.
                        if (m_MonitoringConfigurationProvider.MonitoringConfig.MonitoringPassInfos != null)
                        {
                            if (m_MonitoringConfigurationProvider.MonitoringConfig.MonitoringPassInfos.Count > 0)
                            {
                                foreach (IBnMonitoringInfo monitoringInfo in m_MonitoringConfigurationProvider.MonitoringConfig.MonitoringPassInfos)
                                {
                                    // uint.MaxValue in MinId, MaxId or UniqueID, and
                                    // Direction.Any, act as wildcards; e.g. MinId 0x100 with MaxId
                                    // uint.MaxValue passes every ID from 0x100 upward.
                                    if (((monitorData.ID >= monitoringInfo.MinId) || (monitoringInfo.MinId == uint.MaxValue)) &&
                                        ((monitorData.ID <= monitoringInfo.MaxId) || (monitoringInfo.MaxId == uint.MaxValue)) &&
                                        ((monitorData.MessageDirection == monitoringInfo.MsgDirection) || (monitoringInfo.MsgDirection == Direction.Any)) &&
                                            ((monitorData.CANUniqueID == monitoringInfo.UniqueID) || (monitoringInfo.UniqueID == uint.MaxValue)))
                                    {
                                        isPassMsg = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // An empty pass list passes everything, but a null pass list
                                // passes nothing.
                                isPassMsg = true;
                            }
                        }


                        // Block ranges are checked only for passed messages and use the same
                        // wildcard rules; a block match overrides the pass.
                        if (isPassMsg)
                        {
                            //Add to Block Queue
                            //Check whether the message is in configured Block range.
                            if (m_MonitoringConfigurationProvider.MonitoringConfig.MonitoringBlockInfos != null)
                            {
                                foreach (IBnMonitoringInfo monitoringInfo in m_MonitoringConfigurationProvider.MonitoringConfig.MonitoringBlockInfos)
                                {
                                    if (((monitorData.ID >= monitoringInfo.MinId) || (monitoringInfo.MinId == uint.MaxValue)) &&
                                        ((monitorData.ID <= monitoringInfo.MaxId) || (monitoringInfo.MaxId == uint.MaxValue)) &&
                                        ((monitorData.MessageDirection == monitoringInfo.MsgDirection) || (monitoringInfo.MsgDirection == Direction.Any)) &&
                                            ((monitorData.CANUniqueID == monitoringInfo.UniqueID) || (monitoringInfo.UniqueID == uint.MaxValue)))
                                    {
                                        isPassMsg = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        isPassMsg = true;
                    }
                }
                if (isPassMsg)
                {
                    //Add the filtered item to new collection
                    loggedDataList.Add(monitorData);
                }
            }

            if (!CancelLogFileLoading)
            {
                if (loggedDataList.Count != 0)
                {
                    // Send monitor data to HMI
                    SendLoggerNotification(loggedDataList);
                }
                else
                {
                    // The error is shown only when a controller was found and none of the records
                    // belonged to it; an empty result from filtering alone stays silent.
                    if (!isControllerAvailable)
                    {
                        ErrorHandler.ShowError(1104, DialogFormat.MessageBox, new string[] { logfilePath });
                    }
                }
            }
        }

        /// <summary>
        /// Start view updation
        /// </summary>
        private bool IsUpdating
        {
            set
        {
         
                // Only setting true signals the trigger; setting false never resets it, the
                // parsing loop does that itself.
                lock (m_ViewUpdateLock)
                {
                    if (m_IsUpdating != value)
                    {
                        m_IsUpdating = value;
                    }

                    if(m_IsUpdating)
                    {
                        m_TriggerToStartParsing.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Anything related to monitoring/logging state changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMonitoringStateChangedEvent(object sender, EventArgs e)
        {
            if (sender is IBnMonitor)
            {
                // Cancle if logfile is currently loading
                CancelLogFileLoading = true;

                // Waits for any cancelled load to leave its locked section, then restarts
                // monitoring with the monitor's current state.
                lock (m_LogFileLoadingLock)
                {
                    // Forcing false first makes a running monitor stop and start again, which
                    // clears the queue and creates a fresh parsing thread.
                    IsStarted = false;
                    IsStarted = ((IBnMonitor)sender).IsMonitoring;
                }
            }
            else if (sender is IBnLogging)
            {
                IsStarted = ((IBnLogging)sender).IsLoggingRunning;
            }
        }        

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            UnregisterEvents();

            // Stops the parsing thread before the queue is dropped; the thread can still read
            // m_MessageQueue after it is set to null.
            IsStarted = false;

            if (m_MessageQueue != null)
            {
                Queue.Synchronized(m_MessageQueue).Clear();
                m_MessageQueue = null;
            }
        }

        #endregion
    }
}

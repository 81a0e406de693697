/*
 * Turns monitored bus frames into rows of a tree view and keeps that view in step with a bounded
 * ring of monitor data held by the option manager. UpdateView holds a lock on the ring and handles
 * each frame in turn: it evicts the oldest entry when the ring is full, passes the frame to the
 * subclass AddItem, stores it in the ring and feeds extended-ID frames into J1939 transport
 * reassembly, whose finished messages are added the same way. Signal rows are built or refreshed
 * by decoding the payload against a configuration message that is looked up once per ID and
 * channel and then cached. LIN frames get extra detail rows and a colour, taken from either the
 * DAQ monitoring message or the status fields of the monitor data. A stop event freezes updates
 * and clears the caches until Reset runs, and the node, row and visible-row counters are adjusted
 * here on eviction, reset and expand or collapse.
 */
using System;
using System.Collections.Generic;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusCodingLib;
using System.Drawing;
using System.Globalization;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Base for concrete updaters, which supply AddItem to turn one monitor data item into view
    /// content and UpdateItem. This class owns eviction, reload, J1939 reassembly, signal decoding
    /// and LIN text. PreProcessAdd can only remove view content for an evicted item whose
    /// AssociatedView is the TreeNode or TreeRow that shows it.
    /// </summary>
    public abstract class ViewUpdater : IDisposable
    {
        #region Fields

        protected BusMonitoringControlView m_BusMonitoringControlView = null;
        /// <summary>
        /// Owner of the monitor ring. Its ring is the lock object for UpdateView and ReloadView,
        /// and its StopMonitoringEvent is subscribed in the constructor.
        /// </summary>
        protected HostMonitoingOptionManager m_hostMonitoringOptionManager = null;

        /// <summary>
        /// Shared by all instances and set up once in the static constructor. Only the decimal
        /// separator is changed, so other number format settings keep the NumberFormatInfo
        /// defaults.
        /// </summary>
        protected static NumberFormatInfo m_customNumberInfo = null;

        /// <summary>
        /// Only stored and returned through EnableControllerColumn here.
        /// </summary>
        private bool m_EnableControllerColumn;

        private static string STR_DEC_NUMDEC_SEPERATOR = ".";

        /// <summary>
        /// Number of top-level nodes. It is decremented here whenever eviction removes a node and
        /// zeroed by Reset.
        /// </summary>
        protected int m_NodeCount;

        /// <summary>
        /// Number of rows. It is decremented here when eviction removes a single row and zeroed by
        /// Reset.
        /// </summary>
        protected int m_RowCount;

        /// <summary>
        /// Rows currently shown under expanded nodes. OnRowExapnadedEvent raises and lowers it and
        /// eviction lowers it, so it can drop below zero, which the VisibleRowCount getter clamps.
        /// </summary>
        protected int m_VisibleRowCount;

        /// <summary>
        /// Cleared by the stop event so that UpdateView drops incoming frames. Only Reset sets it
        /// back to true.
        /// </summary>
        private bool m_CanUpdateView = true;

        /// <summary>
        /// Decoded-message templates keyed by frame ID plus channel ID shifted into the upper 32
        /// bits. handleBusCoding fills it, and the stop event and Reset empty it.
        /// </summary>
        private Dictionary<ulong, IBusMessage> cacheIBusMessage;

        /// <summary>
        /// Open J1939 transport sessions. Each is started by an RTS or BAM frame and removed on
        /// completion, on a protocol error or on an exception.
        /// </summary>
        private List<LongMessage> longMessages;
        /// <summary>
        /// Scratch list of the messages completed by the current frame. It is emptied at the start
        /// and at the end of each reassembly call.
        /// </summary>
        private List<IMonitorData> j1939tpMessages;

        #endregion

        #region Methods

        /// <summary>
        /// Runs once before the type is first used, so every updater shares the same format object.
        /// </summary>
        static ViewUpdater()
        {
            m_customNumberInfo = new NumberFormatInfo();
            m_customNumberInfo.NumberDecimalSeparator = STR_DEC_NUMDEC_SEPERATOR;  //we decided that we always want to view the values with a dot even if the system has a comma
        }

        /// <summary>
        /// Subscribes to the stop and row-expand events, and Dispose removes both subscriptions. An
        /// updater that is never disposed stays reachable from the manager and the view through
        /// these handlers.
        /// </summary>
        protected ViewUpdater(BusMonitoringControlView busMonitoringControlView, HostMonitoingOptionManager hostMonitoingOptionManager)
        {
            m_BusMonitoringControlView = busMonitoringControlView;
            m_hostMonitoringOptionManager = hostMonitoingOptionManager;
            m_hostMonitoringOptionManager.StopMonitoringEvent += OnStopMonitoringEvent;
            busMonitoringControlView.RowExapnadedEvent += OnRowExapnadedEvent;

            cacheIBusMessage = new Dictionary<ulong, IBusMessage>();
            longMessages = new List<LongMessage>();
            j1939tpMessages = new List<IMonitorData>();
        }

        #endregion

        #region Properties

        public bool EnableControllerColumn
        {
            get { return m_EnableControllerColumn; }
            set { m_EnableControllerColumn = value; }
        }

        public int NodeCount
        {
            get { return m_NodeCount; }
        }

        public int VisibleRowCount
        {
            get
            {
                // A negative count can arise when a collapse or an eviction subtracts more rows
                // than an expand added. The getter resets the field itself to zero, not just the
                // value it returns.
                if (m_VisibleRowCount < 0)
                    m_VisibleRowCount = 0;

                return m_VisibleRowCount;
            }
       }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on the manager's stop event. It blocks further UpdateView batches, discards the
        /// cached message layouts and drops any half-assembled transport sessions, so a later
        /// restart does not resume them.
        /// </summary>
        private void OnStopMonitoringEvent(object sender, EventArgs e)
        {
            m_CanUpdateView = false;

            cacheIBusMessage.Clear();
            longMessages.Clear();
            j1939tpMessages.Clear();
        }

        #region J1939-TP

        internal void constructJ1939TPMessage(IMonitorData monitorData)
        {
            // Leftovers from a previous call are discarded, so only messages completed by this
            // frame are added below.
            j1939tpMessages.Clear();

            // Standard-ID frames skip reassembly, because J1939 transport uses 29-bit identifiers.
            if (monitorData.ExtendedID)
            {
                // A frame that opens a session is recorded as a new session and is not offered to
                // the existing sessions.
                if (LongMessage.IsRTSorBAMMessage(monitorData.ID, monitorData.Payload))
                {
                    longMessages.Add(new LongMessage(monitorData.Time, monitorData.ID, monitorData.CANUniqueID, monitorData.Payload));
                    return;
                }

                // Iterates a copy because sessions are removed from longMessages inside the loop,
                // and removing from a list while enumerating that same list would throw.
                List<LongMessage> openMessages = longMessages.GetRange(0, longMessages.Count);

                // One frame can be offered to several open sessions. Each session decides through
                // IsExpectedMessage whether the frame belongs to it.
                foreach (LongMessage longMessage in openMessages)
                {
                    bool notExpected = false;
                    // notExpected is set by the session check. If it is set, the frame still goes
                    // through AddMessage, but the session is then dropped instead of being
                    // completed.
                    if (longMessage.IsExpectedMessage(monitorData.Time, monitorData.ID, monitorData.CANUniqueID, monitorData.Payload, ref notExpected))
                    {
                        // A LongMessageException from adding the frame ends that session without
                        // producing a message.
                        try
                        {
                            longMessage.AddMessage(monitorData.Time, monitorData.ID, monitorData.CANUniqueID, monitorData.Payload);
                            if (notExpected || longMessage.HasProtocolError)
                            {
                                longMessages.Remove(longMessage);
                            }
                            else if (longMessage.MessageIsComplete())
                            {
                                // A completed session becomes a JMonitorData that carries the
                                // direction and parent of the frame that finished it.
                                j1939tpMessages.Add(new JMonitorData(longMessage, monitorData.MessageDirection, monitorData.Parent));
                                longMessages.Remove(longMessage);
                            }
                        }
                        catch (LongMessageException)
                        {
                            longMessages.Remove(longMessage);
                        }
                    }
                }

                //it will be cached in the HostMonitoringOptionMgr
                foreach (IMonitorData md in j1939tpMessages)
                {
                    // Each assembled message goes through the same steps as an ordinary frame:
                    // eviction, view add and ring add.
                    PreProcessAdd();
                    AddItem(md);
                    this.m_hostMonitoringOptionManager.Add(md);
                }

                j1939tpMessages.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Adds a batch of frames under a lock on the monitor ring, so ReloadView cannot rebuild
        /// the view from the ring partway through a batch. Null entries in the batch are skipped.
        /// </summary>
        public virtual void UpdateView(IMonitorData[] monitorDatas)
        {
            lock (this.m_hostMonitoringOptionManager.MonitorRing)
            {
                for (int i = 0; i < monitorDatas.Length; i++)
                {
                    // Once the stop event has fired, the rest of the batch is dropped and nothing
                    // is queued.
                    if (!m_CanUpdateView)
                        break;

                    IMonitorData monitorData = monitorDatas[i];
                    if (monitorData != null)
                    {
                        // Eviction happens before the add, so at the ring limit the view and the
                        // ring first lose their oldest entry and keep the same size.
                        PreProcessAdd();

                        AddItem(monitorData);
                        this.m_hostMonitoringOptionManager.Add(monitorData);
                        // Reassembly runs after the raw frame is stored, so a completing frame
                        // appears in the view and the ring before the message it completes.
                        constructJ1939TPMessage(monitorData);
                    }
                }

                // One repaint request per batch, not one per frame.
                this.m_BusMonitoringControlView.Invalidate();
            }
        }

        /// <summary>
        /// Rebuilds the whole view from the ring contents in index order while holding the ring
        /// lock, so UpdateView cannot add frames during the rebuild. Items are re-added through
        /// AddItem only, with no eviction and no second ring add, because they are already in the
        /// ring.
        /// </summary>
        public virtual void ReloadView()
        {
            int ringCount = 0;
            lock(this.m_hostMonitoringOptionManager.MonitorRing)
            {
                // The count is read once before Reset and is used for the whole loop.
                ringCount = this.m_hostMonitoringOptionManager.MonitorRing.Count;

                // Reset also re-enables updates after a stop and clears the decode cache and any
                // open transport sessions. Frames that were partway through reassembly are
                // therefore lost on reload.
                this.Reset();

                for (int i = 0; i < ringCount; i++)
                {
                    if (this.m_hostMonitoringOptionManager.MonitorRing[i] != null)
                    {
                        AddItem(this.m_hostMonitoringOptionManager.MonitorRing[i]);
                    }
                }
            }

            this.m_BusMonitoringControlView.Invalidate();
        }

        /// <summary>
        /// Clears the view and all counters, re-enables UpdateView after a stop, and empties the
        /// decode cache and the reassembly state. The ring itself is left alone, which ReloadView
        /// depends on.
        /// </summary>
        public virtual void Reset()
        {
            this.m_BusMonitoringControlView.Nodes.Clear();

            this.m_CanUpdateView = true;
            this.m_NodeCount = 0;
            this.m_VisibleRowCount = 0;
            this.m_RowCount = 0;

            this.m_BusMonitoringControlView.Invalidate();

            cacheIBusMessage.Clear();
            longMessages.Clear();
            j1939tpMessages.Clear();
        }

        /// <summary>
        /// Update the signal information
        /// Value of Signal/ Length and Unit
        /// </summary>
        /// <param name="treeNode"></param>
        protected virtual void UpdateSignals(TreeNode treeNode)
        {
            this.AddOrUpdateSignals(treeNode, true);
        }

        public abstract void UpdateItem(object item);

        /// <summary>
        /// Called once per monitor data item by UpdateView, by reassembly and by ReloadView.
        /// PreProcessAdd can only take an item's view content out again if the item's
        /// AssociatedView is set to the TreeNode or TreeRow created for it.
        /// </summary>
        protected abstract void AddItem(IMonitorData monitorData);

        /// <summary>
        /// Makes room for one item when monitoring is running and the ring is full. It removes the
        /// oldest ring entry, takes that entry's node or row out of the view and adjusts the
        /// counters to match.
        /// </summary>
        protected virtual void PreProcessAdd()
        {
            if (this.m_hostMonitoringOptionManager.IsRunning && this.m_hostMonitoringOptionManager.IsRingFull)
            {
                // Any exception during eviction is ignored, and the caller still adds its item
                // afterwards.
                try
                {
                    // Remove hands back the evicted entry so that its view content can be found.
                    IMonitorData removedMonitorData = this.m_hostMonitoringOptionManager.Remove();

                    if (removedMonitorData.AssociatedView != null)
                    {
                        if (removedMonitorData.AssociatedView is TreeNode)
                        {
                            TreeNode removedTreeNode = removedMonitorData.AssociatedView as TreeNode;

                            // In these two view modes a node represents one item, so the whole
                            // node goes. Its rows are subtracted from the visible count if it was
                            // expanded. Example: an expanded node with 6 signal rows lowers
                            // m_VisibleRowCount by 6 and m_NodeCount by 1.
                            if (this.m_BusMonitoringControlView.MonitoringView == MonitoringViewType.Static
                                    || this.m_BusMonitoringControlView.MonitoringView == MonitoringViewType.FloatingNormal)
                            {
                                if (removedTreeNode.IsExpanded)
                                {
                                    this.m_VisibleRowCount -= removedTreeNode.TreeRows.Count;
                                }

                                // The rows are cleared before the node is detached, so nothing
                                // still references them through the node.
                                removedTreeNode.TreeRows.Clear();

                                m_BusMonitoringControlView.Nodes.Remove(removedTreeNode);
                                this.m_NodeCount--;
                            }
                            else
                            {
                                // In the other modes a node collects several items as rows, so
                                // only the row at index 0 is removed. The node itself goes once it
                                // has no rows left.
                                if (removedTreeNode.TreeRows.Count > 0)
                                {
                                    TreeRow removedTreeRow = removedTreeNode.TreeRows[0];
                                    if (removedTreeRow != null)
                                    {
                                        removedTreeRow.Cells.Clear();
                                        removedTreeNode.TreeRows.RemoveAt(0);

                                        this.m_RowCount--;
                                        if (removedTreeNode.IsExpanded)
                                        {
                                            this.m_VisibleRowCount -= 1;
                                        }
                                    }
                                }

                                if (removedTreeNode.TreeRows.Count == 0)
                                {
                                    this.m_BusMonitoringControlView.Nodes.Remove(removedTreeNode);
                                    this.m_NodeCount--;
                                }
                            }
                        }
                        else if (removedMonitorData.AssociatedView is TreeRow)
                        {
                            // The item is shown as a single row. It is taken out of its parent,
                            // the row count drops by one, and the parent node is removed when that
                            // was its last row.
                            TreeRow removedTreeRow = removedMonitorData.AssociatedView as TreeRow;
                            TreeNode parentTreeNode = removedTreeRow.ParentNode;

                            parentTreeNode.TreeRows.Remove(removedTreeRow);
                            this.m_RowCount--;

                            if (parentTreeNode.IsExpanded)
                            {
                                this.m_VisibleRowCount -= 1;
                            }

                            if (parentTreeNode.TreeRows.Count == 0)
                            {
                                this.m_BusMonitoringControlView.Nodes.Remove(parentTreeNode);
                                this.m_NodeCount--;
                            }
                        }
                    }
                }
                catch 
                {
                }
            }
        }

        private static bool isModeDependent(int rtiSignalType)
        {
            // True only when the configured signal type equals the mode-dependent constant. The
            // result is passed to NewSignal for each CAN signal.
            return (CANMMConstants.ModeDependentSignal==rtiSignalType);
        }

        /// <summary>
        /// Maps the configuration byte-layout value to the decoder's bit-order type. Any value not
        /// listed falls back to socketCANIntel.
        /// </summary>
        private static CANSignalType convertSignalType(CANMMConstants.CANMMMessageType st)
        {
            switch (st)
            {
                case CANMMConstants.CANMMMessageType.Intel_Standard:
                    return CANSignalType.socketCANIntel;
                case CANMMConstants.CANMMMessageType.Motorola_Forward_MSB://MSB 属于 Motorola
                    return CANSignalType.socketCANMotorola;
                case CANMMConstants.CANMMMessageType.Motrola_Forward_LSB://LSB属于 Motorola
                    return CANSignalType.canoeMotorola;
                case CANMMConstants.CANMMMessageType.Motorola_Backward:
                    return CANSignalType.inverseMotorola;
                default:
                    return CANSignalType.socketCANIntel;
            }
        }

        /// <summary>
        /// Produces a decoded message for the frame. The signal layout is built from the
        /// configuration once per ID and channel and cached, and the current payload is then
        /// decoded into that cached instance. Every caller with the same key gets the same object,
        /// so its signal values are those of the most recent decode.
        /// </summary>
        internal void handleBusCoding(IMonitorData monitorData, out IBusMessage busMessage)
        {
            busMessage = null; //it won't return null

            if (monitorData == null)
            {
                // A null frame gets a fresh placeholder, which is neither cached nor decoded.
                busMessage = new BusMessage("unknown message");
                return;
            }

            // Example: ID 0x18FEF100 on channel 3 gives the key 0x318FEF100. The same ID on
            // another channel gets its own cache entry.
            ulong cacheID = monitorData.ID + ((ulong)monitorData.CANUniqueID << 32);
            if (cacheIBusMessage.ContainsKey(cacheID))
            {
                busMessage = cacheIBusMessage[cacheID];
            }
            else
            {
                IBnMessage monitoredMsg = null;

                // Reassembled transport messages are looked up by their PGN and raw frames by
                // their ID. The cache key is built from monitorData.ID in both cases.
                if (monitorData is JMonitorData)
                {
                    monitoredMsg = ConfigurationHelper.GetMessage(monitorData.CANUniqueID, monitorData.DatabaseID, ((JMonitorData)monitorData).PGN, m_BusMonitoringControlView.MonitoringConfigurationProvider, m_BusMonitoringControlView.BusMonitoringControlModel.MonitoringConfigurationProvider.MonitoringConfig.BusType);
                }
                else
                {
                    monitoredMsg = ConfigurationHelper.GetMessage(monitorData.CANUniqueID, monitorData.DatabaseID, monitorData.ID, m_BusMonitoringControlView.MonitoringConfigurationProvider, m_BusMonitoringControlView.BusMonitoringControlModel.MonitoringConfigurationProvider.MonitoringConfig.BusType);
                }

                // If there is no configuration entry, a named placeholder without signals is
                // cached, so later frames with this key skip the lookup.
                if (monitoredMsg == null)
                {
                    if (busMessage == null)
                        busMessage = new BusMessage("unknown message");
                }
                else
                {
                    try
                    {
                        busMessage = new BusMessage(monitoredMsg.Name);

                        // Each physical signal of the configuration message is added to the
                        // decoder with its name, unit, start bit, length and offset.
                        for (int i = 0; i < monitoredMsg.PhysicalSignals.Count; i++)
                        {
                            IBnPhysicalSignal monitoredSignal = (IBnPhysicalSignal)monitoredMsg.PhysicalSignals.Item(i);

                            // On a bus type other than CAN or LIN no signals are added, which
                            // leaves a message that has only a name.
                            if (monitorData.BusType == BusType.CAN)
                            {
                                IBnCANPhysicalSignal canSignal = (IBnCANPhysicalSignal)monitoredSignal;
                                CANSignalDataType sigDataType = CANSignalDataType.Unknown;
                                // Data type codes 0, 2 and 3 and the signed constant map to
                                // decoder data types. Any other code stays Unknown.
                                if (0 == canSignal.DataType)
                                    sigDataType = CANSignalDataType.Unknown;
                                else if (CANMMConstants.SignedSignal == canSignal.DataType)
                                    sigDataType = CANSignalDataType.Signed;
                                else if (2 == canSignal.DataType)
                                    sigDataType = CANSignalDataType.Unsigned;
                                else if (3 == canSignal.DataType)
                                    sigDataType = CANSignalDataType.Single;

                                busMessage.AddSignal(busMessage.NewSignal(monitoredSignal.Name, monitoredSignal.Unit, (uint)monitoredSignal.SignalStartBit, (byte)monitoredSignal.Length,
                                    convertSignalType((CANMMConstants.CANMMMessageType)canSignal.ByteLayout), canSignal.Factor, monitoredSignal.Offset,
                                    canSignal.IsModeManager, isModeDependent(canSignal.Type), (ulong)canSignal.ModeIndex, sigDataType));
                            }
                            else if (monitorData.BusType == BusType.LIN)
                            {
                                IBnLINPhysicalSignal linSignal = (IBnLINPhysicalSignal)monitoredSignal;

                                // LIN signals use a different NewSignal overload with fixed flags
                                // and Motorola bit counting, and their data type is always
                                // Unknown.
                                busMessage.AddSignal(busMessage.NewSignal(monitoredSignal.Name, monitoredSignal.Unit, (uint)monitoredSignal.SignalStartBit, (byte)monitoredSignal.Length,
                                    false, true, BitCountingType.Motorola, linSignal.Factor, monitoredSignal.Offset, CANSignalDataType.Unknown)); 
                            }
                        }
                    }
                    catch (BusMessageException)
                    {
                        // If building fails partway, the partial message is replaced by a
                        // placeholder, and that placeholder is cached just as a successful build
                        // would be.
                        busMessage = new BusMessage("unconvertible message");
                    }
                }
                cacheIBusMessage.Add(cacheID, busMessage);
            }

            try
            {
                // Decoding runs on every call, whether the message came from the cache or not. A
                // BusMessageException is ignored here, and AddOrUpdateSignals shows "---" for any
                // signal whose value is not valid.
                busMessage.DecodeMessage(monitorData.Payload);
            }
            catch (BusMessageException)
            {
            }
        }

        protected virtual void AddSignals(TreeNode treeNode)
        {
            this.AddOrUpdateSignals(treeNode, false);
        }

        /// <summary>
        /// Builds the signal rows under a node when updateFlag is false, or refreshes them when it
        /// is true, from the node's decoded MonitorData. Every row has six cells, with the name in
        /// the first cell and the value text at index 5, which is the cell the refresh path
        /// rewrites. Any exception is logged through ErrorHandler with its stack trace and is not
        /// rethrown, so rows handled before the failure stay as they are.
        /// </summary>
        protected virtual void AddOrUpdateSignals(TreeNode treeNode, bool updateFlag)
        {
            try
            {
                IMonitorData monitorData = treeNode.MonitorData;
                if (monitorData != null)
                {
                    #region Bus signals
                    //Get the CanMessage
                    IBusMessage busMessage = null;
                    handleBusCoding(monitorData, out busMessage);

                    if (updateFlag)
                    {
                        IBusSignal busSignal = null;
                        TreeRows treeRows = treeNode.TreeRows;
                        // Rows are matched to signals by comparing the row's Text with signal
                        // names, so a row whose text matches no signal gets no new value from the
                        // decoder.
                        foreach (TreeRow treeRow in treeRows)
                        {
                            busSignal = busMessage.GetSignal(treeRow.Text);
                            if (busSignal != null)
                            {
                                string itemText = "";
                                // The value text is the physical value, a space and the unit, or
                                // "---" when the decoded value is not valid. For example, 12.5
                                // with unit V gives "12.5 V", and an invalid value gives "--- V".
                                if (busSignal.SignalValueValid)
                                {
                                    itemText += System.Convert.ToString(busSignal.GetPhysicalValue());
                                }
                                else
                                {
                                    itemText += "---";
                                }
                                itemText += (" " + busSignal.Unit);
                                treeRow.Cells[5].Text = itemText;
                            }
                            else if (monitorData.BusType == BusType.LIN && busSignal == null)
                            {
                                // LIN rows that are not signals are recognised by their fixed
                                // labels and recomputed. Event and event-detail rows have no case
                                // here, so they keep the text they were built with.
                                if (string.Compare(treeRow.Text, CANMMConstants.STR_LIN_FRAME_CHECKSUM_TEXT) == 0)
                                    treeRow.Cells[5].Text = GetFrameChecksumString(monitorData);
                                else if (string.Compare(treeRow.Text, CANMMConstants.STR_LIN_FRAME_MODE_TEXT) == 0)
                                    treeRow.Cells[5].Text = GetFrameModeString(monitorData);
                                else if (string.Compare(treeRow.Text, CANMMConstants.STR_LIN_FRAME_TYPE_TEXT) == 0)
                                    treeRow.Cells[5].Text = GetFrameTypeString(monitorData);
                                else if (string.Compare(treeRow.Text, CANMMConstants.STR_LIN_FRAME_STATUS_TEXT) == 0)
                                    treeRow.Cells[5].Text = GetFrameStatusString(monitorData);
                            }
                        }
                    }
                    else
                    {
                        List<IBusSignal> busSignals = busMessage.GetAllSignals();
                        foreach (IBusSignal busSignal in busSignals)
                        {
                            string itemText = "";
                            if (busSignal.SignalValueValid)
                            {
                                itemText += System.Convert.ToString(busSignal.GetPhysicalValue());
                            }
                            else
                            {
                                itemText += "---";
                            }
                            itemText += (" " + busSignal.Unit);
                            TreeRow busTreeRow = new TreeRow(treeNode);
                            busTreeRow.Cells.Add(new TreeCell(busSignal.Name));
                            // Cells 1 to 4 stay empty so that the value lands at index 5.
                            for (int i = 1; i < 5; i++)
                                busTreeRow.Cells.Add(new TreeCell());
                            busTreeRow.Cells.Add(new TreeCell(itemText));
                            treeNode.TreeRows.Add(busTreeRow);
                        }
                        // LIN frames get extra rows after the signals: four frame-detail rows for
                        // ordinary frames or two event rows for events. The content type comes
                        // from the DAQ message when one is present and from the monitor data
                        // otherwise.
                        if (monitorData.BusType == BusType.LIN)
                        {
                            if (monitorData.MonitoringMsg != null)
                            {
                                if (monitorData.MonitoringMsg.TypeOfFrame == ContentType.Frame)
                                    AddLINFrameSignals(monitorData, treeNode);
                                else if (monitorData.MonitoringMsg.TypeOfFrame == ContentType.Event)
                                    AddLINEventSignals(monitorData, treeNode);
                            }
                            else
                            {
                                if (monitorData.LINFrameType == ContentType.Frame)
                                    AddLINFrameSignals(monitorData, treeNode);
                                else if (monitorData.LINFrameType == ContentType.Event)
                                    AddLINEventSignals(monitorData, treeNode);
                            }
                        }
                    }
                    #endregion
                }
            }
            catch(Exception ex)
            {
                ErrorHandler.SetStackTraceMessage(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Adds the event and event-detail rows in the same six-cell layout as the signal rows.
        /// </summary>
        private void AddLINEventSignals(IMonitorData monitorData, TreeNode treeNode)
        {
            TreeRow busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_EVENT_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameEventString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
            busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_EVENT_DETAIL_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameEventDetailString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
        }

        /// <summary>
        /// Adds the checksum, mode, type and status rows. The refresh path in AddOrUpdateSignals
        /// finds these rows again by their labels.
        /// </summary>
        private void AddLINFrameSignals(IMonitorData monitorData, TreeNode treeNode)
        {
            TreeRow busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_CHECKSUM_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameChecksumString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
            busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_MODE_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameModeString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
            busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_TYPE_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameTypeString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
            busTreeRow = new TreeRow(treeNode);
            {
                busTreeRow.Cells.Add(new TreeCell(CANMMConstants.STR_LIN_FRAME_STATUS_TEXT));
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell());
                busTreeRow.Cells.Add(new TreeCell(GetFrameStatusString(monitorData)));
                treeNode.TreeRows.Add(busTreeRow);
            }
        }

        #region Get LIN as text
        /// <summary>
        /// Takes the event ID from the DAQ message if there is one, otherwise from the monitor
        /// data, and maps IDs 1 to 5 to event names. Any other ID gives an empty string.
        /// </summary>
        internal protected string GetFrameEventString(IMonitorData monitorData)
        {
            String frameEvent = String.Empty;
            uint eventID = 0;

            IBnDAQMonitoringMsg monitoringMsg = monitorData.MonitoringMsg;
            if (monitoringMsg != null)
            {
                eventID = Convert.ToUInt32(monitoringMsg.LINEventID);
            }
            else
            {
                eventID = monitorData.LINEventID;
            }

            if (eventID == 1) //  Wake-up frame 
                frameEvent = CANMMConstants.STR_EVENT_WAKEUP;
            else if (eventID == 2) // Sleep frame
                frameEvent = CANMMConstants.STR_EVENT_SLEEP;
            else if (eventID == 3) // Header error
                frameEvent = CANMMConstants.STR_EVENT_HEADER;
            else if (eventID == 4) // Bus error
                frameEvent = CANMMConstants.STR_EVENT_BUS;
            else if (eventID == 5) //Sys  error
                frameEvent = CANMMConstants.STR_EVENT_SYSTEM;
           
            return frameEvent;
        }

        /// <summary>
        /// The detail depends on both IDs, because each event ID accepts only its own sub-ID
        /// values. For example, event 3 with sub-ID 11 gives the PID-parity text, while event 1
        /// with sub-ID 11 gives an empty string. This method is static, unlike the other text
        /// helpers, so it needs no updater instance.
        /// </summary>
        public static string GetFrameEventDetailString(IMonitorData monitorData)
        {
            String frameEventDetail = String.Empty;
            uint eventID = 0, eventSubID = 0;

            IBnDAQMonitoringMsg monitoringMsg = monitorData.MonitoringMsg;
            if (monitoringMsg != null)
            {
                eventID = Convert.ToUInt32(monitoringMsg.LINEventID);
                eventSubID = Convert.ToUInt32(monitoringMsg.LINEventSubID);
            }
            else
            {
                eventID = monitorData.LINEventID;
                eventSubID = monitorData.LINEventSubID;
            }

            if (eventID == 1) // Wake-up frame
            {
                if (eventSubID == 1)
                    frameEventDetail = CANMMConstants.STR_EVENT_WAKEUP_SIGNALRECEIVED;
                else if (eventSubID == 2)
                    frameEventDetail = CANMMConstants.STR_EVENT_WAKEUP_HEADERRECEIVED;

            }
            else if (eventID == 2) // Sleep frame
            {
                if (eventSubID == 3)
                    frameEventDetail = CANMMConstants.STR_EVENT_SLEEP_COMMANRECEIVED;
                else if (eventSubID == 4)
                    frameEventDetail = CANMMConstants.STR_EVENT_SLEEP_NOBUSACTIVITY;
                else if (eventSubID == 5)
                    frameEventDetail = CANMMConstants.STR_EVENT_SLEEP_INTERNALFUNCTIONCALL;
            }

            else if (eventID == 3) // Header error
            {
                if (eventSubID == 10) //  HeadSyncField
                    frameEventDetail = CANMMConstants.STR_EVENT_HEADER_SYNCFIELD;
                else if (eventSubID == 11)
                    frameEventDetail = CANMMConstants.STR_EVENT_HEADER_PIDPARITY;
                else if (eventSubID == 12)
                    frameEventDetail = CANMMConstants.STR_EVENT_HEADER_BIT;
            }
            else if (eventID == 4) // Bus error
            {
                if (eventSubID == 20) 
                    frameEventDetail = CANMMConstants.STR_EVENT_BUS_EXTRABYTES;
            }

            else if (eventID == 5) //Sys  error
                if(eventSubID == 30)
                    frameEventDetail = CANMMConstants.STR_EVENT_SYSTEM_DATALOST;


            return frameEventDetail;
        }

        /// <summary>
        /// With a DAQ message, the checksum is bits 8 to 15 of Service, printed in decimal: Service
        /// 0x1234A gives 0x23, shown as "35". Without one, the monitor data's LINChecksum is
        /// printed.
        /// </summary>
        internal protected string GetFrameChecksumString(IMonitorData monitorData)
        {
            String frameChecksum = String.Empty;

            IBnDAQMonitoringMsg monitoringMsg = monitorData.MonitoringMsg;
            if (monitoringMsg != null)
            {
                uint checkSum = (monitoringMsg.Service >> 8) & 0xFF;
                frameChecksum = checkSum.ToString();
            }
            else
            {
                frameChecksum = monitorData.LINChecksum.ToString();
            }
            return frameChecksum;
        }

        /// <summary>
        /// Reports the checksum model and, if set, loopback, joined by the status separator. DAQ
        /// messages carry both as FrameStatus flags. Otherwise bit 5 of LINFrameStatus selects
        /// enhanced over classic and bit 4 adds loopback, so a status of 0x30 gives the enhanced
        /// text, the separator and the loopback text.
        /// </summary>
        internal protected string GetFrameModeString(IMonitorData monitorData)
        {
            String frameMode = String.Empty;
            IBnDAQMonitoringMsg monitorMsg = monitorData.MonitoringMsg;
            if (monitorMsg != null)
            {
                if (!Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_ENHANCEDCHECKSUM; }))
                    frameMode = CANMMConstants.STR_FRAME_CLASSIC_CHECKSUM;
                else
                    frameMode = CANMMConstants.STR_FRAME_ENHANCED_CHECKSUM;

                if (Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_LOOPBACK; }))
                {
                    if (!String.IsNullOrEmpty(frameMode))
                        frameMode += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                    frameMode += CANMMConstants.STR_FRAME_LOOPBACK;
                }
                    
            }
            else
            {
		        if (((monitorData.LINFrameStatus >> 5) & 0x01) == 0x01)
                    frameMode = CANMMConstants.STR_FRAME_ENHANCED_CHECKSUM;
		        else
                    frameMode = CANMMConstants.STR_FRAME_CLASSIC_CHECKSUM;

                if (((monitorData.LINFrameStatus >> 4) & 0x01) == 0x01)
                {
                    if (!String.IsNullOrEmpty(frameMode))
                        frameMode += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                    frameMode += CANMMConstants.STR_FRAME_LOOPBACK;
                }
            }
            return frameMode;
        }

        /// <summary>
        /// Both branches read LINCFGFrameType from the monitor data, and the DAQ message only
        /// changes the fallback. With a DAQ message, any type not listed gives a single space.
        /// Without one, Unknown gives a space and any other type not listed gives an empty string.
        /// </summary>
        internal protected string GetFrameTypeString(IMonitorData monitorData)
        {
            String frameType = String.Empty;
            IBnDAQMonitoringMsg monitorMsg = monitorData.MonitoringMsg;
            if (monitorMsg != null)
            {
                if (monitorData.LINCFGFrameType == FrameType.Unconditional)
                    frameType = CANMMConstants.STR_TYPE_UNCONDITIONAL;
                else if (monitorData.LINCFGFrameType == FrameType.EventTriggered)
                    frameType = CANMMConstants.STR_TYPE_EVENTTRIGGERED;
                else if (monitorData.LINCFGFrameType == FrameType.Sporadic)
                    frameType = CANMMConstants.STR_TYPE_SPORADIC;
                else frameType = " ";

            }
            else if(monitorMsg == null && monitorData.LINCFGFrameType != FrameType.Unknown)
            {
                if (monitorData.LINCFGFrameType == FrameType.Unconditional)
                    frameType = CANMMConstants.STR_TYPE_UNCONDITIONAL;
                else if (monitorData.LINCFGFrameType == FrameType.EventTriggered)
                    frameType = CANMMConstants.STR_TYPE_EVENTTRIGGERED;
                else if (monitorData.LINCFGFrameType == FrameType.Sporadic)
                    frameType = CANMMConstants.STR_TYPE_SPORADIC;  
            }
            else frameType = " ";
            return frameType;
        }

        /// <summary>
        /// Without an error flag the result is the OK text. With one, each error present is
        /// appended in a fixed order (checksum, slave-no-response, data lost, framing), joined by
        /// the separator. In the fallback these errors are bits 0 to 3 of LINFrameStatus, so 0x5
        /// gives the checksum text, the separator and the data-lost text. An error flag with no
        /// matching status gives an empty string.
        /// </summary>
        internal protected string GetFrameStatusString(IMonitorData monitorData)
        {
            String frameStatus = String.Empty;
            IBnDAQMonitoringMsg monitorMsg = monitorData.MonitoringMsg;
            if (monitorMsg != null)
            {
                if (!monitorMsg.ErrorInFrame)
                    frameStatus = CANMMConstants.STR_FRAME_ERR_OK;
                else
                {
                    if (Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_CHECKSUM; }))
                        frameStatus = CANMMConstants.STR_FRAME_ERR_CHECKSUM;

                    if (Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_SLAVENORESPONSE; }))
                    {
                        if(!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_SNR;
                    }

                    if (Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_DATALOST; }))
                    {
                        if (!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_DATA_LOST;
                    }

                    if (Array.Exists<FrameStatus>(monitorMsg.StatusOfFrame, delegate(FrameStatus fs) { return fs == FrameStatus.FRAMESTATUS_FRAMINGERROR; }))
                    {
                        if (!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_FRAMING;
                    }                   
                }


            }
            else
            {
                if (!monitorData.LINFrameError)
                    frameStatus = CANMMConstants.STR_FRAME_ERR_OK;
                else
                {
                    if ((monitorData.LINFrameStatus & 0x1) == 0x1)
                        frameStatus = CANMMConstants.STR_FRAME_ERR_CHECKSUM;

                    if (((monitorData.LINFrameStatus >> 1) & 0x1) == 0x1)
                    {
                        if (!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_SNR;
                    }
                    if (((monitorData.LINFrameStatus >> 2) & 0x1) == 0x1)
                    {
                        if (!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_DATA_LOST;
                    }
                    if (((monitorData.LINFrameStatus >> 3) & 0x1) == 0x1)
                    {
                        if (!String.IsNullOrEmpty(frameStatus))
                            frameStatus += CANMMConstants.STR_LIN_FRAME_STATUS_SEPERATOR;

                        frameStatus += CANMMConstants.STR_FRAME_ERR_FRAMING;
                    }
                }
            }
            return frameStatus;
        }
        #endregion

        /// <summary>
        /// Red for frames flagged in error, blue for LIN events, black otherwise. The error check
        /// comes first, so an event in error is red. The flags are read from the same
        /// DAQ-or-monitor-data source as the LIN text helpers.
        /// </summary>
        public Color GetItemForeColour(IMonitorData monitorData)
        {
            Color color;

            IBnDAQMonitoringMsg monitorMsg = monitorData.MonitoringMsg;
            if (monitorMsg != null)
            {
                if (monitorMsg.ErrorInFrame)
                    color = Color.Red;
                else if (monitorMsg.TypeOfFrame == ContentType.Event)
                    color = Color.Blue;
                else color = Color.Black;

            }
            else
            {
                if (monitorData.LINFrameError)
                    color = Color.Red;
                else if (monitorData.LINFrameType == ContentType.Event)
                    color = Color.Blue;
                else color = Color.Black;
            }

            return color;
        }


        /// <summary>
        /// Runs after a node's expanded state has changed. Expanding adds the node's current row
        /// count to the visible count, and collapsing subtracts it. For example, a node with 4 rows
        /// that is expanded and then collapsed leaves the count where it started.
        /// </summary>
        protected virtual void OnRowExapnadedEvent(TreeNode node)
        {
            if (node.IsExpanded)
            {
                this.m_VisibleRowCount += node.TreeRows.Count;
            }
            else
            {
                this.m_VisibleRowCount -= node.TreeRows.Count;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// This unhooks the row-expanded handler and the StopMonitoringEvent subscription made in
        /// the constructor.
        /// </summary>
        public virtual void Dispose()
        {
            this.m_hostMonitoringOptionManager.StopMonitoringEvent -= OnStopMonitoringEvent;
            if (this.m_BusMonitoringControlView != null)
            {
                this.m_BusMonitoringControlView.RowExapnadedEvent -= new RowExapnadedEvent(this.OnRowExapnadedEvent);
            }
            // After this, UpdateView, ReloadView and PreProcessAdd must not be called, because
            // they all dereference the manager.
            this.m_hostMonitoringOptionManager = null;
        }

        #endregion
    }
}

/*
 * Renders monitored bus traffic as a scrollable, sortable, column-based tree list that is painted
 * entirely by hand inside one WinForms control. A model raises events when items arrive, when
 * monitoring starts or stops, and when the configuration provider changes. The view passes these
 * to the current view updater, which fills the shared TreeNodes collection and reports how many
 * rows exist. The context menu switches among the static, flat floating and two hierarchical
 * layouts by replacing that updater, and it also loads or saves CSV log data. Painting, hit
 * testing and scrolling all derive row positions from ItemHeight, the scroll bar values and the
 * column widths, so these must stay consistent. Clicking a header sorts by the column name shown
 * in its text, and dragging near a header edge resizes a column.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

using System.IO;
using System.Windows.Forms;


using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;
#endregion

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Owns the columns, nodes, scroll bars and context menu. All drawing goes through OnPaint, and
    /// row content and row counts come from the active ViewUpdater.
    /// </summary>
    public class BusMonitoringControlView : Control
    {
        #region Private Members
        /// <summary>
        /// Strategy object for the current view type. It is disposed and replaced whenever
        /// MonitoringView changes, and it supplies Count, row colours and per-item refreshes during
        /// painting.
        /// </summary>
        private ViewUpdater m_ViewUpdater;

        /// <summary>
        /// Set through the BusMonitoringControlModel property. MonitoringConfigurationProvider, log
        /// loading and the event handlers read it, so it must be assigned before those run.
        /// </summary>
        private BusMonitoringControlModel m_Model;

        /// <summary>
        /// Row height in pixels, used by painting, hit testing and scroll math. With 18, a
        /// 162-pixel inner area holds 162 / 18 = 9 whole rows.
        /// </summary>
        private int m_nItemHeight = 18;
        private bool m_bThemesAvailable;
        /// <summary>
        /// Native theme handle for the HEADER class. It is opened in AreThemesAvailable and closed
        /// in Dispose, and zero means no handle is open.
        /// </summary>
        private IntPtr m_hTheme = IntPtr.Zero;
        private STControlStyles m_ControlStyle = STControlStyles.XP;
        /// <summary>
        /// Starts as Descending because the first header click flips the direction before sorting,
        /// so that click sorts Ascending.
        /// </summary>
        private SortDirection m_LastSortDirection = SortDirection.Descending;
        /// <summary>
        /// Cached only when the configuration provider is an IBnMonitor. OnStopMonitoringEvent
        /// turns off its IsMonitoring flag.
        /// </summary>
        private Automation.Internal.IBnMonitor m_Monitor = null;
        private MonitoringViewType m_MonitoringViewType;
        /// <summary>
        /// Mouse interaction state. The shown code sets it to ColumnResizing on a press at a column
        /// edge, and back to None on release or after a header click.
        /// </summary>
        private ListState m_nState;

        /// <summary>
        /// Screen X of the left edge of the column being resized, so the new width is the mouse X
        /// minus this value.
        /// </summary>
        private Point m_pointColumnResizeAnchor;
        private int m_nResizeColumnNumber;

        /// <summary>
        /// Column that is sorted again after every view switch, and whose name decides which header
        /// shows the sort arrow.
        /// </summary>
        private ColumnName m_LastSortedColumn;

        /// <summary>
        /// Passed to every view updater. It holds the MonitorRing of captured data, the running
        /// flag and the start/stop options.
        /// </summary>
        private  HostMonitoingOptionManager m_HostMonitoingOptionHandler = null;


        //Forms Controller
        private ManagedHScrollBar hPanelScrollBar;
        /// <summary>
        /// Child controls that RecalcScroll places and sizes on each paint. The vertical Value is
        /// the index of the top visible row, and the horizontal Value is the pixel offset of the
        /// columns.
        /// </summary>
        private ManagedVScrollBar vPanelScrollBar;


        /// <summary>
        /// Context menu for view switching and log files. The Static, Normal, ByMessageID and
        /// ByTime items act as a radio group, kept in step by the MonitoringView setter.
        /// </summary>
        private ContextMenuStrip contextMenuStripBMW;
        private ToolStripMenuItem toolStripMenuStaticMode;
        private ToolStripMenuItem toolStripMenuFloatingMode;
        private ToolStripSeparator toolStripMenuSeparator;
        private ToolStripMenuItem toolStripMenuLoad;
        private ToolStripMenuItem toolStripMenuSave;
        private ToolStripMenuItem toolStripMenuHierarchical;
        private ToolStripMenuItem toolStripMenuByMessageID;
        private ToolStripMenuItem toolStripMenuByTime;
        private ToolStripMenuItem toolStripMenuNormal;


        /// <summary>
        /// The column objects stay referenced so SwapColumns can exchange the Time and ID header
        /// texts, and so the controller column can be found in Columns and removed.
        /// </summary>
        private STColumn columnHeaderTime;
        private STColumn columnHeaderDeltaTime;
        private STColumn columnHeaderID;
        private STColumn columnHeaderName;
        private STColumn columnHeaderDir;
        private STColumn columnHeaderDLC;
        private STColumn columnHeaderData;
        private STColumn columnHeaderContoller;

        /// <summary>
        /// Display order of the columns. DataColumnIndex and GetColumnName rely on the positions
        /// and texts stored here.
        /// </summary>
        private ColumnCollection m_Columns;
        /// <summary>
        /// Top-level rows. Each node may hold child TreeRows, which are shown under it while it is
        /// expanded.
        /// </summary>
        private TreeNodes m_Nodes;
        /// <summary>
        /// Holds the collapsed image (index 0) and the expanded image (index 1) that DrawPlusMinus
        /// uses.
        /// </summary>
        private System.Windows.Forms.ImageList plusMinusImageList;
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// Raised with the node after a click on its plus/minus glyph has toggled IsExpanded.
        /// </summary>
        public event RowExapnadedEvent RowExapnadedEvent;

        #region Constructors
        /// <summary>
        /// Builds the column and node collections before InitializeComponent so later setup can use
        /// them. It then starts in Static mode, with the matching updater and checked menu item.
        /// </summary>
        public BusMonitoringControlView()
            : base()
        {
            m_HostMonitoingOptionHandler = new HostMonitoingOptionManager();
            m_Columns = new ColumnCollection();
            m_Nodes = new TreeNodes( this );

            InitializeComponent();

            // Fixed-pitch font used only for cells in DataColumnIndex, so the data text lines up
            // from row to row.
            this.m_DataColumnFont = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular);


            // Creates the columns, checks for themes and sets the owner-draw styles. It relies on
            // the scroll bars that InitializeComponent has just created.
            InitInternal();

            this.toolStripMenuStaticMode.Checked = true;

            // The first updater matches the checked Static menu item. The MonitoringView setter
            // replaces it later.
            m_ViewUpdater = new StaticViewUpdater(this, this.m_HostMonitoingOptionHandler);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Replacing the model moves all event subscriptions over to it. Null is accepted and
        /// leaves the view with no subscriptions.
        /// </summary>
        public BusMonitoringControlModel BusMonitoringControlModel
        {
            get
            {
                return this.m_Model;
            }
            set
            {
                // Events move from any earlier model to the new one. Assigning the same model
                // again does not subscribe twice.
                if (value != this.m_Model)
                {
                    this.UnRegisterEvents();
                    this.m_Model = value;
                    this.RegisterEvents();
                }
            }
        }

        /// <summary>
        /// Reads through the model, so a model must be assigned first. SortColumn passes this
        /// provider to the node and row sorts.
        /// </summary>
        public IBnMonitoringConfigurationProvider MonitoringConfigurationProvider
        {
            get
            {
                return this.m_Model.MonitoringConfigurationProvider;
            }
        }
        #endregion

        /// <summary>
        /// Designer-style setup. Menu items, images and scroll bars take their text and layout from
        /// the class resources, and the click and scroll handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusMonitoringControlView));
            this.contextMenuStripBMW = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuStaticMode = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuFloatingMode = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuNormal = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuHierarchical = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuByMessageID = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuByTime = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripMenuLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuSave = new System.Windows.Forms.ToolStripMenuItem();
            this.plusMinusImageList = new System.Windows.Forms.ImageList(this.components);
            this.hPanelScrollBar = new BusNavigator.BusMonitoringControl.ManagedHScrollBar();
            this.vPanelScrollBar = new BusNavigator.BusMonitoringControl.ManagedVScrollBar();
            this.contextMenuStripBMW.SuspendLayout();
            this.SuspendLayout();
            // 
            // contextMenuStripBMW
            // 
            this.contextMenuStripBMW.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuStaticMode,
            this.toolStripMenuFloatingMode,
            this.toolStripMenuSeparator,
            this.toolStripMenuLoad,
            this.toolStripMenuSave});
            this.contextMenuStripBMW.Name = "contextMenuStripBMW";
            resources.ApplyResources(this.contextMenuStripBMW, "contextMenuStripBMW");
            // 
            // toolStripMenuStaticMode
            // 
            this.toolStripMenuStaticMode.Name = "toolStripMenuStaticMode";
            resources.ApplyResources(this.toolStripMenuStaticMode, "toolStripMenuStaticMode");
			this.toolStripMenuStaticMode.Click += new System.EventHandler(this.OnStaticViewClick);
            // 
            // toolStripMenuFloatingMode
            // 
            this.toolStripMenuFloatingMode.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuNormal,
            this.toolStripMenuHierarchical});
            this.toolStripMenuFloatingMode.Name = "toolStripMenuFloatingMode";
            resources.ApplyResources(this.toolStripMenuFloatingMode, "toolStripMenuFloatingMode");
            // 
            // toolStripMenuNormal
            // 
            this.toolStripMenuNormal.Name = "toolStripMenuNormal";
            resources.ApplyResources(this.toolStripMenuNormal, "toolStripMenuNormal");
            this.toolStripMenuNormal.Click += new System.EventHandler(this.OnNormalViewClick);
            // 
            // toolStripMenuHierarchical
            // 
            this.toolStripMenuHierarchical.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuByMessageID,
            this.toolStripMenuByTime});
            this.toolStripMenuHierarchical.Name = "toolStripMenuHierarchical";
            resources.ApplyResources(this.toolStripMenuHierarchical, "toolStripMenuHierarchical");
            // 
            // toolStripMenuByMessageID
            // 
            this.toolStripMenuByMessageID.Name = "toolStripMenuByMessageID";
            resources.ApplyResources(this.toolStripMenuByMessageID, "toolStripMenuByMessageID");
			this.toolStripMenuByMessageID.Click += new System.EventHandler(this.OnHierarchicalMessageClick);
            // 
            // toolStripMenuByTime
            // 
            this.toolStripMenuByTime.Name = "toolStripMenuByTime";
            resources.ApplyResources(this.toolStripMenuByTime, "toolStripMenuByTime");
            this.toolStripMenuByTime.Click += new System.EventHandler(this.OnHierarchicalTimeClick);
            // 
            // toolStripMenuSeparator
            // 
            this.toolStripMenuSeparator.Name = "toolStripMenuSeparator";
            resources.ApplyResources(this.toolStripMenuSeparator, "toolStripMenuSeparator");
            // 
            // toolStripMenuLoad
            // 
            this.toolStripMenuLoad.Name = "toolStripMenuLoad";
            resources.ApplyResources(this.toolStripMenuLoad, "toolStripMenuLoad");
			this.toolStripMenuLoad.Click += new System.EventHandler(this.OnLoadLogFile);
            // 
            // toolStripMenuSave
            // 
            this.toolStripMenuSave.Name = "toolStripMenuSave";
            resources.ApplyResources(this.toolStripMenuSave, "toolStripMenuSave");
			this.toolStripMenuSave.Click += new System.EventHandler(this.OnSaveLogFile);
            // 
            // plusMinusImageList
            // 
            this.plusMinusImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("plusMinusImageList.ImageStream")));
            this.plusMinusImageList.TransparentColor = System.Drawing.Color.Transparent;
            this.plusMinusImageList.Images.SetKeyName(0, "");
            this.plusMinusImageList.Images.SetKeyName(1, "");
            // 
            // hPanelScrollBar
            // 
            resources.ApplyResources(this.hPanelScrollBar, "hPanelScrollBar");
            this.hPanelScrollBar.CausesValidation = false;
            this.hPanelScrollBar.InternalHeight = 16;
            this.hPanelScrollBar.InternalWidth = 120;
            this.hPanelScrollBar.Name = "hPanelScrollBar";
            this.hPanelScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
            // 
            // vPanelScrollBar
            // 
            resources.ApplyResources(this.vPanelScrollBar, "vPanelScrollBar");
            this.vPanelScrollBar.CausesValidation = false;
            this.vPanelScrollBar.InternalHeight = 120;
            this.vPanelScrollBar.InternalWidth = 16;
            this.vPanelScrollBar.Name = "vPanelScrollBar";
            this.vPanelScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.OnScroll);
            // 
            // BusMonitoringControlView
            // 
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CausesValidation = false;
            this.ContextMenuStrip = this.contextMenuStripBMW;
            resources.ApplyResources(this, "$this");
            this.contextMenuStripBMW.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The four view menu handlers only set MonitoringView. The setter does all the switching
        /// and menu checking.
        /// </summary>
        private void OnHierarchicalMessageClick(object sender, System.EventArgs e)
        {
            MonitoringView = MonitoringViewType.HierarchicalMessageID;
        }
        private void OnStaticViewClick(object sender, System.EventArgs e)
        {
            MonitoringView = MonitoringViewType.Static;
        }
        private void OnNormalViewClick(object sender, System.EventArgs e)
        {
            MonitoringView = MonitoringViewType.FloatingNormal;
        }
        private void OnHierarchicalTimeClick(object sender, System.EventArgs e)
        {
            MonitoringView = MonitoringViewType.HierarchicalTime;
        }

        /// <summary>
        /// Setting a new value rebuilds the view with a fresh updater. Setting the current value
        /// does nothing.
        /// </summary>
        public MonitoringViewType MonitoringView
        {
            get
            {
                return m_MonitoringViewType;
            }
            set
            {
                if (value != m_MonitoringViewType)
                {
                    // The caller's cursor is saved so it can be put back after the switch,
                    // including when an exception was caught.
                    Cursor cursor =  Cursor;
                    try
                    {
                        this.Cursor = Cursors.WaitCursor;

                        // Swaps the headers only when entering or leaving HierarchicalTime, so two
                        // switches restore them. For example, Static to HierarchicalTime swaps,
                        // and HierarchicalTime to FloatingNormal swaps back.
                        if ((m_MonitoringViewType == MonitoringViewType.HierarchicalTime)
                            || (value == MonitoringViewType.HierarchicalTime))
                        {
                            SwapColumns(value);
                        }

                        m_MonitoringViewType = value;

                        // All four view items are unchecked here, and the switch below checks the
                        // one that matches.
                        InitToolStripsForViews();
                        // Nodes built by the old updater are dropped before the new updater
                        // reloads the view.
                        Nodes.Clear();
 
                        // The controller column flag lives in the updater. It is read before the
                        // old updater is disposed and then copied to the new one.
                        bool  currentStatus = m_ViewUpdater.EnableControllerColumn;

                        m_ViewUpdater.Dispose();
                        m_ViewUpdater = null;

                        switch (m_MonitoringViewType)
                        {
                            case MonitoringViewType.FloatingNormal:
                                m_ViewUpdater = new NormalViewUpdater(this, this.m_HostMonitoingOptionHandler);
                                this.toolStripMenuNormal.Checked = true;
                                break;
                            case MonitoringViewType.HierarchicalMessageID:
                                m_ViewUpdater = new HierarchicalMessageViewUpdater(this, this.m_HostMonitoingOptionHandler);
                                this.toolStripMenuByMessageID.Checked = true;
                                break;
                            case MonitoringViewType.HierarchicalTime:
                                m_ViewUpdater = new HierarchicalTimeViewUpdater(this, this.m_HostMonitoingOptionHandler);
                                this.toolStripMenuByTime.Checked = true;
                                break;
                            case MonitoringViewType.Static:
                                m_ViewUpdater = new StaticViewUpdater(this, this.m_HostMonitoingOptionHandler);
                                this.toolStripMenuStaticMode.Checked = true;
                                break;
                            // An Invalid or unknown value shows an error dialog and leaves no
                            // updater assigned, so the reload and sort below are skipped.
                            case MonitoringViewType.Invalid:
                            default:
                                ErrorHandler.Show((int)CommonError.CMD_INTEGRITY_VIOLATION, Severity.Error, 
                                    DialogFormat.Default);
                                break;
                        }
                        if(m_ViewUpdater != null)
                        {
                            m_ViewUpdater.EnableControllerColumn = currentStatus;
                            // The new updater fills Nodes, and then the last sorted column is
                            // applied again so the sort order survives the switch.
                            m_ViewUpdater.ReloadView();
                            SortColumn(m_LastSortedColumn);
                        }
                    }
                    catch(Exception ex)
                    {
						// Errors during the switch are recorded through ErrorHandler rather than
						// shown in a dialog.
						ErrorHandler.SetStackTraceMessage("Error......" + ex.Message + System.Environment.NewLine + ex.StackTrace );
                    }

                    this.Cursor = cursor;
                }
            }
        }

        /// <summary>
        /// If the monitoring view changes to hierarchical Time, swap the Time and ID columns. Else revert.
        /// </summary>
        /// <param name="value"></param>
        private void SwapColumns(MonitoringViewType value)
        {
            string  temp = this.columnHeaderTime.Text;
            this.columnHeaderTime.Text = this.columnHeaderID.Text;
            this.columnHeaderID.Text = temp;
            // The ID column object comes first in Columns and shows the Time text in this mode. It
            // widens from 75 to 85 pixels and returns to 75 otherwise.
            if(value == MonitoringViewType.HierarchicalTime)
            {
                this.columnHeaderID.Width = 85;
            }
            else
            {
                this.columnHeaderID.Width = 75;            
            }
        }
        /// <summary>
        /// Clears every view check mark before the setter checks exactly one.
        /// </summary>
        private void InitToolStripsForViews()
        {
            this.toolStripMenuStaticMode.Checked = false;
            this.toolStripMenuNormal.Checked = false;
            this.toolStripMenuByMessageID.Checked = false;
            this.toolStripMenuByTime.Checked = false;
        }

        /// <summary>
        /// The chosen CSV path goes to the model. Cancelling the dialog loads nothing.
        /// </summary>
        private void OnLoadLogFile(object sender, System.EventArgs e)
        {
            OpenFileDialog   oFDlg = new OpenFileDialog();
            oFDlg.Title = "Open Log Data File";
            oFDlg.AddExtension = true;
            oFDlg.RestoreDirectory = true;
            oFDlg.Filter = "Log files (*.csv)|*.csv";

            if (System.Windows.Forms.DialogResult.OK == oFDlg.ShowDialog())
            {
                m_Model.LoadLogFile(oFDlg.FileName );
            }
        }

        private void OnSaveLogFile(object sender, System.EventArgs e)
        {
            // Saving happens only while monitoring is not running. Otherwise the click does
            // nothing.
            if(false == m_HostMonitoingOptionHandler.IsRunning)
            {
                SaveFileDialog oFDlg = new SaveFileDialog();
                oFDlg.AddExtension = true;
                oFDlg.DefaultExt = "csv";
                oFDlg.OverwritePrompt = true;
                oFDlg.RestoreDirectory = true;
                oFDlg.FileName = "LogDataFile1.csv";
                oFDlg.Filter = "CAN Logging files (*.csv)|*.csv";
                oFDlg.Title = "Save Log Data";

                if (DialogResult.OK == oFDlg.ShowDialog())
                {
                    Cursor cursor =  Cursor;
                    this.Cursor = Cursors.WaitCursor;
                    try
                    {
                        // Writes an array copied from the MonitorRing. Any exception becomes a
                        // non-blocking save-error dialog.
                        BusLogger.SaveMonitorData(oFDlg.FileName, 
                            m_HostMonitoingOptionHandler.MonitorRing.ToArray());
                    }
                    catch
                    {
                        ErrorHandler.ShowError(Convert.ToInt32(CommonError.SaveFileError),
                            DialogFormat.DialogNonBlocking);
                    }
                    this.Cursor = cursor ;
                }
            }
        }
        /// <summary>
        /// Read by SortColumn and SortIcon. OnMouseDown flips it on each header click.
        /// </summary>
        public SortDirection LastSortState
        {
            get
            {
                return m_LastSortDirection;
            }
            set
            {
                if ( value != m_LastSortDirection)
                {
                    m_LastSortDirection= value;
                }
            }
        }
        /// <summary>
        /// Only the XP style, when themes are available, draws headers through the theme API. Every
        /// other case uses a plain button look.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [Description("Overall look of control")]
        [Category("Behavior")]
        [Browsable(true)]
        public STControlStyles ControlStyle
        {
            get
            {
                return m_ControlStyle;
            }
            set
            {
                m_ControlStyle = value;
            }
        }

        public ColumnCollection Columns
        {
            get
            {
                return m_Columns;
            }
        }

        public TreeNodes Nodes
        {
            get
            {
                return m_Nodes;
            }
        }
        public int ItemHeight
        {
            get
            {
                return m_nItemHeight;
            }
            set
            {
                m_nItemHeight = value;
            }
        }

        [Browsable(false), Description("Are Themes Available")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected bool ThemesAvailable
        {
            get
            {
                return m_bThemesAvailable;
            }
        }

        /// <summary>
        /// Total number of displayed rows as reported by the updater: node header rows plus visible
        /// child rows. Scrolling and TotalRowHeight depend on it, and it needs an updater to exist.
        /// </summary>
        public int Count
        {
            get
            {
                return m_ViewUpdater.NodeCount + m_ViewUpdater.VisibleRowCount;
            }
        }

        /// <summary>
        /// Height in pixels of all rows. With 40 rows of 18 pixels it is 720, which RecalcScroll
        /// compares with the inner height to decide whether to show the vertical bar.
        /// </summary>
        protected int TotalRowHeight
        {
            get
            {
                return ItemHeight * Count;
            }
        }

        /// <summary>
        /// Counts whole rows only. A 170-pixel inner height with 18-pixel rows gives 9, and the
        /// partly visible tenth row is covered by the +1 in DrawRows and DrawGridLines.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), Description("Number of rows currently visible in inner rect.")]
        protected int VisibleRowsCount
        {
            get
            {
                return RowsInnerClientRect.Height / ItemHeight;  //Is Whole number division
            }
        }

        /// <summary>
        /// Fixed strip of HeaderHeight pixels across the full width of the control.
        /// </summary>
        [Description("The rectangle of the header inside parent control")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        protected Rectangle HeaderRect
        {
            get
            {
                return new Rectangle(0, 0, Width, HeaderHeight);
            }
        }

        /// <summary>
        /// Everything below the header, including the space the scroll bars take.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false), Description("The rectangle of the client inside parent control")]
        protected Rectangle RowsClientRect
        {
            get
            {
                int nTop;
                int nHeight;

                nTop = HeaderHeight;
                nHeight = Height - HeaderHeight;
                return new Rectangle(0, nTop, Width, nHeight);
            }
        }

        /// <summary>
        /// X starts at minus the horizontal scroll offset, so the columns slide left as the bar
        /// moves. The height covers only whole visible rows.
        /// </summary>
        [Description("Full Sized rectangle of all columns total width.")]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle RowsRect
        {
            get
            {
                return new Rectangle
                {
                    X = -hPanelScrollBar.Value,
                    Y = HeaderHeight,
                    Width = Columns.Width,
                    Height = VisibleRowsCount * ItemHeight
                };
            }
        }

        /// <summary>
        /// Subtracts the bars' InternalWidth and InternalHeight and clamps each size at zero. With
        /// 16-pixel bars, a 300x200 control gives 284 by 200 - 22 - 16 = 162.
        /// </summary>
        [Browsable(false), Description(
            "The inner rectangle of the client inside parent control taking scroll bars into account.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rectangle RowsInnerClientRect
        {
            get
            {
                var rect = RowsClientRect;

                rect.Width -= vPanelScrollBar.InternalWidth;
                rect.Height -= hPanelScrollBar.InternalHeight;

                if (rect.Width < 0) rect.Width = 0;
                if (rect.Height < 0) rect.Height = 0;
              
                return rect;
            }
        }


        /// <summary>
        /// Subscribes to the model's three events and to the option handler's stop event. With no
        /// model it does nothing, so the stop event is also tied to having a model.
        /// </summary>
        private void RegisterEvents()
        {
            if (null != m_Model)
            {
                m_Model.MoniterItemAddedEvent += new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                m_Model.MonitoringConfigurationProviderChangedEvent += new System.EventHandler
                    (this.OnMonitoringConfigurationProviderChangedEvent);
                m_Model.MonitoringStateChangedEvent += new System.EventHandler(this.OnMonitoringStateChangedEvent);
                this.m_HostMonitoingOptionHandler.StopMonitoringEvent+= new System.EventHandler(OnStopMonitoringEvent);
            }
        }

        /// <summary>
        /// Removes the same four handlers. It must run against the model that RegisterEvents used,
        /// which is why the setter calls it before replacing m_Model.
        /// </summary>
        private void UnRegisterEvents()
        {
            if (null != m_Model)
            {
                m_Model.MoniterItemAddedEvent -= new MoniterItemAddedEventHandler(OnMoniterItemAddedEvent);
                m_Model.MonitoringConfigurationProviderChangedEvent -= new System.EventHandler(
                    this.OnMonitoringConfigurationProviderChangedEvent);
                m_Model.MonitoringStateChangedEvent -= new System.EventHandler(this.OnMonitoringStateChangedEvent);
                this.m_HostMonitoingOptionHandler.StopMonitoringEvent-=new System.EventHandler(OnStopMonitoringEvent);
            }
        }

        /// <summary>
        /// Runs on the UI thread. When called from another thread it re-enters itself through
        /// Invoke, which blocks the caller until it finishes.
        /// </summary>
        private void OnMonitoringStateChangedEvent(object sender, System.EventArgs e)
        {
            if (!this.InvokeRequired)
            {
                // Load and Save are enabled only while the model is not started.
                this.toolStripMenuLoad.Enabled = (!this.m_Model.IsStarted);
                this.toolStripMenuSave.Enabled = this.toolStripMenuLoad.Enabled;

                if (this.m_Model.IsStarted)
                {
                    // Starting clears the updater's state before the option handler starts. The
                    // flag passed on tells the handler whether the monitor node itself had
                    // monitoring switched on.
                    m_ViewUpdater.Reset();
                    System.Boolean startedFromMonitorNode = false;
                    if( this.m_Model.MonitoringConfigurationProvider is Automation.Internal.IBnMonitor)
                    {
                        startedFromMonitorNode = ( this.m_Model.MonitoringConfigurationProvider as Automation.Internal.IBnMonitor).IsMonitoring;
                    }
                    m_HostMonitoingOptionHandler.Start(startedFromMonitorNode);                    
                }
                else
                {
                    m_HostMonitoingOptionHandler.Stop();
                }
            }
            else
            {
                EventHandler MonitoringStateChangedDelegate = new EventHandler(
                    this.OnMonitoringStateChangedEvent);
                this.Invoke(MonitoringStateChangedDelegate, new object[] { sender, e });
            }
        }
        /// <summary>
        /// Marshals to the UI thread like the other handlers, then switches off the cached
        /// monitor's IsMonitoring. Without a cached monitor it does nothing.
        /// </summary>
        private void OnStopMonitoringEvent(object sender, System.EventArgs e) 
		{
            if (!this.InvokeRequired)
            {
                if (null != this.m_Monitor)
                {
                    this.m_Monitor.IsMonitoring = false;
                }
            }
            else
            {
                EventHandler StopMonitoringDelegate = new EventHandler(
                    this.OnStopMonitoringEvent);
                this.Invoke(StopMonitoringDelegate, new object[] { sender, e });
            }
        }
        /// <summary>
        /// Decides whether the Controller column is shown. It is hidden when the provider is not an
        /// IBnMonitor, when the monitor's parent is an IBnController, or when the parent is a
        /// monitoring filter whose own parent is an IBnController.
        /// </summary>
        private void OnMonitoringConfigurationProviderChangedEvent(object sender, System.EventArgs e)
        {
            if (this.InvokeRequired==false)
            {
                bool  enableCntrlView =  false;

                IBnMonitoringConfigurationProvider provider = m_Model.MonitoringConfigurationProvider;

                if (provider is Automation.Internal.IBnMonitor)
                {
                    this.m_Monitor = provider as Automation.Internal.IBnMonitor;
                    // set the options for start/stop monitoring
                    this.m_HostMonitoingOptionHandler.HostMonitoringOptions = this.m_Monitor.HostMonitoringOptions;
                    // True unless the monitor's direct parent is a controller. The filter check
                    // below replaces this value when the parent is a filter.
                    enableCntrlView = !(this.m_Monitor.Parent is Automation.Internal.IBnController);
                    if (this.m_Monitor.Parent is Automation.Internal.IBnMonitoringFilter)
                    {
                        enableCntrlView = !((this.m_Monitor.Parent as Automation.Internal.IBnMonitoringFilter).Parent is Automation.Internal.IBnController);
                    }
                }
            
                if(!enableCntrlView)
                {
                    // Removed only if still present, since IndexOf returns -1 after an earlier
                    // removal. This handler does not add the column back.
                    if( -1!= Columns.IndexOf(columnHeaderContoller))
                    {
                        Columns.Remove(Columns.IndexOf (columnHeaderContoller)  );
                    }
                }
                // The updater keeps this flag, and the MonitoringView setter carries it over to
                // each new updater.
                m_ViewUpdater.EnableControllerColumn = enableCntrlView;

            }
            else
            {
                EventHandler MonitoringConfigurationProviderSetDelegate = new EventHandler(
                this.OnMonitoringConfigurationProviderChangedEvent);
                this.Invoke(MonitoringConfigurationProviderSetDelegate, new object[] { sender, e });
            }
        }

        /// <summary>
        /// Passes each new item's data straight to the updater. Unlike the other handlers it does
        /// not marshal through Invoke, and any exception is recorded and not passed back to the
        /// model.
        /// </summary>
        private void OnMoniterItemAddedEvent(object sender, MoniterItemAddedEventArgs args)
        {
            try
            {
                 m_ViewUpdater.UpdateView(args.MonitorItemData);
            }
            catch (Exception ex)
            {
                   ErrorHandler.SetStackTraceMessage( "Error.... while updating view" + ex.Message + System.Environment.NewLine + ex.StackTrace );
            }
        }

        /// <summary>
        /// Unsubscribes first so no model event reaches a view that is half disposed. It then
        /// releases the nodes, updater, option handler, theme handle, scroll bars and columns.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if ( disposing )
            {
                UnRegisterEvents();
                Nodes.Clear();
                m_Nodes = null;
                if (null != m_ViewUpdater)
                {
                    m_ViewUpdater.Dispose();
                    m_ViewUpdater = null;
                }

                if( null != m_HostMonitoingOptionHandler)
                {
                    m_HostMonitoingOptionHandler.Dispose();
                    m_HostMonitoingOptionHandler =null;
                }

                // The theme handle is closed only if AreThemesAvailable opened one.
                if ( m_hTheme != IntPtr.Zero)
                {
                    ThemeRoutines.CloseThemeData( m_hTheme );
                }

                // try to shutdown scrollbars safely
                if (hPanelScrollBar != null)
                {
                    hPanelScrollBar.Dispose();
                    hPanelScrollBar = null;
                }
                if (vPanelScrollBar != null)
                {
                    vPanelScrollBar.Dispose();
                    vPanelScrollBar = null;
                }


                if (null != m_Columns)
                {
                    m_Columns.Clear();
                    m_Columns = null;
                }
                 columnHeaderTime = null;
                 columnHeaderDeltaTime = null;
                 columnHeaderID = null;
                 columnHeaderName = null;
                 columnHeaderDir = null;
                 columnHeaderDLC = null;
                 columnHeaderData = null;
                 columnHeaderContoller = null;
               
                if (this.components != null) 
                {
                    this.components.Dispose();
                }
            }

            // notify base class
            base.Dispose( disposing );
        }

        //process KeyDown messages
        public override bool PreProcessMessage(ref Message msg)
        {
            // Return is swallowed. Navigation keys move the vertical scroll by rows. Other keys and
            // any other message go to the base class.
            if ( msg.Msg == WM_KEYDOWN )
            {
                // For WM_KEYDOWN, WParam carries the virtual-key code, which maps directly onto
                // Keys.
                Keys key = (Keys)(int)msg.WParam;

                if (key == Keys.Return)
                {
                    return true;
                }
                // Works in rows, because the vertical scroll Value is the index of the top visible
                // row.
                int newScroll = vPanelScrollBar.Value;

                if(key == Keys.Down)
                {
                    ++newScroll;
                }
                else if(key == Keys.Up)
                {
                    --newScroll;
                }
                else if(key == Keys.Next)
                {
                    newScroll += VisibleRowsCount;
                }
                else if(key == Keys.Prior)
                {
                    newScroll -= VisibleRowsCount;
                }
                else if(key == Keys.Home)
                {
                    newScroll = 0;
                }
                else if(key == Keys.End)
                {
                    // End puts the last row at the bottom. With Count 100 and 20 visible rows, the
                    // top row becomes 80.
                    newScroll = Count - VisibleRowsCount;
                }
                else 
                {
                    return base.PreProcessMessage(ref msg);
                }

                // Clamps the target into 0..Count - VisibleRowsCount. Next from 75 with 20 visible
                // and Count 100 gives 95, which is clipped to 80. When Count is below
                // VisibleRowsCount the upper bound is negative, and the lower clamp then makes the
                // result 0.
                if(newScroll > Count - VisibleRowsCount)
                {
                    newScroll = Count - VisibleRowsCount;
                }
                
				if(newScroll < 0)
				{
                    newScroll = 0;
				}
                if(vPanelScrollBar.Value != newScroll)
				{
				    // Maximum is updated from the current Count before Value is assigned, so a
				    // value computed from Count fits the range.
				    vPanelScrollBar.InternalMaximum = Count -1;
                    vPanelScrollBar.Value = newScroll;
					Invalidate();
				}
                // Navigation keys are consumed even when the position did not change.
                return true;
            }

            
            return base.PreProcessMessage(ref msg);
        }   

        /// <summary>
        /// Classifies a mouse point into a region and a state. It also returns the column index
        /// and, for row hits, the node index and the offsets inside the cell. All out values start
        /// at zero, None and NonClient.
        /// </summary>
        private void InterpretCoords( int nScreenX, int nScreenY, out ListRegion listRegion, 
            out int nCellX, out int nCellY, out int nItem, out int nColumn, out ListState nState )
        {
            int nTreeXOffset;
            int nIndex;


            nColumn = 0;
            nItem = 0;
            nCellX = 0;
            nCellY = 0;
            nState = ListState.None;
            listRegion = ListRegion.NonClient;
            STColumn column;

            // The column hit test runs for any point above the bottom of the rows area, not only
            // the header. So a press near a column edge inside the rows can also start a resize.
            if (nScreenY < RowsInnerClientRect.Bottom)
            {
                //Which column did they hit -  HEADER
                nTreeXOffset = -hPanelScrollBar.Value;

                for ( nColumn=0; nColumn<Columns.Count; nColumn++ )
                {
                    //Get column
                    column = Columns[nColumn];
                    //Calculate cell left border
                    nCellX = nScreenX - nTreeXOffset;
                    //Are we in cell area?
                    if ((nScreenX > nTreeXOffset) && (nScreenX < (nTreeXOffset + column.Width - RESIZE_ARROW_PADDING)))
                    {
                        // The cell area runs from the column's left edge to 3 pixels short of its
                        // right edge. With no scroll and ID 75 pixels wide, x = 10 selects column
                        // 0.
                        nState = ListState.ColumnSelect;
                        break;
                    }
                    else if ( (nScreenX >= nTreeXOffset + column.Width - RESIZE_ARROW_PADDING) && 
                        (nScreenX <= nTreeXOffset + column.Width + RESIZE_ARROW_PADDING) )// are we in resize area?
                    {
                        // The resize zone is 3 pixels either side of a right edge, so x = 74 hits
                        // column 0's zone of 72..78. The zone is passed over when the next column
                        // has zero width, so that zero-width column, which shares the edge, is the
                        // one picked up and can be dragged open again.
                        if (nColumn+1 == Columns.Count || Columns[nColumn+1].Width != MINIMUM_COLUMN_SIZE)//can't skip zero size column
                        {
                            nState = ListState.ColumnResizing;
                            return;
                        }
                    }
                    nTreeXOffset += column.Width;
                }
            }
            if (nScreenY >= RowsInnerClientRect.Y)
            {
                if (nScreenY < RowsInnerClientRect.Bottom)
                {
                    listRegion = ListRegion.Client;
                    bool isRowRoot = false;
                    // The row on screen plus the top scroll row gives the absolute display row. A
                    // point 40 pixels below the rows top, with 18-pixel rows and scroll 10, gives
                    // 2 + 10 = 12.
                    int rowIndex =(nScreenY - RowsInnerClientRect.Y ) / ItemHeight + vPanelScrollBar.Value;  
                    int treeRowIndex = -1;
                    // nItem becomes the index of the node that owns that row. The return value
                    // tells whether the row is the node's own header row.
                    isRowRoot = GetItemNumberFromRowNumber(rowIndex, ref nItem, ref treeRowIndex);
                    // Offset inside the row, which is 40 % 18 = 4 in the example above.
                    nCellY = ( nScreenY - RowsInnerClientRect.Y ) % ItemHeight;

                    // Points below the last row are treated as outside the list.
                    if ( (nItem >= Count ) || (nItem  > vPanelScrollBar.Value + VisibleRowsCount ))
                    {
                        nState = ListState.None;
                        listRegion= ListRegion.NonClient;
                        return;
                    }
                    
                    nState = ListState.Selecting;

                    // This loop keeps the column that the header test found. A point to the right
                    // of every column leaves nColumn equal to Columns.Count.
                    for ( nIndex=0; nIndex< Columns.Count; nIndex++ )
                    {
                        if ( nIndex >= nColumn )
                        {
                            nColumn = nIndex;
                            // Only a node header row in column 0, with screen x between 7 and 11,
                            // counts as the plus/minus glyph.
                            if ( (isRowRoot) && (0 == nColumn) && (nScreenX >= 7) && (nScreenX <= 11) )
                            {
                                listRegion = ListRegion.PlusMinus;
                            }
                            return;
                        }
                    }
                    return;
                }
            }
            // Reached for points above the rows area. Inside the 22-pixel header strip the region
            // is Header.
            if (nScreenY >= HeaderRect.Y)
            {
                if (nScreenY < HeaderRect.Bottom)
                {
                    listRegion= ListRegion.Header;
                }
            }
        }

        /// <summary>
        /// Walks the nodes, counting one row per node plus its child rows when it is expanded,
        /// until the requested display row is reached. treeNodeIndex is advanced from the caller's
        /// value, so callers pass 0. Example: node A is expanded with 3 rows and node B is
        /// collapsed. Row 4 passes A (rows 0 to 3), moves the index to 1, and returns true with
        /// treeRowIndex -1 for B's header. A row past all nodes returns false after every node has
        /// been walked.
        /// </summary>
        private bool GetItemNumberFromRowNumber(int startRowNumber, ref int treeNodeIndex, ref int treeRowIndex)
        {
            int currentRowIndex = 0;
            int totalNodes = Nodes.Count;
            bool isRootNode = false;
            for(int index = 0; index< totalNodes ; index++)
            {
                if(startRowNumber == currentRowIndex)
                {
                    treeRowIndex = -1;
                    return true;
                }
                TreeNode treeNode = Nodes[index];
                if (null != treeNode)
                {
                    if (treeNode.IsExpanded)
                    {
                        currentRowIndex += (treeNode.TreeRows.Count + 1);
                    }
                    else
                    {
                        currentRowIndex++ ;
                    }
                    // Overshooting means the row is a child of this node. The count is stepped
                    // back to the node's first child row to compute treeRowIndex, and the index
                    // stays on this node.
                    if (currentRowIndex > startRowNumber)
                    {
                        currentRowIndex -= treeNode.TreeRows.Count;
                        treeRowIndex = startRowNumber - currentRowIndex + 1;
                        isRootNode = false;
                        break;
                    }

                    treeNodeIndex = treeNodeIndex + 1;
                }
            }
            return isRootNode;
        }

        /// <summary>
        /// Screen left edge of a column: the widths of all earlier columns minus the horizontal
        /// scroll. With no scroll, and ID 75 and DeltaTime 70 pixels wide, column 2 starts at 145.
        /// Indexes out of range give 0.
        /// </summary>
        private int GetColumnScreenX( int nColumn )
        {
            int nTreeXOffset;
            int i;


            if ( nColumn >= Columns.Count )
            {
                return 0;
            }
            nTreeXOffset = -hPanelScrollBar.Value;
            i = 0;
            foreach ( STColumn column in Columns )
            {
                //Get column
                if ( i >= nColumn )
                {
                    return nTreeXOffset;
                }
                i++;
                nTreeXOffset += column.Width;
            }

            return 0;
        }
        /// <summary>
        /// Returns true only when visual styles are active and this call opened the HEADER theme
        /// handle. A call made while the handle is already open returns false. Exceptions are
        /// recorded and give false.
        /// </summary>
        protected bool AreThemesAvailable()
        {
            try
            {
                if (ThemeRoutines.IsThemeActive() == 1)
                {
                    if (m_hTheme == IntPtr.Zero)
                    {
                        m_hTheme = ThemeRoutines.OpenThemeData(m_hTheme, "HEADER");

                        return true ;
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorHandler.SetStackTraceMessage("Error......" + ex.Message + System.Environment.NewLine + ex.StackTrace );
            }
            return false;
        }

        protected override void OnResize( EventArgs e )
        {
            base.OnResize( e );

            //force a paint to ensure scrollbars get calculated correctly
            Invalidate();
        }

        /// <summary>
        /// Runs on the UI thread, calling itself through Invoke from other threads. Node-level
        /// sorts reorder Nodes; other sorts reorder each node's child rows. Sorting holds the
        /// MonitorRing lock, so it does not overlap other code that locks the same ring.
        /// </summary>
        private void SortColumn( ColumnName columnToSort )
        {
            if(InvokeRequired )
            {
                SortColumnDelegate asyncDelegate =
                    new SortColumnDelegate(this.SortColumn);
                this.Invoke(asyncDelegate, new Object[] { columnToSort });
            }
            else
            {
                // The Controller column is never sorted and does not become the last sorted
                // column, but the view still repaints.
                if(columnToSort != ColumnName.Controller)
                {
                    lock( m_HostMonitoingOptionHandler.MonitorRing )
                    {
                        if ( IsNodeLevelSort(columnToSort))
                        {
                            m_Nodes.Sort( columnToSort, LastSortState, MonitoringConfigurationProvider);
                        }
                        else
                        {
                            foreach(TreeNode node in m_Nodes )
                            {
                                node.TreeRows.Sort(columnToSort, LastSortState, MonitoringConfigurationProvider);
                            }

                        }
                        m_LastSortedColumn = columnToSort;
                    }
                }
                Invalidate();
            }
        }

        public ColumnName  LastSortedColumn
        {
            get
            {
                return m_LastSortedColumn;
            }
            set
            {
                m_LastSortedColumn = value;
            }
        }

        /// <summary>
        /// The scroll bars are recalculated first because header and row drawing read their values
        /// and visibility. Each part is then clipped to its own rectangle.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            RecalcScroll();

            //Paint the header
            e.Graphics.SetClip(HeaderRect);
            DrawHeader( e.Graphics, new Size( HeaderRect.Width, HeaderRect.Height ) );

            //Paint rows
            e.Graphics.SetClip(RowsInnerClientRect);
            DrawRows(e.Graphics);
            e.Graphics.SetClip(ClientRectangle);

            //notify base class
            base.OnPaint( e );
        }

        /// <summary>
        /// Draws the expand glyph only for nodes with child rows, using image 1 when expanded and
        /// image 0 when collapsed. It then draws dotted connector lines from the icon's centre, one
        /// row height down and 15 pixels across.
        /// </summary>
        private void DrawPlusMinus( Graphics g, Point p, TreeNode item )
        {
            HatchBrush hatchbrush = new HatchBrush( HatchStyle.Percent50, Color.DarkGray, Color.White );
            Pen pen = new Pen( hatchbrush );
            Point start = new Point( p.X + SystemInformation.SmallIconSize.Width/2, p.Y + SystemInformation.SmallIconSize.Height/2 );
            Point end ;

            if (item.TreeRows.Count > 0)
            {
                ImageAttributes imageAttributes = new ImageAttributes();

                imageAttributes.SetColorKey(Color.Transparent, Color.Transparent);

                //draw -/+
                g.DrawImage( this.plusMinusImageList.Images[ ( item.IsExpanded ? 1 : 0 ) ] ,new Rectangle(p, SystemInformation.SmallIconSize ), 0, 0, SystemInformation.SmallIconSize.Width, SystemInformation.SmallIconSize.Height, GraphicsUnit.Pixel, imageAttributes ) ;

                imageAttributes.Dispose();

            }
            //draw line down
            end = new Point ( start.X, start.Y+ this.m_nItemHeight );
            g.DrawLine( pen, start, end );
            //draw line across
            end = new Point ( start.X+15, start.Y );
            g.DrawLine( pen, start, end );
            pen.Dispose();
            hatchbrush.Dispose();
        }

        /// <summary>
        /// Columns fully left of the view are skipped, but their widths still advance the position.
        /// Drawing stops at the first column that starts past the right edge, and zero-width
        /// columns are not drawn.
        /// </summary>
        private void DrawHeader( Graphics graphicHeader, Size sizeHeader )
        {
            int nSubItemLeft;
            int nLeftBorderOffset;


            //Paint the header 
            graphicHeader.FillRectangle( SystemBrushes.Control, HeaderRect );

            nSubItemLeft = -hPanelScrollBar.Value + HeaderRect.X;
            nLeftBorderOffset = 0;
            foreach ( STColumn column in Columns )
            {
                if ( nSubItemLeft + column.Width < 0 )
                {
                    nSubItemLeft += column.Width;
                    continue;
                }
                if ( nSubItemLeft > HeaderRect.Right )
                {
                    return;
                }
                if (column.Width > MINIMUM_COLUMN_SIZE)
                {
                    DrawColumnHeader( graphicHeader, new Rectangle( nSubItemLeft + nLeftBorderOffset,
                        HeaderRect.Y, column.Width + 2 - nLeftBorderOffset, HeaderHeight ), column );
                    // After the first drawn header, each later one starts 2 pixels right of its
                    // edge at its plain width. So each header begins exactly where the previous
                    // one, drawn 2 pixels wider, ends.
                    if (nLeftBorderOffset == MINIMUM_COLUMN_SIZE)
                    {
                        nLeftBorderOffset = 2;
                    }
                }
                nSubItemLeft = nSubItemLeft + column.Width ;
            }
            return;
        }

        /// <summary>
        /// Draws the background with the theme or a button look, then the header text. The sort
        /// arrow is placed 3 pixels after the measured text width at 10 by 10 pixels, and any error
        /// while drawing it is ignored.
        /// </summary>
        public virtual void DrawColumnHeader(Graphics graphicsColumn, Rectangle rectColumn, STColumn column)
        {
            if (ControlStyle == STControlStyles.XP && ThemesAvailable)
            {
                // Theme drawing needs a device context, which is released before the text is drawn
                // through Graphics again.
                IntPtr hdc = graphicsColumn.GetHdc();
                RECT rect, clipRect;

                rect = new RECT(rectColumn.X, rectColumn.Y, rectColumn.Right, rectColumn.Bottom);
                clipRect = new RECT(rectColumn.X, rectColumn.Y, rectColumn.Right, rectColumn.Bottom);

                ThemeRoutines.DrawThemeBackground(m_hTheme, hdc, 1, 1, ref rect, ref clipRect);
                graphicsColumn.ReleaseHdc(hdc);
            }
            else
            {
                ControlPaint.DrawButton(graphicsColumn, rectColumn, ButtonState.Normal);
            }

            float xOffset = DrawCellText(graphicsColumn, rectColumn, column.Text, this.ForeColor, this.Font);

            try
            {
                if (IsSortIconRequired(column))
                {
                    graphicsColumn.DrawIcon(SortIcon, new Rectangle(rectColumn.X + System.Convert.ToInt32(xOffset, System.Globalization.NumberFormatInfo.InvariantInfo) + ICON_OFFSET_X, rectColumn.Y + ICON_OFFSET_Y, ICON_WIDTH, ICON_HEIGHT));
                }
            }
            catch
            {
                // do nothing
            }

        }

        /// <summary>
        /// The arrow follows the header text, not the column object. After SwapColumns it therefore
        /// marks whichever header now reads the sorted name.
        /// </summary>
        private bool IsSortIconRequired(STColumn column)
        {
            return ((column.Text == m_LastSortedColumn.ToString())
                    && !(m_Nodes.Count < 0));
        }
        /// <summary>
        /// Up arrow for Ascending, down arrow for any other direction.
        /// </summary>
        private Icon SortIcon
        {
            get
            {
                if (SortDirection.Ascending == LastSortState)
                {
                    return GUIResrc.ArrowUp;
                }
                return GUIResrc.ArrowDown;
            }
        }

        /// <summary>
        /// Fills the background and finds the node that holds the top scroll row. It then draws
        /// node rows, plus child rows of expanded nodes, until VisibleRowsCount + 1 rows are done;
        /// the extra row covers a partly visible bottom row.
        /// </summary>
        public virtual void DrawRows(Graphics graphicsRows)
        {
            {
                //Draw background
                using (var brush = new SolidBrush(BackColor)) {
                    graphicsRows.FillRectangle(brush, RowsClientRect);
                }
            }
            int nTopIndex;

            // Without a vertical bar everything fits, so drawing starts at row 0.
            if (vPanelScrollBar.Visible)
            {
                nTopIndex = vPanelScrollBar.Value;
            }
            else
            {
                nTopIndex = 0;
            }

            Rectangle rectRow= RowsRect;

            rectRow.Height = ItemHeight;

            int nItems = VisibleRowsCount+1;
            int nTreeNodeIndex = 0;
            int nTreeRowIndex = -1;
            // When the top row is a child row, nTreeRowIndex says where in that node's children to
            // start. It applies only to the first node and is reset to -1 after it.
            GetItemNumberFromRowNumber( nTopIndex, ref nTreeNodeIndex, ref nTreeRowIndex );
            int rowsDrawn = 0;
            for (int nIndex=0; nIndex<nItems  && (nIndex + nTreeNodeIndex) < Nodes.Count; nIndex++)
            {
                TreeNode treeNode = Nodes[nIndex + nTreeNodeIndex];

                if (null != treeNode)
                {
                    // The updater refreshes each node just before it is drawn, and the node's
                    // colour is reused for its child rows.
                    m_ViewUpdater.UpdateItem(treeNode);

                    Color color = m_ViewUpdater.GetItemForeColour(treeNode.MonitorData);

                    DrawTreeNodeRow( graphicsRows, rectRow, treeNode, (nIndex + nTreeNodeIndex), color );

                    rectRow.Y += ItemHeight;
                    ++rowsDrawn;

                    if (treeNode.IsExpanded)
                    {
                        if (-1 == nTreeRowIndex) //  no row number
                        {
                            // Child drawing stops when the visible row budget, counted from this
                            // node's position, is used up.
                            for (int treeRowIndex = 0; ((nIndex + treeRowIndex + 1) < nItems) && (treeRowIndex < treeNode.TreeRows.Count); treeRowIndex++)
                            {
                                TreeRow treeRow = treeNode.TreeRows[treeRowIndex];
                                if (null != treeRow)
                                {
                                    this.m_ViewUpdater.UpdateItem(treeRow);

                                    this.DrawRow(graphicsRows, rectRow, treeRow, (treeRowIndex + nIndex + nTreeNodeIndex + 1), color);
                                    rectRow.Y += ItemHeight;
                                }
                                ++rowsDrawn;
                            }
                        }
                        else
                        {
                            for (int treeRowIndex = nTreeRowIndex; ((nIndex + (treeRowIndex - nTreeRowIndex) + 1) <= nItems)
                                && treeRowIndex < treeNode.TreeRows.Count; ++treeRowIndex)
                            {
                                TreeRow treeRow = treeNode.TreeRows[treeRowIndex];
                                if (null != treeRow)
                                {
                                    this.m_ViewUpdater.UpdateItem(treeRow);
                                    this.DrawRow(graphicsRows, rectRow, treeRow, (treeRowIndex + nIndex + nTreeNodeIndex + 1), color);
                                    rectRow.Y += ItemHeight;
                                }
                                ++rowsDrawn;
                            }
                        }
                        nTreeRowIndex = -1;
                    }

                    if (rowsDrawn >= nItems)
                    {
                        break;
                    }
                }
            }


            // Grid lines are drawn last so they lie over the row contents.
            DrawGridLines( graphicsRows, RowsInnerClientRect );
        }

        //This subroutine will erase previous line 
        //within the bounds of the rect passed and sets a new line item based on
        //listview_item
        public virtual void DrawRow( Graphics graphicsRow, Rectangle rectRow, TreeRow item, int nItemIndex,
            Color foreColor )
        {
            // draw two lines each for subrows
            HatchBrush hatchbrush = new HatchBrush( HatchStyle.Percent50, Color.DarkGray, Color.White );
            Pen pen = new Pen( hatchbrush );
            Point start = new Point( rectRow.X + SystemInformation.SmallIconSize.Width/2, rectRow.Y + SystemInformation.SmallIconSize.Height/2 );
            Point end = new Point( start.X, rectRow.Y + SystemInformation.SmallIconSize.Height * 2 );
            graphicsRow.DrawLine( pen, start, end );

            // A second vertical segment, 10 pixels to the right, runs from half an icon above the
            // row down to the row's middle. It then turns 15 pixels right, forming the elbow to
            // the child row.
            start = new Point( rectRow.X + SystemInformation.SmallIconSize.Width/2 + 10, rectRow.Y - SystemInformation.SmallIconSize.Height/2 );
            end = new Point( start.X, rectRow.Y + SystemInformation.SmallIconSize.Height/2 );

            graphicsRow.DrawLine( pen, start, end );

            start = end;
            end = new Point( start.X + 15, start.Y );

            graphicsRow.DrawLine( pen, start, end );
            pen.Dispose();
            hatchbrush.Dispose();

            // Cells[i] is drawn in column i + 1, because column 0 holds the tree lines and node
            // text. Cells scrolled fully out of either side are skipped. With ID 75 pixels wide
            // and no scroll, Cells[0] starts at x 75 in the DeltaTime column.
            int nSubItemLeft = -hPanelScrollBar.Value;
            for (int i=0; i<Columns.Count-1; i++)
            {
                nSubItemLeft += Columns[i].Width;
                Rectangle rectTest = new Rectangle( nSubItemLeft, rectRow.Y, Columns[i+1].Width, rectRow.Height );

                if ( rectTest.Right < 0 )
                {
                    continue;
                }
                if ( rectTest.Left > RowsInnerClientRect.Right )
                {
                    continue;
                }
                DrawSubItem( graphicsRow, rectTest, item, item.Cells[i], i+1, foreColor );
            }

        }

        /// <summary>
        /// Same cell layout as DrawRow without the connector lines. It draws the data cells of a
        /// node's own row.
        /// </summary>
        protected void DrawRowSubItem(Graphics graphicsRow, Rectangle rectRow, TreeRow item, Color foreColor)
        {
            int nSubItemLeft = -hPanelScrollBar.Value;
            for (int i = 0; i < Columns.Count - 1; i++)
            {
                nSubItemLeft += Columns[i].Width;
                Rectangle rectTest = new Rectangle(nSubItemLeft, rectRow.Y, Columns[i + 1].Width, rectRow.Height);

                if (rectTest.Right < 0)
                {
                    continue;
                }
                if (rectTest.Left > RowsInnerClientRect.Right)
                {
                    continue;
                }
                DrawSubItem(graphicsRow, rectTest, item, item.Cells[i], i + 1, foreColor);
            }

        }

        /// <summary>
        /// A node row is its glyph and text in column 0, followed by the cells of its Row in the
        /// remaining columns.
        /// </summary>
        private void DrawTreeNodeRow(Graphics graphicsRow, Rectangle rectRow, TreeNode item, int itemIndex, Color foreColor)
        {
            DrawRow(graphicsRow, rectRow, item, itemIndex, foreColor);
            DrawRowSubItem(graphicsRow, rectRow, item.Row, foreColor);
        }
        /// <summary>
        /// Node text starts 25 pixels in, clear of the glyph, with Columns[0].Width - 20 as its
        /// box. Nothing is drawn when that box is scrolled out of view.
        /// </summary>
        private void DrawRow(Graphics graphicsRow, Rectangle rectRow, TreeNode item, int nItemIndex,
            Color foreColor)
        {
            DrawPlusMinus(graphicsRow, new Point(rectRow.Left, rectRow.Top), item);

            int nSubItemLeft = -hPanelScrollBar.Value;


            Rectangle rectPath = new Rectangle(nSubItemLeft + 25, rectRow.Y, Columns[0].Width - 20, rectRow.Height);

            if (rectPath.Right < 0)
            {
                return;
            }
            if (rectPath.Left > RowsInnerClientRect.Right)
            {
                return;
            }
            DrawCellText(graphicsRow, rectPath, item.Text, foreColor, this.Font);
         
        }

        /// <summary>
        /// Cells in the Data column use the fixed-pitch font, and all other cells use the control
        /// font.
        /// </summary>
        public virtual void DrawSubItem( Graphics graphicsSubItem, Rectangle rectSubItem, TreeRow item, TreeCell subItem,
            int nColumn, Color foreColor )
        {
            //Draw subitem text
            if (nColumn == DataColumnIndex)
			{
				this.DrawCellText(graphicsSubItem, rectSubItem, subItem.Text, foreColor, m_DataColumnFont);
			}
			else
			{
                this.DrawCellText(graphicsSubItem, rectSubItem, subItem.Text, foreColor, this.Font);
            }   
        }

        /// <summary>
        /// Text is inset 4 pixels and cut with STStringHelpers.TruncateString when it is wider than
        /// the cell minus 4. The return value is the width measured before truncation, which
        /// DrawColumnHeader uses to place the sort arrow.
        /// </summary>
        private float DrawCellText( Graphics graphicsCell, Rectangle rectCell, string strCellText, Color textColor, Font textFont )
        {
            int width = rectCell.Width - CellPaddingSize * 2;
            SolidBrush brush = new System.Drawing.SolidBrush( textColor );
            StringFormat strFormat = new System.Drawing.StringFormat();
            strFormat.FormatFlags= StringFormatFlags.NoWrap;

            SizeF size = graphicsCell.MeasureString( strCellText, textFont, new Point(2,2), strFormat );
            if(size.Width > width)
            {
                strCellText = STStringHelpers.TruncateString( strCellText, width, graphicsCell, textFont);
            }
            graphicsCell.DrawString( strCellText, textFont, brush, rectCell.X + CellPaddingSize * 2, rectCell.Y + CellPaddingSize * 2, strFormat );
            brush.Dispose();
            strFormat.Dispose();

			return size.Width;

        }

        public virtual void DrawGridLines( Graphics rowsDC, Rectangle rect )
        {
            /* this code is only compatiable if all rows are the same height */
            int nItems;
            int i;
            int nYLocation = rect.Y;
            Pen pen = new Pen( Color.LightGray );
            pen.DashStyle = DashStyle.Solid;

            // One horizontal line per row boundary, VisibleRowsCount + 1 of them, starting one row
            // below the top.
            nItems = VisibleRowsCount+1;

            for ( i=0; i<nItems; i++ )
            {
                nYLocation += ItemHeight;
                rowsDC.DrawLine( pen, 0, nYLocation, rect.Width, nYLocation );
            }


            // Vertical lines sit 1 pixel right of each column's right edge, shifted by the
            // horizontal scroll.
            int nSubItemLeft = -hPanelScrollBar.Value;

            foreach ( STColumn column in Columns )
            {

                nSubItemLeft += column.Width;

                rowsDC.DrawLine( pen, nSubItemLeft + 1, rect.Y, nSubItemLeft + 1, rect.Bottom );

            }
            pen.Dispose();
        }

        private void OnScroll( object sender, ScrollEventArgs e )
        {
            //repaint and let recalc do the work for us
            Invalidate();
        }

        /// <summary>
        /// Only whole notches count: Delta 120 with 3 lines per notch moves 3 rows up, and Delta 60
        /// moves none. The result is clamped to Minimum..Maximum - LargeChange + 1, which is 80
        /// with Maximum 99 and LargeChange 20. A setting of zero or fewer lines leaves the wheel to
        /// the base class.
        /// </summary>
        protected override void OnMouseWheel( MouseEventArgs e )
        {
            if ( SystemInformation.MouseWheelScrollLines <= 0 )
            {
                base.OnMouseWheel( e );
                return;
            }

            int nItems = e.Delta / 120 * SystemInformation.MouseWheelScrollLines;
            int nNewScroll = vPanelScrollBar.Value - nItems;


            //Stay in range
            vPanelScrollBar.Value = Math.Max(vPanelScrollBar.Minimum, Math.Min(vPanelScrollBar.Maximum - vPanelScrollBar.LargeChange + 1, nNewScroll));
            
            Invalidate();

            base.OnMouseWheel( e );
        }

        /// <summary>
        /// Shows or hides each bar by comparing the total column width and TotalRowHeight with the
        /// inner rows area. It repeats while any visibility changed, for at most five passes, and
        /// every change resets that bar to 0. It then places the visible bars along the inner
        /// rectangle and sets their ranges.
        /// </summary>
        private void RecalcScroll()
        {
            int nIteration = 0;
            bool bRetry;
            do
            {
                bRetry = false;

                if ( hPanelScrollBar.Visible == false )
                {
                    if ( Columns.Width > RowsInnerClientRect.Width  )
                    {
                        hPanelScrollBar.InternalVisible = true;
                        hPanelScrollBar.Value = 0;
                        bRetry = true;
                    }
                }
                if ( hPanelScrollBar.Visible == true )
                {
                    if ( Columns.Width <= RowsInnerClientRect.Width )
                    {
                        hPanelScrollBar.InternalVisible = false;
                        hPanelScrollBar.Value = 0;
                        bRetry = true;
                    }
                }
                if ( vPanelScrollBar.Visible == false )
                {
                    if ( TotalRowHeight > RowsInnerClientRect.Height )
                    {
                        vPanelScrollBar.InternalVisible = true;
                        vPanelScrollBar.Value = 0;
                        bRetry = true;
                    }
                }
                if ( vPanelScrollBar.Visible == true )
                {
                    if ( TotalRowHeight <= RowsInnerClientRect.Height )
                    {
                        vPanelScrollBar.InternalVisible = false;
                        vPanelScrollBar.Value = 0;
                        bRetry = true;
                    }
                }
            } while ( ++nIteration <= 4 && bRetry != false );

            Rectangle rect = RowsInnerClientRect;
            int nVisibleRows = VisibleRowsCount;
            int nTotalRows = Count;

            if ( vPanelScrollBar.Visible == true )
            {
                vPanelScrollBar.InternalTop = rect.Y;
                vPanelScrollBar.InternalLeft = rect.Right;
                vPanelScrollBar.InternalHeight = rect.Height;
                vPanelScrollBar.InternalLargeChange = nVisibleRows;
                // The vertical range is in rows: Maximum is Count - 1 and LargeChange is one page.
                // With 50 rows, 20 visible and Value 40, Value is pulled back to 30.
                vPanelScrollBar.InternalMaximum = nTotalRows - 1;

                // check if scrollbar out of range after resize - move to end
                if ( vPanelScrollBar.Value + nVisibleRows > nTotalRows)
                {
                    vPanelScrollBar.Value = nTotalRows - nVisibleRows;
                }
            }
            if ( hPanelScrollBar.Visible == true )
            {
                hPanelScrollBar.InternalLeft = rect.Left;
                hPanelScrollBar.InternalTop = rect.Bottom;
                hPanelScrollBar.InternalWidth = rect.Width;
                // The horizontal range is in pixels: one page is the inner width, and Maximum is
                // the total column width.
                hPanelScrollBar.InternalLargeChange = rect.Width;
                hPanelScrollBar.InternalMaximum = Columns.Width;

                // check if scrollbar out of range after resize - move to end
                if (hPanelScrollBar.Value + hPanelScrollBar.LargeChange > hPanelScrollBar.Maximum)
                {
                    hPanelScrollBar.Value = hPanelScrollBar.Maximum - hPanelScrollBar.LargeChange;
                }
            }
        }

        /// <summary>
        /// While resizing, the column width follows the mouse. An anchor at 75 with the mouse at
        /// 160 gives 85. Moving left of the anchor gives 0, a width DrawHeader then skips.
        /// </summary>
        protected override void OnMouseMove( MouseEventArgs e )
        {
            try
            {
                if ( ListState.ColumnResizing == m_nState )
                {
                    Cursor.Current = Cursors.VSplit;

                    int nWidth = e.X - m_pointColumnResizeAnchor.X;
                    if (nWidth <= 0)
                    {
                        nWidth = 0;
                    }
                    STColumn column;

                    column = Columns[m_nResizeColumnNumber];
                    column.Width = nWidth;

                    Invalidate();
                    base.OnMouseMove ( e );//notify base class
                    return;
                }
            }
            catch(Exception ex)
            {
            	ErrorHandler.SetStackTraceMessage ("Error....." + ex.Message + System.Environment.NewLine + ex.StackTrace );
            }
            base.OnMouseMove( e );//notify base class
        }

        /// <summary>
        /// Uses InterpretCoords to choose between toggling a glyph, sorting by a header and
        /// starting a column resize.
        /// </summary>
        protected override void OnMouseDown( MouseEventArgs e )
        {
            int nItem = 0;
            int nColumn = 0;
            int nCellX = 0;
            int nCellY = 0;
            ListRegion listRegion;
            ListState nState = ListState.None;
            InterpretCoords( e.X, e.Y, out listRegion, out nCellX, out nCellY, out nItem, out nColumn, out nState );

            if ( ListRegion.PlusMinus == listRegion )
            {
                //change state to opened or closed
                TreeNode item = Nodes[nItem];
                if ( null != item)
                {
                    item.IsExpanded= !item.IsExpanded;
                    if (null != RowExapnadedEvent)
                    {
                        RowExapnadedEvent(item);
                    }
                    //recalc scroll bars
                    Invalidate();
                }
            }

            // Each header click flips the direction first and then sorts by the name the header
            // shows, so clicking twice reverses the order.
            if ( ListState.ColumnSelect == nState )
            {


                // check for sorting option
                if ( LastSortState == SortDirection.Descending )
                {
                    LastSortState = SortDirection.Ascending;
                }
                else if ( SortDirection.Ascending == LastSortState)
                {
                    LastSortState = SortDirection.Descending;
                }

                Cursor.Current = Cursors.WaitCursor;
                // GetColumnName turns the header text back into a ColumnName.
                SortColumn( GetColumnName( nColumn ) );
                m_nState = ListState.None;
                base.OnMouseDown( e );
                Cursor.Current = Cursors.Arrow;
                return;
           }

            // The press records the column's left edge and index. OnMouseMove uses them until
            // OnMouseUp resets the state.
            if ( ListState.ColumnResizing == nState )
            {
                Cursor.Current = Cursors.VSplit;
                m_nState = ListState.ColumnResizing;
                m_pointColumnResizeAnchor = new Point( GetColumnScreenX( nColumn ), e.Y );
                m_nResizeColumnNumber = nColumn;
                base.OnMouseDown( e );
                return;
            }

            base.OnMouseDown( e );
        }

        /// <summary>
        /// Any release ends a column resize.
        /// </summary>
        protected override void OnMouseUp( MouseEventArgs e )
        {
            m_nState = ListState.None;
            base.OnMouseUp ( e );
        }

        /// <summary>
        /// FloatingNormal and Static always sort at node level. The hierarchical views sort nodes
        /// only by the column they are grouped on (Time or ID), and otherwise sort the child rows.
        /// </summary>
        private bool IsNodeLevelSort( ColumnName columnToSort )
        {
            if ( ( MonitoringViewType.FloatingNormal == MonitoringView )
               || ( MonitoringViewType.Static == MonitoringView ) )
            {
                return true;
            }

            if ( ( MonitoringViewType.HierarchicalTime == MonitoringView)
                && ( ColumnName.Time == columnToSort ) )
            {
                return true;
            }

            if ( ( MonitoringViewType.HierarchicalMessageID == MonitoringView)
                && ( ColumnName.ID == columnToSort ) )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Case-insensitive Enum.Parse of the header text. A text that is not a ColumnName name
        /// makes Enum.Parse throw.
        /// </summary>
        private ColumnName GetColumnName( int index )
        {
            return ( (ColumnName)System.Enum.Parse(typeof(ColumnName), this.Columns[index].Text, true ) );
        }

        /// <summary>
        /// Probes for themes only outside design mode. Scroll bars become children here, the
        /// control takes over all painting with double buffering, and the eight columns are created
        /// with fixed widths.
        /// </summary>
        private void InitInternal()
        {
            //Do theme
            if (!this.DesignMode)
            {
                if (AreThemesAvailable())
                {
                    m_bThemesAvailable = true;
                }
                else
                {
                    m_bThemesAvailable = false;
                }
            }

            this.hPanelScrollBar.Parent = this;
            this.vPanelScrollBar.Parent = this;


            SetStyle(ControlStyles.UserPaint|
                ControlStyles.Opaque |ControlStyles.ResizeRedraw|
                ControlStyles.Selectable | ControlStyles.UserMouse|
                ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer, true);


                                 
            // Each column's text is its ColumnName name, which GetColumnName and the sort arrow
            // check rely on.
            this.columnHeaderTime = new STColumn();
            this.columnHeaderDeltaTime = new STColumn();
            this.columnHeaderID = new STColumn();
            this.columnHeaderName = new STColumn();
            this.columnHeaderDir = new STColumn();
            this.columnHeaderDLC = new STColumn();
            this.columnHeaderData = new STColumn();
            this.columnHeaderContoller = new STColumn();

            this.columnHeaderTime.Text = ColumnName.Time.ToString();
            this.columnHeaderTime.Width = 70;

            this.columnHeaderDeltaTime.Text = ColumnName.DeltaTime.ToString();
            this.columnHeaderDeltaTime.Width = 70;

            this.columnHeaderID.Text = ColumnName.ID.ToString();
            this.columnHeaderID.Width = 75;

            this.columnHeaderName.Text = ColumnName.Name.ToString();
            this.columnHeaderName.Width = 125;

            this.columnHeaderDir.Text = ColumnName.Dir.ToString();
            this.columnHeaderDir.Width = 30;

            this.columnHeaderDLC.Text = ColumnName.DLC.ToString();
            this.columnHeaderDLC.Width = 35;

            this.columnHeaderData.Text = ColumnName.Data.ToString();
            this.columnHeaderData.Width = 180;

            // The AddRange below orders the columns ID, DeltaTime, Time, Name, Dir, DLC, Data,
            // Controller, which puts Data at index 6.
            columnHeaderContoller.Text = ColumnName.Controller.ToString();
            columnHeaderContoller.Width = 120;

            //Add columns.
            Columns.AddRange(new STColumn[] { columnHeaderID,
				columnHeaderDeltaTime,
                columnHeaderTime,
				columnHeaderName,
				columnHeaderDir, columnHeaderDLC, columnHeaderData, columnHeaderContoller });
        }

        #region Constants
        #region Private Constants

        /// <summary>
        /// Position of the Data column in the AddRange order. DrawSubItem compares the cell column
        /// numbers with it.
        /// </summary>
        private static int DataColumnIndex = 6;
        private const int HeaderHeight = 22;
        private const int BorderPadding = 0;
        private const int CellPaddingSize = 2;
        /// <summary>
        /// Win32 key-down message id, checked in PreProcessMessage.
        /// </summary>
        private const int WM_KEYDOWN = 256;

        //this distance in pixels from right side of column we can grab column splitter
        private const int RESIZE_ARROW_PADDING = 3;
        /// <summary>
        /// Width at which a column counts as hidden. DrawHeader skips it, and the resize hit test
        /// hands the shared edge to it.
        /// </summary>
        private const int MINIMUM_COLUMN_SIZE = 0;
        private const int ICON_OFFSET_X = 3;
        private const int ICON_OFFSET_Y = 5;
        private const int ICON_WIDTH = 10;
        private const int ICON_HEIGHT = 10;
        #endregion
        #endregion
        /// <summary>
        /// Used to re-enter SortColumn on the UI thread.
        /// </summary>
        private delegate void SortColumnDelegate(ColumnName columnToSort);
        private System.Drawing.Font m_DataColumnFont;
    }
}

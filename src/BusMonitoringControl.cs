/*
 * Hosts a monitoring view for a bus configuration and exposes it through IBnBusMonitoringControl.
 * The constructor creates the model, builds the view in InitializeComponent and then hands the
 * model to the view. Callers attach a configuration provider with SetMonitoredObject and read data
 * through GetMonitoringClient, which returns that same model. A logging provider replaces the view
 * with a BusLogger that drives the model instead. Dispose is routed to the thread that owns the
 * control and releases the view, logger, model and designer components once.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using torneTec.BusNavigator.Internal;
using System.Runtime.InteropServices;
using torneTec.BusNavigator.BusConfigurationDocument;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class BusMonitoringControl : System.Windows.Forms.UserControl, IBnBusMonitoringControl
    {
        /// <summary>
        /// Win32 call that moves a window handle under a new parent window; SetParentWindowHandle
        /// uses it to embed this control in a window given by handle.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)] 
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        /// <summary>
        /// Matches the signature of Dispose(bool), so the call can be marshalled to the owner
        /// thread with Control.Invoke.
        /// </summary>
        private delegate void DisposeDelegate(bool disposing);

        #region Local members
        private BusLogger m_BusLogger;
        BusMonitoringControlModel m_BusMonitoringControlModel;
        BusMonitoringControlView m_BusMonitoringControlView;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Guards Dispose so the release steps run at most once, even when Dispose is called again
        /// or from the finalizer.
        /// </summary>
        private bool m_IsDisposed = false;
        #endregion

        #region Construction/Destruction
        public BusMonitoringControl()
        {
            m_BusMonitoringControlModel = new BusMonitoringControlModel();

            this.InitializeComponent();
            // Must follow InitializeComponent, because that is where the view is created; before
            // it the field is null.
            m_BusMonitoringControlView.BusMonitoringControlModel = m_BusMonitoringControlModel;

            this.Dock = DockStyle.Fill;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
        }

        /// <summary>
        /// Finalizer path: passing false means only the base class cleanup runs and the managed
        /// members are not touched.
        /// </summary>
        ~BusMonitoringControl()
        {
            Dispose(false);
        }

        #region Implementation of IBnBusMonitoringControl
        /// <summary>
        /// Sets the parent window of this control
        /// </summary>
        /// <param name="Handle"></param>
        public void SetParentWindowHandle(int Handle)
        {
            // Reading this.Handle creates the control's window handle if it does not exist yet;
            // the int from the caller is widened to IntPtr.
            SetParent(this.Handle, new IntPtr(Handle));
        }

        /// <summary>
        /// Set monitoring object
        /// </summary>
        /// <param name="monitoringProviderObject"></param>
        public void SetMonitoredObject(IBnMonitoringConfigurationProvider monitoringProviderObject)
        {
            m_BusMonitoringControlModel.MonitoringConfigurationProvider = monitoringProviderObject;

            // A logging provider needs no visible tree: the view is removed and disposed and a
            // BusLogger takes over the model, in place of any earlier one.
            if (m_BusMonitoringControlModel.MonitoringConfigurationProvider is Automation.Internal.IBnLogging)
            {
                if (m_BusMonitoringControlView != null)
                {
                    this.Controls.Remove(m_BusMonitoringControlView);
                    m_BusMonitoringControlView.Dispose();
                    m_BusMonitoringControlView = null;
                }
                if (m_BusLogger != null)
                {
                    m_BusLogger.Dispose();
                }
                m_BusLogger = new BusLogger(m_BusMonitoringControlModel);
            }
        }

        /// <summary>
        /// Gets MonitoringClient
        /// </summary>
        /// <returns></returns>
        public IBnMonitoringClient GetMonitoringClient()
        {
            // The model itself is the client, so the caller shares state with the view or logger
            // that drives it.
            return m_BusMonitoringControlModel;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Calling thread is different from owner thread. Transfer Dispose to owner thread
            if (this.InvokeRequired == true)
            {
                // Invoke blocks until the owner thread has run Dispose, after which this call
                // returns without touching any state itself.
                this.Invoke(new DisposeDelegate(Dispose), new object[] { disposing });
                return;
            }

            if (!m_IsDisposed)
            {
                // Set before releasing anything, so a re-entrant call made during the releases is
                // ignored.
                m_IsDisposed = true;
                if (disposing)
                {
                    if (m_BusMonitoringControlView != null)
                    {
                        m_BusMonitoringControlView.Dispose();
                        m_BusMonitoringControlView = null;
                    }
                    if (m_BusLogger != null)
                    {
                        m_BusLogger.Dispose();
                        m_BusLogger = null;
                    }
                    if (m_BusMonitoringControlModel != null)
                    {
                        m_BusMonitoringControlModel.Dispose();
                        m_BusMonitoringControlModel = null;
                    }
                    if (components != null)
                    {
                        components.Dispose();
                        components = null;
                    }
                }
                // Runs on both the disposing and the finalizer path, but only on the first call.
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BusMonitoringControl));
            m_BusMonitoringControlView = new BusMonitoringControlView();
            this.SuspendLayout();
            // 
            // m_BusMonitoringControlView
            // 
            this.m_BusMonitoringControlView.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.m_BusMonitoringControlView.CausesValidation = false;
            this.m_BusMonitoringControlView.ControlStyle = torneTec.BusNavigator.BusMonitoringControl.STControlStyles.XP;
            resources.ApplyResources(this.m_BusMonitoringControlView, "m_BusMonitoringControlView");
            this.m_BusMonitoringControlView.ItemHeight = 18;
            this.m_BusMonitoringControlView.LastSortedColumn = torneTec.BusNavigator.BusMonitoringControl.ColumnName.None;
            this.m_BusMonitoringControlView.LastSortState = torneTec.BusNavigator.BusMonitoringControl.SortDirection.Descending;
            this.m_BusMonitoringControlView.MonitoringView = torneTec.BusNavigator.BusMonitoringControl.MonitoringViewType.Static;
            this.m_BusMonitoringControlView.Name = "m_BusMonitoringControlView";
            this.Controls.Add(this.m_BusMonitoringControlView);
            // 
            // BusMonitoringControl
            // 
            this.Name = "BusMonitoringControl";
            this.ResumeLayout(false);

        }

        #endregion
    }
}

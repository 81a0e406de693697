using System;
using System.Globalization;
using System.Windows.Forms;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Groups messages under one node per timestamp; each message adds a row under its node instead
    /// of replacing earlier data.
    /// </summary>
    public class HierarchicalTimeViewUpdater : ViewUpdater, IDisposable
    {
        public HierarchicalTimeViewUpdater(BusMonitoringControlView busMonitoringControlView, HostMonitoingOptionManager hostMonitoingOptionManager) : base(busMonitoringControlView, hostMonitoingOptionManager)
        {
        }

        protected override void AddItem(IMonitorData monitorData)
        {
            // format the timestamp
            string timestamp = monitorData.Time.ToString(Constants.NumberFormat, CultureInfo.InvariantCulture);

            // search if this node is already added
            TreeNode timeStampNode = m_BusMonitoringControlView.Nodes.Find(timestamp);

            // if not node is null, then create a new node
            if (timeStampNode == null)
            {
                // create a node
                timeStampNode = new TreeNode(timestamp);
                timeStampNode.Text = timestamp;

                // add the node to nodes collection
                m_BusMonitoringControlView.Nodes.Add(timeStampNode);

                // Node count
                m_NodeCount++;
            }

            // The node keeps only the last message for its timestamp; each message remains on its
            // own row.
            timeStampNode.MonitorData = monitorData;

            // Create a new Tree Row , always -> This Row will be the message tree row (always)
            // this row is different from row under signal.
            TreeRow treeRow = new TreeRow(timeStampNode);
            treeRow.MonitorData = monitorData;
            monitorData.AssociatedView = treeRow;

            timeStampNode.TreeRows.Add(treeRow);

            // Row count
            m_RowCount++;

            // Counts toward visible rows only when the parent node is already expanded.
            if (timeStampNode.IsExpanded)
            {
                m_VisibleRowCount++;
            }
        }

        /// <summary>
        /// Update the row data.
        /// </summary>
        /// <param name="item"></param>
        public override void UpdateItem(object item)
        {
            TreeRow treeRow = item as TreeRow;

            if (treeRow != null && treeRow.IsDirty)
            {
                IMonitorData monitorData = treeRow.MonitorData;

                // Delta Time
                treeRow.Cells[0].Text = monitorData.DeltaTime.ToString(Constants.NumberFormat, m_customNumberInfo);

                // ID
                treeRow.Cells[1].Text = monitorData.ID.ToString(Constants.HexFormat, CultureInfo.InvariantCulture).Insert(0, Constants.HexStringPaddingFormat);

                // Name
                treeRow.Cells[2].Text = monitorData.Name;

                // Direction
                treeRow.Cells[3].Text = monitorData.MessageDirection.ToString();

                // DataLength
                treeRow.Cells[4].Text = monitorData.DataLength.ToString(CultureInfo.InvariantCulture);

                // Data
                treeRow.Cells[5].Text = monitorData.Data;

                if (EnableControllerColumn)
                {
                    // Get Bus Type From BusMonitoringContorolModel
                    Automation.BusType busType = m_BusMonitoringControlView.BusMonitoringControlModel.MonitoringConfigurationProvider.MonitoringConfig.BusType;
                    treeRow.Cells[6].Text = BusConfigurationDocument.ConfigurationHelper.GetControllerName(monitorData.CANUniqueID, m_BusMonitoringControlView.MonitoringConfigurationProvider, busType);
                }

                treeRow.IsDirty = false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

/*
 * Fills a hierarchical monitor view in which messages are grouped under one tree node per message
 * ID, and each incoming IMonitorData becomes a new row under its node. AddItem builds this
 * structure and raises the node, row and visible-row counters held by the base class. UpdateItem
 * later writes the cell text of rows marked dirty and then clears the flag, so repeated refreshes
 * only redo rows that have new data.
 */
#region Using directives

using System;
using System.Globalization;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.BusConfigurationDocument;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class HierarchicalMessageViewUpdater :ViewUpdater, IDisposable
    {
        #region Construction/Destruction
        public HierarchicalMessageViewUpdater(BusMonitoringControlView busMonitoringControlView, HostMonitoingOptionManager hostMonitoingOptionManager)
            : base(busMonitoringControlView, hostMonitoingOptionManager)
        {
        }
        #endregion

        protected override void AddItem(IMonitorData monitorData)
        {
            // The key is the ID in hex with a padding prefix put in front, so all data with the
            // same ID lands in the same node.
            string key = monitorData.ID.ToString(Constants.HexFormat, CultureInfo.InvariantCulture).Insert(0, Constants.HexStringPaddingFormat);
            TreeNode node;

            node = m_BusMonitoringControlView.Nodes.Find(key);
            if (node == null)
            {
                node = new TreeNode(key);
                node.Text = key;
                m_BusMonitoringControlView.Nodes.Add(node);
                m_NodeCount++;
            }
            // The node always points at the newest data; TreeNode marks itself dirty when the
            // reference changes.
            node.MonitorData = monitorData;

            TreeRow row = new TreeRow(node);
            row.MonitorData = monitorData;
            // Links the data back to the row that displays it.
            monitorData.AssociatedView = row;
            node.TreeRows.Add(row);
            m_RowCount++;

            // Only rows under an expanded node count as visible; a collapsed node gains rows
            // without changing the visible count.
            if (node.IsExpanded == true)
                m_VisibleRowCount++;
        }

        public override void UpdateItem(object item)
        {
            TreeRow row = item as TreeRow;

            // Items that are not rows, and rows already up to date, are left untouched.
            if ((row != null) && (row.IsDirty == true))
            {
                IMonitorData monitorData = row.MonitorData;

                row.Cells[0].Text = monitorData.DeltaTime.ToString(Constants.NumberFormat, ViewUpdater.m_customNumberInfo);
                row.Cells[1].Text = monitorData.Time.ToString(Constants.NumberFormat, ViewUpdater.m_customNumberInfo);

                row.Cells[2].Text = monitorData.Name;
                row.Cells[3].Text = monitorData.MessageDirection.ToString();
                row.Cells[4].Text = monitorData.DataLength.ToString();
                row.Cells[5].Text = monitorData.Data;

                // Column 6 is filled only when the controller column is enabled; its name is
                // looked up for each row from the controller ID and the configured bus type.
                if (this.EnableControllerColumn == true)
                {
                    Automation.BusType busType = m_BusMonitoringControlView.BusMonitoringControlModel.MonitoringConfigurationProvider.MonitoringConfig.BusType;
                    row.Cells[6].Text = ConfigurationHelper.GetControllerName(monitorData.CANUniqueID, this.m_BusMonitoringControlView.MonitoringConfigurationProvider, busType);
                }
                row.IsDirty = false;
            }
        }
        
        #region IDisposable Members

        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion
    }
}

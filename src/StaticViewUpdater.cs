using System;
using System.Globalization;
using System.Windows.Forms;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    /// <summary>
    /// Shows one node per message ID, controller and direction, updating it in place as new data
    /// for that key arrives.
    /// </summary>
    public class StaticViewUpdater : ViewUpdater, IDisposable
    {
        public StaticViewUpdater(BusMonitoringControlView busMonitoringControlView, HostMonitoingOptionManager hostMonitoingOptionManager) : base(busMonitoringControlView, hostMonitoingOptionManager)
        {
        }

        protected override void OnRowExapnadedEvent(TreeNode node)
        {
            // A single row on an expanded node is the placeholder added in AddItem; it is replaced
            // by the signal rows built on demand.
            if (node.IsExpanded && node.TreeRows.Count == 1)
            {
                node.TreeRows.Clear();
                AddSignals(node);
            }

            base.OnRowExapnadedEvent(node);
        }

        protected override void AddItem(IMonitorData monitorData)
        {
            string nodeName, nodeKey;

            // Key and text begin as the hex ID, e.g. ID 291 gives "0x123"; the key then gets the
            // controller and direction appended.
            nodeKey = nodeName = monitorData.ID.ToString(Constants.HexFormat, CultureInfo.InvariantCulture).Insert(0, Constants.HexStringPaddingFormat);

            // Unique CAN single channel in the list
            nodeKey = nodeKey + "_Ctrl_" + monitorData.CANUniqueID.ToString() + "_Dir_" +
                monitorData.MessageDirection.ToString();

            // Search if this node is already added
            TreeNode node = m_BusMonitoringControlView.Nodes.Find(nodeKey);

            // if not node is null, then create a new node
            if (node == null)
            {
                // create a node
                node = new TreeNode(nodeKey);
                node.Text = nodeName;

                // add the node to nodes collection
                m_BusMonitoringControlView.Nodes.Add(node);

                // Node count
                m_NodeCount++;

                // Create tree row here only incase of message - for signal this row will be created on demand
                // Refer: OnRowExapnadedEvent

                if (monitorData.Name != string.Empty)
                    node.TreeRows.Add(new TreeRow(node));
                else if(monitorData.MonitoringMsg != null)
                {
                    if (monitorData.MonitoringMsg.TypeOfFrame == Automation.ContentType.Message)
                        node.TreeRows.Add(new TreeRow(node));
                }
                else if(monitorData.LINFrameType == Automation.ContentType.Message)
                    node.TreeRows.Add(new TreeRow(node));

                // Do not increase VisibleRowCount here - it will be done by View updater
            }
            else
            {
                // The previous monitor data (entry in hash table) should not have reference to the tree row now.
                // When the node is expanded, it adds new signals (tree rows)
                // These new tree rows needs to have a reference of new monitor data (with info about signal)
                if (node.MonitorData != null)
                    node.MonitorData.AssociatedView = null;
            }

            // The node always points at the newest data and that data points back at the node, so
            // updates reach the right row.
            node.MonitorData = monitorData;
            monitorData.AssociatedView = node;
        }

        public override void UpdateItem(object item)
        {
            TreeNode node = item as TreeNode;
            if (node != null)
            {
                if (node.IsDirty)
                {
                    IMonitorData monitorData = node.MonitorData;
                    
                    // 1. Update node
                    node.Text = monitorData.ID.ToString(Constants.HexFormat, CultureInfo.InvariantCulture).Insert(0, Constants.HexStringPaddingFormat);
                    // Display the node data only if it is message mode, no need to update status row for signals
                    int indexToUpdate = 0;
                    // Time - Absolute
                    node.Row.Cells[indexToUpdate].Text = monitorData.DeltaTime.ToString(Constants.NumberFormat, m_customNumberInfo);

                    // Time - Relative
                    node.Row.Cells[++indexToUpdate].Text = monitorData.Time.ToString(Constants.NumberFormat, m_customNumberInfo);

                    // VF_Name
                    node.Row.Cells[++indexToUpdate].Text = monitorData.Name;

                    // Direction
                    node.Row.Cells[++indexToUpdate].Text = monitorData.MessageDirection.ToString();

                    // DataLength
                    node.Row.Cells[++indexToUpdate].Text = monitorData.DataLength.ToString(CultureInfo.InvariantCulture);

                    // Data
                    node.Row.Cells[++indexToUpdate].Text = monitorData.Data;

                    if (EnableControllerColumn)
                    {
                        // Get Bus Type From BusMonitoringContorolModel
                        Automation.BusType busType = m_BusMonitoringControlView.BusMonitoringControlModel.MonitoringConfigurationProvider.MonitoringConfig.BusType;
                        node.Row.Cells[++indexToUpdate].Text = BusConfigurationDocument.ConfigurationHelper.GetControllerName(monitorData.CANUniqueID, m_BusMonitoringControlView.MonitoringConfigurationProvider,busType);
                    }

                    node.IsDirty = false;
                }

                // 2. Update row (signals)
                if (node.IsExpanded && node.TreeRows.Count > 0 && node.TreeRows[0] != null && node.TreeRows[0].Text != string.Empty)
                {
                    UpdateSignals(node);
                }
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }
    }
}

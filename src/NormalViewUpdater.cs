using System;
using System.Globalization;
using System.Windows.Forms;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.BusConfigurationDocument;

namespace torneTec.BusNavigator.BusMonitoringControl
{

	/// <summary>
	/// The NormalViewUpdater class separately updates the treeview.
	/// It updates the treeview with only that part of the message data that it receives
	/// as the result of the notify event.
	/// </summary>
	public class NormalViewUpdater : ViewUpdater
	{
		#region ctor

		public NormalViewUpdater(BusMonitoringControlView busMonitoringControlView,
			HostMonitoingOptionManager hostMonitoingOptionManager)
			: base(busMonitoringControlView, hostMonitoingOptionManager)
		{

		}

		#endregion

		#region ViewUpdater overrides

		/// <summary>
		/// Signals load lazily: a row gets exactly one placeholder TreeRow when added, so expanding
		/// a row that still holds a single child swaps that placeholder for its real signals. A
		/// node with one genuine signal also matches and is rebuilt on every expand.
		/// </summary>
		protected override void OnRowExapnadedEvent(TreeNode node)
		{
			if (node.IsExpanded && (node.TreeRows.Count == 1))
			{
				node.TreeRows.Clear();
				AddSignals(node);
			}

			base.OnRowExapnadedEvent(node);
		}

		protected override void AddItem(IMonitorData monitorData)
		{
			// The label combines the hex ID, controller and direction, so the same ID on another
			// controller or direction gets its own row; for example ID 291 on controller 2,
			// direction Rx gives "0x123_Ctrl_2_Dir_Rx".
			string stringId = monitorData.ID.ToString(Constants.HexFormat, CultureInfo.InvariantCulture).Insert(0, Constants.HexStringPaddingFormat);
			string nameOfNode = stringId + "_Ctrl_" + monitorData.CANUniqueID.ToString() + "_Dir_" +
				monitorData.MessageDirection.ToString();

			TreeNode treenode = new TreeNode(nameOfNode);
			monitorData.AssociatedView = treenode;
			treenode.MonitorData = monitorData;
			m_BusMonitoringControlView.Nodes.Add(treenode);

			m_NodeCount++;

			// Add-in only node for non-signalised messages i.e. group node for CAN, Ethernet and FlexRay.
			// In LIN case add-in data for all non-signalised message

			if (!String.IsNullOrEmpty(monitorData.Name))
			{
				//it is a non-signalised message add a group node
				treenode.TreeRows.Add(new TreeRow(treenode));
				// A named message always gets the placeholder and skips the frame-type checks
				// below.
				return;
			}

			if (monitorData.MonitoringMsg != null)
			{
				if (monitorData.MonitoringMsg.TypeOfFrame == ContentType.NotSignalizedMessage)
				{
					//it is a non-signalised message add a group node
					treenode.TreeRows.Add(new TreeRow(treenode));
				}					
			}
			else
			{
				//is not a signalised LIN message, add a group node
				if (monitorData.LINFrameType == ContentType.NotSignalizedMessage)
				{
					treenode.TreeRows.Add(new TreeRow(treenode));
				}
			}
			
		}

		public override void UpdateItem(object item)
		{
			// Get the associated treenode
			TreeNode treenode = item as TreeNode;

			// Only dirty nodes are rewritten, and clearing the flag afterwards stops unchanged
			// rows from being redrawn on every update pass.
			if (treenode != null && treenode.IsDirty)
			{
				IMonitorData monData = treenode.MonitorData;

				treenode.Text = monData.ID.ToString(Constants.HexFormat).Insert(0, Constants.HexStringPaddingFormat);
				treenode.Row.Cells[0].Text = monData.DeltaTime.ToString(Constants.NumberFormat, m_customNumberInfo);
				treenode.Row.Cells[1].Text = monData.Time.ToString(Constants.NumberFormat, m_customNumberInfo);
				treenode.Row.Cells[2].Text = monData.Name;
				treenode.Row.Cells[3].Text = monData.MessageDirection.ToString();
				treenode.Row.Cells[4].Text = monData.DataLength.ToString(CultureInfo.InvariantCulture);
				treenode.Row.Cells[5].Text = monData.Data;

				// Cell 6 is written only while the controller column is enabled.
				if (EnableControllerColumn)
				{
					BusType busType = m_BusMonitoringControlView.BusMonitoringControlModel.
						MonitoringConfigurationProvider.MonitoringConfig.BusType;

					treenode.Row.Cells[6].Text = ConfigurationHelper.GetControllerName(monData.CANUniqueID,
						m_BusMonitoringControlView.MonitoringConfigurationProvider, busType);
				}

				treenode.IsDirty = false;
			}

		}

		public override void Dispose()
		{
			base.Dispose();
		}

		#endregion


	}
}

/*
 * Orders tree nodes by one column of their monitor data, ascending or descending. Compare takes
 * the IMonitorData out of each node and InternalCompare does the work, so a subclass can reuse the
 * column logic for another item type by overriding Compare alone.
 */
#region Using directives

using System;
using System.Collections;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.BusConfigurationDocument;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
	/// <summary>
	/// Compares tree nodes by the monitor data of a column.
	/// </summary>
	public class TreeNodeComparer : IComparer
	{
		private ColumnName m_SortColumn;
		private SortDirection m_SortDirection;
        private IBnMonitoringConfigurationProvider m_MonitoringConfigurationProvider;

        public TreeNodeComparer(ColumnName nameOfColumn, SortDirection sortDirection, IBnMonitoringConfigurationProvider iBnMonitoringConfigurationProvider)
		{
			m_SortColumn = nameOfColumn;
			m_SortDirection = sortDirection;
			m_MonitoringConfigurationProvider = iBnMonitoringConfigurationProvider;
		}

		public virtual int Compare(object x, object y)
        {
            // Both arguments must be TreeNode instances.
            return this.InternalCompare((x as TreeNode).MonitorData, (y as TreeNode).MonitorData);
        }

        protected virtual int InternalCompare(IMonitorData monitorData1, IMonitorData monitorData2)
        {
            int ret = 0;

            // Items without data go after items with data; this is decided before the direction is
            // applied, so they also stay last in descending order.
            if (monitorData1 == null && monitorData2 == null)
            {
                return 0;
            }
            else if (monitorData1 == null && monitorData2 != null)
            {
                return 1;
            }
            else if (monitorData1 != null && monitorData2 == null)
            {
                return -1;
            }

            try
            {
                // A column not listed here, or an exception such as one from a null Name, leaves
                // ret at 0, so the two items count as equal.
                switch (m_SortColumn)
                {
                    case ColumnName.ID:
                        ret = monitorData1.ID.CompareTo(monitorData2.ID);
                        break;

                    case ColumnName.Name:
                        ret = monitorData1.Name.CompareTo(monitorData2.Name);
                        break;

                    case ColumnName.Data:
                        ret = monitorData1.Data.CompareTo(monitorData2.Data);
                        break;

                    case ColumnName.DeltaTime:
                        ret = monitorData1.DeltaTime.CompareTo(monitorData2.DeltaTime);
                        break;

                    case ColumnName.Dir:
                        ret = monitorData1.MessageDirection.CompareTo(monitorData2.MessageDirection);
                        break;

                    case ColumnName.DLC:
                        ret = monitorData1.DataLength.CompareTo(monitorData2.DataLength);
                        break;

                    case ColumnName.Time:
                        ret = monitorData1.Time.CompareTo(monitorData2.Time);
                        break;

                    // Controller names are looked up in the configuration on every comparison.
                    case ColumnName.Controller:
                        ret = ConfigurationHelper.GetControllerName(m_MonitoringConfigurationProvider, monitorData1.CANUniqueID).CompareTo(ConfigurationHelper.GetControllerName(m_MonitoringConfigurationProvider, monitorData2.CANUniqueID));
                        break;
                }
            }
            catch { }

            // Example: a Time of 1.0 against 2.0 gives -1, which becomes 1 in descending order.
            if (m_SortDirection == SortDirection.Descending)
            {
                ret = -ret;
            }

            return ret;
        }
    }
}

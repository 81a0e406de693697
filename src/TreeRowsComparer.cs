/*
 * Applies the column and direction rules of TreeNodeComparer to TreeRow items, so rows under a
 * node sort the same way nodes do.
 */
#region Using directives

using System.Collections;
using torneTec.BusNavigator.Internal;

#endregion
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public class TreeRowsComparer : TreeNodeComparer, IComparer
    {
        public TreeRowsComparer(ColumnName nameOfColumn, SortDirection sortDirection, IBnMonitoringConfigurationProvider iBnMonitoringConfigurationProvider)
            : base(nameOfColumn, sortDirection, iBnMonitoringConfigurationProvider)
        {
        }

        public override int Compare(object x, object y)
        {
            // Only Compare differs here: both arguments must be TreeRow instances.
            return this.InternalCompare((x as TreeRow).MonitorData, (y as TreeRow).MonitorData);
        }
    }	
}

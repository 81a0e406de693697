/*
 * Sort order for list contents, either ascending or descending.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum SortDirection
    {
        Ascending,
        Descending
    }
}

/*
 * Monitoring view layouts: static, floating, hierarchical by message ID or time, or invalid.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum MonitoringViewType
    {
        Static,
        FloatingNormal,
        HierarchicalMessageID,
        HierarchicalTime,
        Invalid
    }
}

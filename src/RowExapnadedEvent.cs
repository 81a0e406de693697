/*
 * Delegate signature for a row expansion callback receiving the affected TreeNode.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public delegate void RowExapnadedEvent( TreeNode node);
}

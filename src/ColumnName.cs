/*
 * Names the columns a monitor list can show, plus None.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum ColumnName
    {
        None,
        ID,
        DeltaTime,
        Time,
        DLC,
        Data,
        Name,
        Dir,
        Controller
    }
}

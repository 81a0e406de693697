/*
 * Visual styles a control can use: normal, super flat or XP.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum STControlStyles
    {
        Normal,
        SuperFlat,
        XP
    }

}

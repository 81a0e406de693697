/*
 * Declares a two-member message kind; JMonitorData always reports E.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum MessageType
    {
        S,
        E
    }
}

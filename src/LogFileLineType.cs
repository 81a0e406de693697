/*
 * Classifies a log file line as invalid, section info, header or valid.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum LogFileLineType
    {
        Invalid,
        SectionInfo,
        Header,
        Valid
    }
}

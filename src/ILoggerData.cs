/*
 * Extends IMonitorData with one read-only log file line type.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public interface ILoggerData : IMonitorData
    {
        LogFileLineType LogFileLineType { get;}
       
    }
}

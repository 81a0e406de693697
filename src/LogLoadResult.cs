/*
 * Outcomes of loading a log file, from missing file through cancellation to unknown error.
 */
namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum LogLoadResult
    {
        LogFileNotExists,
        LogFileIncorrect,
        LogFileEmpty,
        LogFileLoaded,
        LogFileLodingCancelled,
        UnknownError
    }
}

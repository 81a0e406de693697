namespace torneTec.BusNavigator.BusMonitoringControl
{
    // Defines the state of the control.
    public enum ListState
    {
        /// <summary>
        /// None means no mouse interaction is in progress.
        /// </summary>
        None,
        Selecting,
        ColumnSelect,
        ColumnResizing
    }
}

namespace torneTec.BusNavigator.BusMonitoringControl
{
    // Defines list areas (regions).
    public enum ListRegion
    {
        /// <summary>
        /// Part of the list under a point, used for hit testing.
        /// </summary>
        Header,
        Client,
        NonClient,
        PlusMinus
    }
}

namespace torneTec.BusNavigator.BusMonitoringControl
{
	/// <summary>
	/// Class for all the constants used in Monitoring for Bus Navigator
	/// </summary>
    internal class Constants
    {
        /// <summary>
        /// At least three integer digits and four decimals, so 1.23456 gives "001.2346".
        /// </summary>
        internal const string NumberFormat = "000.0000";
        internal const string HexStringPaddingFormat = "0x";
        internal const string HexFormat = "X";
    }

}

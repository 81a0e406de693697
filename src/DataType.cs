/*
 * Lists value formats a field can hold: double, string or hex.
 */
using System;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum DataType
    {
        Double,
        String,
        Hex       
    }
}

/*
 * Enumerates message fields with Time at zero and the rest numbered in order, ending with
 * DatabaseID at eight.
 */
using System;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public enum ECANMessageField
    {
        Time = 0,
        Deltatime,
        CANUnqiueID,
        MsgID,
        Direction,
        DataLen,
        Data,
        Type,
        DatabaseID
    }
}

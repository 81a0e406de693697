// Stand-in for the host application's automation enums (torneTec.BusNavigator.Automation).
// Only the values the control reads are here. Names that the control reads for one meaning in
// different files share one value.
namespace torneTec.BusNavigator.Automation
{
    public enum BusType
    {
        CAN,
        LIN,
        INVALID,
        BTNoType,
        BusType_CAN = CAN,
        BusType_LIN = LIN
    }

    public enum ProtocolType
    {
        CAN,
        LIN
    }

    /// <summary>Direction bit of a frame (CAN: Service bit 0, LIN: ID bit 20); Any matches both.</summary>
    public enum Direction
    {
        Rx = 0,
        Tx = 1,
        Any = 2
    }

    public enum ContentType
    {
        NA,
        Invalid,
        Message,
        NotSignalizedMessage,
        /// <summary>A LIN data frame (header and response).</summary>
        Frame,
        Data = Frame,
        HeaderResponse = Frame,
        /// <summary>A LIN event frame (wake-up, sleep, errors).</summary>
        Event,
        LINEventFrame = Event
    }
}

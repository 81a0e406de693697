/*
 * Describes one monitored bus frame as list code reads it: identity, direction as both enum and
 * signed byte, payload with its length and display text, timestamps, bus type, links to a view and
 * a database entry, plus LIN frame fields. In JMonitorData several setters discard their value, so
 * a write need not change a later read.
 */
using System;
using torneTec.BusNavigator.BusConfigurationDocument;
using torneTec.BusNavigator.Internal;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;

namespace torneTec.BusNavigator.BusMonitoringControl
{
    public interface IMonitorData
    {
        ////////// common properties to sample and logger data types //////////
        
        // from BNM spec
        object Parent { get; }
        bool IsVirtual { get; }
        bool ExtendedID { get; }
        byte[] Payload { get; }
        string Name { get; }
        UInt32 ID { get; }
        SByte SDirection { get; }
        Automation.Direction MessageDirection { get; }
        UInt16 DataLength { get; }
        UInt32 CANUniqueID { get; }
        double Time { get; }
        double DeltaTime { get; }        

        //  CAN specific
        string Data { get; }

        /// <summary>
        /// JMonitorData stores the assigned object as given and never reads it itself.
        /// </summary>
        object AssociatedView { get; set; }
        int DatabaseID { get; set; }
        BusType BusType { get; }
        IBnDAQMonitoringMsg MonitoringMsg { get;}
        /////////////////// LIN specific ///////////////////

        UInt32 LINEventID { get; set; }

        UInt32 LINEventSubID { get; set; }

        UInt32 LINChecksum { get; set;}

        UInt32 LINFrameStatus { get; set;}

        bool LINFrameError { get; set;}

        ContentType LINFrameType { get; set;}

        FrameType LINCFGFrameType { get; }
    }
}

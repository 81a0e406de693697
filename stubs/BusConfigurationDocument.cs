// Stand-in for the host application's configuration document
// (torneTec.BusNavigator.BusConfigurationDocument): configuration look-ups answered from the
// stand-in host objects of HostObjects.cs, and an error handler that writes to standard error
// instead of showing dialogs.
using System;
using torneTec.BusNavigator.Automation;
using torneTec.BusNavigator.Automation.Internal;
using torneTec.BusNavigator.Internal;

namespace torneTec.BusNavigator.BusConfigurationDocument
{
    public static class ConfigurationHelper
    {
        public static string GetMessageName(uint uniqueId, int databaseId, uint id, object parent, BusType busType)
        {
            IBnMessage message = GetMessage(uniqueId, databaseId, id, parent, busType);
            return message == null ? string.Empty : message.Name;
        }

        public static string GetMessageName(uint uniqueId, int databaseId, uint id, object parent, ProtocolType busType)
        {
            return GetMessageName(uniqueId, databaseId, id, parent, (BusType)busType);
        }

        /// <summary>The name of the message whose ID is the PGN, in the controller's active matrix.</summary>
        public static string GetMessageName(uint uniqueId, uint pgn, object parent, BusType busType)
        {
            CommunicationMatrix matrix = MatrixOf(uniqueId, parent);
            Message message = matrix == null ? null : matrix.Find(pgn);
            return message == null ? string.Empty : message.Name;
        }

        public static IBnMessage GetMessage(uint uniqueId, int databaseId, uint id, object parent, BusType busType)
        {
            CommunicationMatrix matrix = MatrixOf(uniqueId, parent);
            return (matrix == null || matrix.DatabaseId != databaseId) ? null : matrix.Find(id);
        }

        public static IBnMessage GetMessage(uint uniqueId, int databaseId, uint id, object parent, ProtocolType busType)
        {
            return GetMessage(uniqueId, databaseId, id, parent, (BusType)busType);
        }

        /// <summary>-1 when no controller of that unique id has an active matrix.</summary>
        public static int GetDatabaseId(uint uniqueId, object parent, BusType busType)
        {
            CommunicationMatrix matrix = MatrixOf(uniqueId, parent);
            return matrix == null ? -1 : matrix.DatabaseId;
        }

        public static string GetControllerName(uint uniqueId, IBnMonitoringConfigurationProvider provider, BusType busType)
        {
            return GetControllerName(provider, uniqueId);
        }

        public static string GetControllerName(IBnMonitoringConfigurationProvider provider, uint uniqueId)
        {
            Controller controller = ControllerOf(uniqueId, provider);
            return controller == null ? string.Empty : controller.Name;
        }

        /// <summary>True when the node sits under a monitoring filter.</summary>
        public static bool IsFilteredMonitoring(IBnMonitoringConfigurationProvider provider)
        {
            HostObject node = provider as HostObject;
            return node != null && node.Parent is IBnMonitoringFilter;
        }

        /// <summary>The controller of the node's hardware whose active matrix has that unique id.</summary>
        private static Controller ControllerOf(uint uniqueId, object node)
        {
            while (node is HostObject && !(node is Hardware))
            {
                node = ((HostObject)node).Parent;
            }
            Hardware hardware = node as Hardware;
            if (hardware != null)
            {
                foreach (Controller controller in hardware.Controllers)
                {
                    if (controller.ActiveCommunicationMatrix != null && (uint)controller.ActiveCommunicationMatrix.UniqueID == uniqueId)
                    {
                        return controller;
                    }
                }
            }
            return null;
        }

        private static CommunicationMatrix MatrixOf(uint uniqueId, object node)
        {
            Controller controller = ControllerOf(uniqueId, node);
            return controller == null ? null : (CommunicationMatrix)controller.ActiveCommunicationMatrix;
        }
    }

    /// <summary>Reports errors on standard error; the host would show a dialog.</summary>
    public static class ErrorHandler
    {
        public static void SetStackTraceMessage(string message)
        {
            Console.Error.WriteLine("trace: " + message);
        }

        public static void ShowError(int code, DialogFormat format, string[] args = null)
        {
            Console.Error.WriteLine("error " + code + (args == null ? string.Empty : ": " + string.Join(", ", args)));
        }

        public static void Show(int code, Severity severity, DialogFormat format)
        {
            Console.Error.WriteLine(severity + " " + code);
        }
    }

    public enum CommonError
    {
        InvalidFileError = 1001,
        SaveFileError = 1002,
        MONITORING_READ_PERSISTENT_FILE_FAILURE = 1103,
        CMD_INTEGRITY_VIOLATION = 1200
    }

    public enum DialogFormat
    {
        Default,
        MessageBox,
        DialogNonBlocking
    }

    public enum Severity
    {
        Error
    }

    /// <summary>LIN frame type from the LIN configuration.</summary>
    public enum FrameType
    {
        NONE,
        Normal,
        Unconditional,
        EventTriggered,
        Sporadic,
        Unknown
    }

    public interface ILINMessageInternal
    {
        FrameType LincfgFrameType { get; }
    }

    public interface ILoggingInternal
    {
        string Name { get; }
        event EventHandler LoggerRunningStateChangedEvent;
    }

    public interface IMonitorInternal
    {
        event EventHandler MonitoringStateChangedEvent;
    }
}

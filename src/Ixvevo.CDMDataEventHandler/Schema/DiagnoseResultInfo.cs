/// <summary>
/// Telemetry : Used to define schema for Diagnose & Fix Result Telemetry. 
/// </summary>

namespace Ixvevo.CDMDataEventHandler.Schema
{
    /// <summary>
    /// Record for one diagnose-and-fix run. The constructor pre-creates two print queue entries and
    /// two print subsystem entries. It leaves diagnoseReport, id and version null and sets
    /// printHealthMonitorInfo to null explicitly, so those must be assigned before use.
    /// </summary>
    public class DiagnoseInfo
    {
        public string id { get; set; }
        public string version { get; set; }
        public string eventTriggerReason { get; set; }
        public string printQueueType { get; set; }
        public string printQueueContainerId { get; set; }
        /// <summary>
        /// Nullable, so "never set" (null) can be told apart from a real count of zero.
        /// </summary>
        public int? diagnoseSuccessCounter { get; set; }
        public Diagnosereport[] diagnoseReport { get; set; }
        public Printqueueinfo[] printQueueInfo { get; set; }

          //class to store PrintHealthMonitor Task On First QueueRecord.Note that if any printer fixing is happened previously in some queue than its instance will be removed from PHM info.
        public Printsubsysteminfo[] printSubSystemInfo { get; set; }
       
       //class to store PrintHealthMonitoring Task info related to 1stQueueRecord which was stored in PrintSubsystem at the time of any printer fixing.
        public PrintHealthMonitorInfo[] printHealthMonitorInfo { get; set; }

        public DiagnoseInfo()
        {
            // Exactly two entries are created here. An index of 2 or more throws unless the caller
            // replaces the array.
            this.printQueueInfo = this.InitializeArray<Printqueueinfo>(2);
            this.printHealthMonitorInfo = null;
            this.printSubSystemInfo = this.InitializeArray<Printsubsysteminfo>(2);
            this.eventTriggerReason = "unknown";
            this.printQueueContainerId = "00000000-0000-0000-0000-000000000000";
            this.printQueueType = "unknown";
            // new int?() is a null int?, so the counter starts with no value rather than 0.
            this.diagnoseSuccessCounter = new int?();
        }

        /// <summary>
        /// Initialize an array of Diagnosereport object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="length"></param>
        /// <returns></returns>
        public static T[] InitializeReportArray<T>(int length) where T : new()
        {
            // For length 0 this returns an empty array. A negative length makes the array
            // allocation throw OverflowException.
            T[] array = new T[length];
            // Each slot gets its own new instance, so changing one entry never affects another.
            for (int i = 0; i < length; i++)
                array[i] = new T();
            return array;
        }

        /// <summary>
        /// Initialize an array of Printqueueinfo object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="length"></param>
        /// <returns></returns>
        public T[] InitializeArray<T>(int length) where T : new()
        {
            T[] array = new T[length];
            for (int i = 0; i < length; i++)
                array[i] = new T();
            return array;
        }
    }

    /// <summary>
    /// One entry per diagnosed issue. issueId stays 0 and the names stay "unknown" until filled in.
    /// </summary>
    public class Diagnosereport
    {
        public int issueId { get; set; }
        public string issueName { get; set; }
        public string diagnoseResult { get; set; }
        public int diagnosticsAPITimeElapsed { get; set; }
        public string resolutionDetails { get; set; }
        public string fixResult { get; set; }
        public string diagnoseApiFailureErrorContext { get; set; }
        public string fixApiFailureErrorContext { get; set; }
        public Diagnosereport()
        {
            this.issueId = 0;
            this.issueName = "unknown";
            this.diagnoseResult = "unknown";
            this.diagnosticsAPITimeElapsed = 0;
            // The resolution, fix and error-context fields start as null rather than "unknown", so
            // an unset fix result stays distinct from a named state.
            this.resolutionDetails = null;
            this.fixResult = null;
            this.diagnoseApiFailureErrorContext = null;
            this.fixApiFailureErrorContext = null;
        }
    }

    public class Printqueueinfo
    {
        /// <summary>
        /// printQueueState is not assigned in the constructor, but a string property defaults to
        /// null, so every string here starts null.
        /// </summary>
        public string printQueueState { get; set; }
        public string friendlyName { get; set; }
        public string isDefault { get; set; }
        public string isShared { get; set; }
        public string dxpModelName { get; set; }
        public string instanceId { get; set; }
        public string hardwareId { get; set; }
        public string driverName { get; set; }
        public string portName { get; set; }
        public string creationTimePortName { get; set; }
        public string pingStatus { get; set; }
        public string isPrinterPaused { get; set; }
        public string printQueueStatus { get; set; }
        public string portIpAddress { get; set; }
        public int numOfJobStuckInQueue { get; set; }
        public string printerOfflineFixPortName { get; set; } 
        public Printqueueinfo()
        {
            this.friendlyName = null;
            this.isDefault = null;
            this.isShared = null;
            this.dxpModelName = null;
            this.instanceId = null;
            this.hardwareId = null;
            this.driverName = null;
            this.portName = null;
            this.creationTimePortName = null;
            this.pingStatus = null;
            this.isPrinterPaused = null;
            this.printQueueStatus = null;
            this.portIpAddress = null;
            // -1 lies outside any real job count, so a report can tell "not counted" from an empty
            // queue (0).
            this.numOfJobStuckInQueue = -1;
            this.printerOfflineFixPortName = null;
        }
    }

    public class Printsubsysteminfo
    {
        /// <summary>
        /// printSubSystemState is not assigned below but defaults to null like the others.
        /// </summary>
        public string printSubSystemState { get; set; }
        public string spoolerState { get; set; }
        public string spoolerServiceStartUpType { get; set; }
        public string devMgrPrintQueueNodeStatus { get; set; }
        public string devMgrPrinterNodeStatus { get; set; }
        public string printerState { get; set; }
        public string foundPortMismatch { get; set; }
        public string isPrinterStatusOffline { get; set; }
        public string isPrinterAttributeOffline { get; set; }
        public Printsubsysteminfo()
        {
            this.spoolerState = null;
            this.spoolerServiceStartUpType = null;
            this.devMgrPrintQueueNodeStatus = null;
            this.devMgrPrinterNodeStatus = null;
            this.printerState = null;
            this.foundPortMismatch = null;
            this.isPrinterAttributeOffline = null;
            this.isPrinterStatusOffline = null;
        }
    }
    public class PrintHealthMonitorInfo
    {        
        public string state { get; set; }
        public string phmTaskState { get; set; }
        public string monitorTimeTriggerState { get; set; }
        /// <summary>
        /// The interval starts at 0 and state is left at its null default. All other trigger fields
        /// are set to null.
        /// </summary>
        public int monitorTimeTriggerInterval { get; set; }
        public string monitorNetworkConnectTriggerState { get; set; }
        public string monitorPortChangeTriggerState { get; set; }
        public string phmLogonTaskState { get; set; }
        public string monitorLogonIdleTriggerState { get; set; }
        
        public PrintHealthMonitorInfo()
        {
            this.phmTaskState = null;
            this.monitorTimeTriggerState = null;
            this.monitorTimeTriggerInterval = 0;
            this.monitorNetworkConnectTriggerState = null;
            this.monitorPortChangeTriggerState = null;
            this.phmLogonTaskState = null;
            this.monitorLogonIdleTriggerState = null;
        }


    }
}

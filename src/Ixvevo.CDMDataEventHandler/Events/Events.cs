/*
 * Plain data classes for a telemetry upload. An EventBuffer pairs one Originator, which identifies
 * the sending app, system and session, with an array of Event records. Each Event holds its detail
 * as an untyped object, so one array can mix kinds such as SysInfoBase or PSDrSysInfo. The two
 * static holders each expose one shared instance for the whole process, so values set through one
 * reference are seen by every reader.
 */
using System;

namespace Ixvevo.CDMDataEventHandler.Events
{
    public class Event
    {
        public string version { get; set; }
        public string eventCategory { get; set; }
        public string eventDetailType { get; set; }
        /// <summary>
        /// Typed as object so that any detail class fits; eventDetailType is the field that says
        /// which kind it holds.
        /// </summary>
        public object eventDetail { get; set; }
        public int sequenceNumber { get; set; }
        public DateTime dateTime { get; set; }
    }

    public class EventBuffer
    {
        public Originator originator { get; set; }
        public Event[] events { get; set; }
    }

    public class Activity
    {
        public DateTime currentDateTime { get; set; }
    }

    public class Originator
    {
        public string id { get; set; }
        public string version { get; set; }
        public string modelNumber { get; set; }
        public string appId { get; set; }
        public string appDeployedId { get; set; }
        public string appDeployedUuid { get; set; }
        public string appSessionUuid { get; set; }
        public string sysUuid { get; set; }
        public int sequenceNumber { get; set; }
        public Activity activity { get; set; }
    }

    public class SysInfoBase
    {
        public string sysUuid { get; set; }
        public string osName { get; set; }
    }

    public static class SysInfoBaseEvent
    {
        /// <summary>
        /// Created once with the class and never replaced; only its properties change.
        /// </summary>
        public static SysInfoBase Instance { get; } = new SysInfoBase();
    }

    public class PSDrSysInfo
    {
        public string psdrNTServiceVersion { get; set; }
        public string mPSDrLibraryVersion { get; set; }
    }

    public static class PsdrSysInfoEvent
    {
        public static PSDrSysInfo Instance { get; } = new PSDrSysInfo();
    }
}

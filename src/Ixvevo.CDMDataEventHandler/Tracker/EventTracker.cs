/*
 * Collects telemetry events for one session and sends them as a single payload. The expected order
 * is GetInstance, then InitializeTelemetry, which creates the event list and records two system
 * events. Then come any number of TrackEvent calls, and finally SendTelemetry. SendTelemetry wraps
 * the events with an originator record, writes a copy to the temp folder, uploads it and drops the
 * shared instance, so the next GetInstance starts a new session. OriginatorDetail keeps its own
 * static instance, which outlives these sessions.
 */
using Ixvevo.CDMDataEventHandler.Enums;
using Ixvevo.CDMDataEventHandler.Events;
using Ixvevo.CDMDataEventHandler.Schema;
using Ixvevo.CDMDataEventHandler.Sender;
using Ixvevo.CDMDataEventHandler.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvevo.CDMDataEventHandler.Tracker
{
    public sealed class EventTracker
    {
        private static EventTracker EventTrackerInstance;

        public List<Event> Events { get; set; }
        private string appVersion { get; set; }
        private string appDeployedUuid { get; set; }
        private string systemUuid { get; set; }

        /// <summary>
        /// Creates the shared tracker on first call, or on the first call after SendTelemetry has
        /// cleared it.
        /// </summary>
        public static EventTracker GetInstance()
        {
            if (EventTrackerInstance == null)
            {
                EventTrackerInstance = new EventTracker();
            }
            return EventTrackerInstance;
        }

        public void InitializeTelemetry(string deployedVersion, string deployedUuid, string psdrNTServiceVersion, string sysUuid, string operatingSystem)
        {
            LoggerUtil.LogEntry();

            // Events is created only here. TrackEvent uses Events.Count and SendTelemetry uses
            // Events.ToArray, so both need this call first.
            this.Events = new List<Event>();
            appVersion = deployedVersion;
            appDeployedUuid = deployedUuid;
            systemUuid = sysUuid;

            // Tracking the sysInfoBase event
            SysInfoBase sysInfoBase = SysInfoBaseEvent.Instance;
            // The system UUID is copied into the event only when it is non-empty and not
            // "unknown". Otherwise sysInfoBase keeps whatever value it already had.
            if (!string.IsNullOrEmpty(sysUuid) && sysUuid != "unknown")
            {
                sysInfoBase.sysUuid = SchemaUtil.ValidateUUIDAndFix(sysUuid);
            }
            sysInfoBase.osName = operatingSystem;
            TrackEvent(JsonConvert.SerializeObject(sysInfoBase), "sysInfoBase");

            PSDrSysInfo psdrSysInfo = PsdrSysInfoEvent.Instance;

            // Both version strings pass through SchemaUtil with the same character-class pattern
            // before they are stored.
            psdrSysInfo.psdrNTServiceVersion = SchemaUtil.ValidateDataPatternAndFix(psdrNTServiceVersion, "[^a-zA-Z0-9.:-]*", 0);
            psdrSysInfo.mPSDrLibraryVersion = SchemaUtil.ValidateDataPatternAndFix(deployedVersion, "[^a-zA-Z0-9.:-]*", 0);
            // Null fields are left out of this event's JSON. The sysInfoBase event above uses
            // default settings, so its nulls are written.
            TrackEvent(JsonConvert.SerializeObject(psdrSysInfo, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), "psdrSystemInformation");

            LoggerUtil.LogExit();
        }

        public void TrackEvent(string jsonData, string eventName)
        {
            LoggerUtil.LogEntry();
            string eventVersion = String.Empty;
            string eventDetailType = String.Empty;

            // Looks up "<eventName>_version" and "<eventName>_type" in Constants.EventProperty. A
            // missing key leaves the value null, not empty.
            Constants.EventProperty.TryGetValue(eventName + "_version", out eventVersion);
            Constants.EventProperty.TryGetValue(eventName + "_type", out eventDetailType);

            // eventDetail holds parsed JSON rather than the raw string, so it is written as a
            // nested object in the payload. sequenceNumber is the list size plus one, so the first
            // event is 1 and the third is 3.
            Event eventInstance = new Event
            {
                version = eventVersion,
                eventCategory = eventName,
                eventDetailType = eventDetailType,
                eventDetail = JsonConvert.DeserializeObject(jsonData),
                sequenceNumber = Events.Count + 1,
                dateTime = DateTime.Now.ToUniversalTime()
            };
            // Keeps whole milliseconds only. A tick count ending in 4321 loses those 4321 ticks.
            eventInstance.dateTime = eventInstance.dateTime.AddTicks((-1 * eventInstance.dateTime.Ticks) % TimeSpan.TicksPerMillisecond);
            Events.Add(eventInstance);

            LoggerUtil.LogExit();
        }

        public void SendTelemetry()
        {
            LoggerUtil.LogEntry();
            // The originator is shared across sessions. This call refreshes its deployment fields
            // from the values stored by InitializeTelemetry.
            var originatorDetail = OriginatorDetail.GetInstance(appVersion, appDeployedUuid, systemUuid);

            var eventBuffer = new EventBuffer
            {
                originator = originatorDetail,
                events = Events.ToArray()
            };

            var jsonEventBuffer = JsonConvert.SerializeObject(eventBuffer, Formatting.Indented);
            // The indented payload is written to disk before the upload starts, so a copy exists
            // even if the upload fails.
            DumpData(jsonEventBuffer);
            Task task = new Task(() =>
            {
                // The upload's true/false result is discarded. Exceptions inside it are already
                // caught and logged by UploadData.
                TelemetrySender.UploadData(jsonEventBuffer);
            });
            task.Start();

            // This is design to start new session in case of sendTelemetry request is reliable.
            EventTrackerInstance = null;
            // Blocks until the upload task finishes, so SendTelemetry returns only after every
            // upload attempt.
            task.Wait();
            LoggerUtil.LogExit();
        }

        private void DumpData(string payload)
        {
            LoggerUtil.LogEntry();
            try
            {
                Guid guid = Guid.NewGuid();
                string fileName = "psdr_payload_" + guid.ToString() + ".json";
                // GetTempPath ends with a directory separator, so plain concatenation forms a
                // valid path. The new GUID gives each dump its own file. A write error is only
                // logged.
                File.WriteAllText(Path.GetTempPath() + fileName, payload);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
        }
    }

    public sealed class OriginatorDetail : Originator
    {
        private static Originator OriginatorInstance;

        /// <summary>
        /// The first call builds the instance, and later calls reuse it. appDeployedId and
        /// appDeployedUuid are overwritten on every call. sysUuid changes only for a value that is
        /// non-empty and not "unknown", so an earlier valid value is kept otherwise.
        /// </summary>
        public static Originator GetInstance(string appVersion, string appDeployedUuid, string sysUuid)
        {
            LoggerUtil.LogEntry();
            if (OriginatorInstance == null)
            {
                OriginatorInstance = new OriginatorDetail();
            }

            OriginatorInstance.appDeployedId = "mPSDr/5.0";
            OriginatorInstance.appDeployedUuid = appDeployedUuid;
            if (!string.IsNullOrEmpty(sysUuid) && sysUuid != "unknown")
            {
                OriginatorInstance.sysUuid = sysUuid;
            }
            LoggerUtil.LogExit();
            return OriginatorInstance;
        }

        /// <summary>
        /// Runs once per process, because the instance is stored statically. The session UUID and
        /// activity time set here therefore stay the same for every later payload.
        /// </summary>
        private OriginatorDetail() :
            base()
        {
            LoggerUtil.LogEntry();
            string originatorID = String.Empty;
            // A missing "Originator_id" or "Originator_version" key leaves the matching field
            // null.
            Constants.EventProperty.TryGetValue("Originator_id", out originatorID);
            id = originatorID;

            string originatorVersion = String.Empty;
            Constants.EventProperty.TryGetValue("Originator_version", out originatorVersion);
            version = originatorVersion;

            string modelNo = Ixvevo.DataCollection.SystemInfo.GetInstance().GetSystemSKU();
            // modelNumber is set only when the system SKU is non-empty. Otherwise the base class
            // value stays.
            if (!string.IsNullOrEmpty(modelNo))
            {
                modelNumber = modelNo;
            }

            appId = "HPPrintScanDr/1.0.debug";
            appSessionUuid = Guid.NewGuid().ToString();
            sequenceNumber = 0;
            activity = new Activity
            {
                currentDateTime = DateTime.Now.ToUniversalTime()
            };
            // Same millisecond truncation as for event times, so both kinds of timestamp share one
            // precision.
            activity.currentDateTime = activity.currentDateTime.AddTicks((-1 * activity.currentDateTime.Ticks) % TimeSpan.TicksPerMillisecond);
            LoggerUtil.LogExit();
        }
    }
}

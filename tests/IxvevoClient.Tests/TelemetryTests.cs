/*
 * Checks the telemetry path end to end. EventTracker builds an event buffer, and TelemetrySender
 * posts it to a local HttpListener from TelemetryService, which keeps each accepted body as one
 * file in _received. Each test gets a fresh listener on the port of the "pie" URL in Constants and
 * an emptied folder, and Dispose closes it. The listener answers 202 only for a POST to its client
 * path whose JSON body has an originator object and an events array, so a refused upload leaves no
 * file. The last two tests check UUID fixing and the Security helpers without the network.
 */
using System;
using System.IO;
using System.Net;
using Ixvevo.CDMDataEventHandler.Enums;
using Ixvevo.CDMDataEventHandler.Schema;
using Ixvevo.CDMDataEventHandler.Sender;
using Ixvevo.CDMDataEventHandler.Tracker;
using Ixvevo.CDMDataEventHandler.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace IxvevoClient.Tests
{
    /// <summary>Runs against the telemetry stand-in, started on the port that the program's settings name.</summary>
    public class TelemetryTests : IDisposable
    {
        /// <summary>
        /// This is a subdirectory of TestState.Folder, which Reset's file loop does not clear; that
        /// is why the constructor deletes it.
        /// </summary>
        private readonly string _received = Path.Combine(TestState.Folder, "telemetry");
        private readonly HttpListener _service;

        public TelemetryTests()
        {
            if (Directory.Exists(_received)) { Directory.Delete(_received, true); }
            // Start creates the folder again before it begins listening.
            _service = TelemetryService.TelemetryService.Start(new Uri(Constants.TelemetryServiceUrlMap["pie"]).Port, _received);
        }

        public void Dispose() { _service.Close(); }

        /// <summary>
        /// Asserts exactly one accepted upload before parsing it, so a test that posted twice or
        /// not at all fails here.
        /// </summary>
        private JObject Received()
        {
            string[] files = Directory.GetFiles(_received);
            Assert.Single(files);
            return JObject.Parse(File.ReadAllText(files[0]));
        }

        [Fact]
        public void TrackedEventsReachTheServiceWithTheOriginator()
        {
            EventTracker.GetInstance().InitializeTelemetry("5.0.1 beta", "3f2a9c1e-0b7d-4e55-9a61-2c8d4b7e9f10", "12.4.0 (build 7)", "{4C4C4544-0042-3510-8052-B4C04F4D3732}", "Windows 10 Pro");
            EventTracker.GetInstance().SendTelemetry();

            JObject body = Received();
            Assert.Equal("com.ixvevo.cdm.originator.client", (string)body["originator"]["id"]);
            Assert.Equal("1.0.0", (string)body["originator"]["version"]);
            Assert.Equal("3f2a9c1e-0b7d-4e55-9a61-2c8d4b7e9f10", (string)body["originator"]["appDeployedUuid"]);
            JArray events = (JArray)body["events"];
            Assert.Equal(2, events.Count);
            string[] categories = { "sysInfoBase", "psdrSystemInformation" };
            for (int i = 0; i < categories.Length; i++)
            {
                Assert.Equal("1.0.0", (string)events[i]["version"]);
                Assert.Equal(categories[i], (string)events[i]["eventCategory"]);
                Assert.Equal("com.ixvevo.cdm.event." + categories[i] + ".type." + categories[i], (string)events[i]["eventDetailType"]);
                Assert.Equal(i + 1, (int)events[i]["sequenceNumber"]);
            }
            // The braced upper-case UUID given to InitializeTelemetry is expected back in lower
            // case without braces, and the versions lose spaces and parentheses: "5.0.1 beta"
            // becomes "5.0.1beta" and "12.4.0 (build 7)" becomes "12.4.0build7".
            Assert.Equal("4c4c4544-0042-3510-8052-b4c04f4d3732", (string)events[0]["eventDetail"]["sysUuid"]);
            Assert.Equal("5.0.1beta", (string)events[1]["eventDetail"]["mPSDrLibraryVersion"]);
            Assert.Equal("12.4.0build7", (string)events[1]["eventDetail"]["psdrNTServiceVersion"]);
        }

        [Fact]
        public void ACallersOwnEventDetailIsSentAfterTheSystemEvents()
        {
            EventTracker.GetInstance().InitializeTelemetry("5.0.1", "3f2a9c1e-0b7d-4e55-9a61-2c8d4b7e9f10", "12.4.0", "unknown", "Windows 10 Pro");
            EventTracker.GetInstance().TrackEvent(JsonConvert.SerializeObject(new DeviceInfo { printerModelName = "Office Printer 400" }), "deviceInfo");
            EventTracker.GetInstance().SendTelemetry();

            JToken deviceEvent = Received()["events"][2];
            Assert.Equal("deviceInfo", (string)deviceEvent["eventCategory"]);
            // The two system events take sequence numbers 1 and 2, so the caller's event comes
            // third.
            Assert.Equal(3, (int)deviceEvent["sequenceNumber"]);
            Assert.Equal("Office Printer 400", (string)deviceEvent["eventDetail"]["printerModelName"]);
        }

        [Fact]
        public void AnEmptyOrRefusedPayloadGivesFalse()
        {
            Assert.False(TelemetrySender.UploadData(""));
            // This body has no originator object, so the listener answers 400 and keeps no file.
            Assert.False(TelemetrySender.UploadData("{ \"events\": [] }"));
            Assert.Empty(Directory.GetFiles(_received));
        }

        [Fact]
        public void TheServiceNameIsReadFromTheConfigFile()
        {
            const string payload = "{ \"originator\": {}, \"events\": [] }";
            // The config file sits in the temp folder and is deleted in finally, so it cannot
            // steer later uploads.
            string configFile = Path.GetTempPath() + "HpCdmTelemetryServiceConfig.json";
            try
            {
                File.WriteAllText(configFile, "{ \"telemetryService\": \"PIE\" }");
                Assert.True(TelemetrySender.UploadData(payload));
                File.WriteAllText(configFile, "{ \"telemetryService\": \"stage\" }");
                // The test expects the upper-case "PIE" to reach this listener and "stage" not to.
                Assert.False(TelemetrySender.UploadData(payload));
            }
            finally { File.Delete(configFile); }
        }

        [Fact]
        public void AValueThatIsNoUuidGivesTheUnknownUuid()
        {
            Assert.Equal("00000000-0000-0000-0000-000000000000", SchemaUtil.ValidateUUIDAndFix("Unknown"));
        }

        [Fact]
        public void EncryptedTextDecryptsAndAPlaceholderDecryptsToEmpty()
        {
            Assert.Equal("client:secret", Security.Decrypt(Security.Encrypt("client:secret", "key"), "key"));
            Assert.Equal("", Security.Decrypt("<ENCRYPTED_CLIENT_CREDENTIAL>", "<ENCRYPTION_KEY>"));
        }
    }
}

/*
 * Uploads a telemetry JSON payload over HTTP. The target URL comes from a service name: a default
 * value, or one read from a JSON config file in the temp folder. That name is looked up in
 * Constants.TelemetryServiceUrlMap and a fixed API path is appended. If the caller passes no
 * credential, one is decrypted through Security.Decrypt. Every failure is logged and turned into a
 * false or empty result instead of an exception.
 */
using Ixvevo.CDMDataEventHandler.Enums;
using Ixvevo.CDMDataEventHandler.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Ixvevo.CDMDataEventHandler.Sender
{
    public static class TelemetrySender
    {
        /// <summary>
        /// Upload Data to Telemetry Service
        /// </summary>
        /// <param name="payload"></param>
        /// <param name="clientCredential"></param>
        public static bool UploadData(string payload, string clientCredential = "")
        {
            LoggerUtil.LogEntry();
            bool isSucceeded = false;

            // Validate the payload
            if (string.IsNullOrEmpty(payload))
            {
                LoggerUtil.LogError("Provided payload is empty.");
                return isSucceeded;
            }

            try
            {
                var urlServiceApi = GetTelemetryServiceUrl();
                if (!string.IsNullOrEmpty(urlServiceApi))
                {
                    // A credential supplied by the caller is used as is. Decryption runs only when
                    // the argument is null or empty.
                    if (string.IsNullOrEmpty(clientCredential))
                    {
                        // Get the Client Credential
                        clientCredential = Security.Decrypt("<ENCRYPTED_CLIENT_CREDENTIAL>", "<ENCRYPTION_KEY>");
                    }

                    // Upload Telemetry 
                    var retryCount = 3;

                    // Up to three attempts, with no delay between them. An exception from
                    // HttpUtil.UploadData leaves the loop through the outer catch, so that attempt
                    // is not retried.
                    for (var trialCount = 1; trialCount <= retryCount; trialCount++)
                    {
                        var responseData = HttpUtil.UploadData(payload, clientCredential, urlServiceApi);

                        // Only 200 and 202 count as success. A 201 or 204, for example, is retried
                        // and, if repeated, ends with false. The response is logged only on
                        // success.
                        if (200 == responseData.StatusCode || 202 == responseData.StatusCode)
                        {
                            isSucceeded = true;
                            LoggerUtil.LogInfo(String.Format("Upload data response. StatusCode={0}, Message={1}", responseData.StatusCode, responseData.Message));
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return isSucceeded;
        }

        /// <summary>
        /// Fetch the Telemetry Service target url
        /// </summary>
        /// <returns></returns>
        private static string GetTelemetryServiceUrl()
        {
            string telemetryServiceUrl = string.Empty;

            try
            {
                // Set default as 'prod'
                var serviceName = "pie";

                // Create the file Path
                var filePath = Path.Combine(Path.GetTempPath(), "HpCdmTelemetryServiceConfig.json");

                // Fetch the Telemetry Service Name if file exist
                if (File.Exists(filePath))
                {
                    // Any read, parse or lookup error in this block jumps to the catch, which
                    // makes the method return an empty string.
                    var json = File.ReadAllText(filePath);
                    JObject serviceConfig = JObject.Parse(json);
                    serviceName = serviceConfig["telemetryService"].Value<string>().ToLower();
                    LoggerUtil.LogInfo("Reading Telemetry Service Name from file, filePath = " + filePath);
                }

                // Fetch the service url based on the service name
                Constants.TelemetryServiceUrlMap.TryGetValue(serviceName, out telemetryServiceUrl);

                // Concatenate with api path
                telemetryServiceUrl += "/v1/telemetry/client";
            }
            catch (Exception ex)
            {
                // Clearing the value on error makes UploadData skip the upload and return false.
                telemetryServiceUrl = string.Empty;
                LoggerUtil.LogException(ex);
            }

            return telemetryServiceUrl;
        }

        /// <summary>
        /// Generate encoded Client Base64EncodedClientCredential
        /// </summary>
        /// <returns>null or Base64EncodedClientCredential</returns>
        private static string GetBase64EncodedClientCredential()
        {
            string clientCredential = string.Empty;

            try
            {
                var accessKey = Security.Decrypt("<ENCRYPTED_CLIENT_CREDENTIAL>", "<ENCRYPTION_KEY>");
                var accessSecret = Security.Decrypt("<ENCRYPTED_ACCESS_SECRET>", "<ENCRYPTION_KEY>");
                clientCredential = Convert.ToBase64String(Encoding.ASCII.GetBytes(String.Format(CultureInfo.InvariantCulture, accessKey + ":" + accessSecret)));
                LoggerUtil.LogInfo("Generated client credential successfully.");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            return clientCredential;
        }
    }
}

/*
 * Sends a JSON body by HTTP POST and turns every outcome into a ResponseData of status code and
 * message, so callers check numbers instead of catching exceptions. A reply gives its status and
 * body, an HTTP error gives its status and the exception text, and any other failure gives 0.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace Ixvevo.CDMDataEventHandler.Utils
{
    public class ResponseData
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }

    public static class HttpUtil
    {
        /// <summary>
        /// POSTs the JSON payload. A failed connection gives status code 0 and the error's message.
        /// </summary>
        public static ResponseData UploadData(string payload, string clientCredential, string url)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "POST";
                request.ContentType = "application/json";
                // The credential is sent, exactly as given, as the whole Authorization header
                // value; null or empty sends no header.
                if (!string.IsNullOrEmpty(clientCredential)) { request.Headers[HttpRequestHeader.Authorization] = clientCredential; }
                byte[] body = Encoding.UTF8.GetBytes(payload);
                using (Stream stream = request.GetRequestStream()) { stream.Write(body, 0, body.Length); }
                // For 4xx and 5xx replies GetResponse throws a WebException, so only success
                // statuses reach the return below.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    return new ResponseData { StatusCode = (int)response.StatusCode, Message = reader.ReadToEnd() };
                }
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse response)
            {
                // For example, a 404 reply gives StatusCode 404 and the exception's message, not
                // the reply body.
                return new ResponseData { StatusCode = (int)response.StatusCode, Message = ex.Message };
            }
            catch (Exception ex)
            {
                // Covers a refused connection, a malformed URL, or a non-HTTP scheme such as
                // file:, whose request is not an HttpWebRequest and so fails the cast.
                return new ResponseData { StatusCode = 0, Message = ex.Message };
            }
        }
    }
}

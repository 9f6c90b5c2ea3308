// Stand-in for the telemetry service, a server with no counterpart here. Usage: TelemetryService PORT
// FOLDER. It answers POST /v1/telemetry/client with 202 when the body is JSON with an originator
// object and an events array, keeping that body as a file in FOLDER, and with 400 to anything else.
// It asks for no credential.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace TelemetryService
{
    public static class TelemetryService
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2) { Console.WriteLine("usage: TelemetryService PORT FOLDER"); return 1; }
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Listening on port " + args[0] + ", keeping accepted payloads in " + args[1]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }

        public static HttpListener Start(int port, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            listener.BeginGetContext(Answer, Tuple.Create(listener, folder));
            return listener;
        }

        private static void Answer(IAsyncResult result)
        {
            var (listener, folder) = (Tuple<HttpListener, string>)result.AsyncState;
            HttpListenerContext context;
            try { context = listener.EndGetContext(result); }
            catch (Exception) { return; }
            listener.BeginGetContext(Answer, result.AsyncState);

            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) { body = reader.ReadToEnd(); }
            bool accepted = context.Request.HttpMethod == "POST" && context.Request.Url.AbsolutePath == "/v1/telemetry/client" && IsEventBuffer(body);
            if (accepted) { File.WriteAllText(Path.Combine(folder, "payload_" + Guid.NewGuid().ToString("N") + ".json"), body); }
            context.Response.StatusCode = accepted ? 202 : 400;
            byte[] answer = Encoding.UTF8.GetBytes(accepted ? "Accepted" : "Bad Request");
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        private static bool IsEventBuffer(string body)
        {
            JObject buffer;
            try { buffer = JObject.Parse(body); }
            catch (Exception) { return false; }
            return buffer["originator"] is JObject && buffer["events"] is JArray;
        }
    }
}

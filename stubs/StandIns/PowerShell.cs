// Stand-in for System.Management.Automation, whose PowerShell host and troubleshooting platform
// exist only on Windows: only what the program calls, running Get-TroubleshootingPack and
// Invoke-TroubleshootingPack as the platform would for the one pack it holds, "Audio". The root
// causes come from the Core Audio stand-in's state for the device kind that the answer file names.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CoreAudio;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly List<KeyValuePair<string, Dictionary<string, object>>> _commands = new List<KeyValuePair<string, Dictionary<string, object>>>();
        private volatile bool _stopped;

        public bool HadErrors { get; private set; }

        public static PowerShell Create() { return new PowerShell(); }

        public PowerShell AddCommand(string cmdlet)
        {
            _commands.Add(new KeyValuePair<string, Dictionary<string, object>>(cmdlet, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)));
            return this;
        }

        public PowerShell AddParameter(string name, object value) { _commands.Last().Value[name] = value; return this; }

        public PowerShell AddParameter(string name) { return AddParameter(name, true); }

        public IAsyncResult BeginInvoke() { return Task.Run(() => Invoke()); }

        /// <summary>
        /// Only sets a flag that is read before each command, so a command already running
        /// finishes. The real Stop halts the running pipeline and waits for it to stop.
        /// </summary>
        public void Stop() { _stopped = true; }

        /// <summary>
        /// Frees nothing, whereas the real Dispose also disposes the runspace it created.
        /// </summary>
        public void Dispose() { }

        private void Invoke()
        {
            object input = null;
            foreach (var command in _commands)
            {
                if (_stopped || HadErrors) { return; }
                switch (command.Key)
                {
                    case "Get-TroubleshootingPack":   input = GetTroubleshootingPack((string)command.Value["Path"]); break;
                    case "Invoke-TroubleshootingPack": InvokeTroubleshootingPack((string)input, command.Value); break;
                    default: HadErrors = true; break;
                }
            }
        }

        private string GetTroubleshootingPack(string path)
        {
            string pack = path.Split('\\', '/').Last(p => p.Length > 0);
            if (pack != "Audio") { HadErrors = true; }
            return pack;
        }

        private void InvokeTroubleshootingPack(string pack, Dictionary<string, object> parameters)
        {
            string answerFile = (string)parameters["AnswerFile"], result = (string)parameters["Result"];
            if (!File.Exists(answerFile)) { HadErrors = true; return; }

            string kind = XDocument.Load(answerFile).Descendants("Value").First().Value;
            string flow = kind == "recording" ? "capture" : "render";
            var rootCauses = new List<XElement>();

            AudioState.Change(state =>
            {
                List<AudioEndpoint> endpoints = state.endpoints.Where(e => e.flow == flow).ToList();
                rootCauses.Add(RootCause("RC_NoDevice", "No " + kind + " device is installed", endpoints.Count == 0, false));
                foreach (AudioEndpoint endpoint in endpoints.Where(e => !e.enabled))
                {
                    endpoint.enabled = true;
                    rootCauses.Add(RootCause("RC_DeviceDisabled", "The " + kind + " device " + endpoint.name + " is disabled", true, true));
                }
            });

            Directory.CreateDirectory(result);
            new XDocument(new XElement("ResultReport", new XAttribute("Pack", pack), rootCauses)).Save(Path.Combine(result, "ResultReport.xml"));
            new XDocument(new XElement("DebugReport", new XAttribute("AnswerFile", answerFile))).Save(Path.Combine(result, "DebugReport.xml"));
            File.WriteAllText(Path.Combine(result, "results.xsl"), "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"/>");
            File.WriteAllText(Path.Combine(result, "Registry log.txt"), "");
        }

        private static XElement RootCause(string id, string name, bool detected, bool resolved)
        {
            return new XElement("RootCause", new XAttribute("ID", id), new XAttribute("Name", name),
                                new XAttribute("Detected", detected), new XAttribute("Resolved", resolved));
        }
    }
}

/*
 * Models a troubleshooter run. The path constructor reads every RootCause element of a result
 * report XML file, fixes applied afterwards are appended as text, and a Windows version error can
 * be set instead. HasErrors looks only at root causes, not at fixes or the version error.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace TelteVel.Models
{
    public class RootCause
    {
        public string Name     { get; set; }
        public bool   Detected { get; set; }
        public bool   Resolved { get; set; }
    }

    /// <summary>
    /// What a troubleshooter found (the root causes of its ResultReport.xml) and the fixes made
    /// after it.
    /// </summary>
    public class EasyFixResultReport
    {
        public List<RootCause> RootCauses          { get; } = new List<RootCause>();
        public List<string>    Fixes               { get; } = new List<string>();
        public string          WindowsVersionError { get; set; }

        /// <summary>True when a detected root cause stayed unresolved.</summary>
        public bool HasErrors { get { return RootCauses.Any(rootCause => rootCause.Detected && !rootCause.Resolved); } }

        public EasyFixResultReport() {}

        public EasyFixResultReport(string resultReportPath)
        {
            // Descendants finds RootCause elements at any depth, in document order; a file with
            // none leaves the list empty.
            foreach (XElement rootCause in XDocument.Load(resultReportPath).Descendants("RootCause"))
            {
                // A missing Name gives null, but a missing Detected or Resolved attribute makes
                // the bool cast throw. Text that is not a boolean such as true, false, 1 or 0
                // throws a FormatException.
                RootCauses.Add(new RootCause { Name     = (string)rootCause.Attribute("Name"),
                                               Detected = (bool)rootCause.Attribute("Detected"),
                                               Resolved = (bool)rootCause.Attribute("Resolved") });
            }
        }

        /// <summary>
        /// Each call appends again, so two calls list the fix twice.
        /// </summary>
        public void FixLowLevelVolumeResult()        { Fixes.Add("Low volume raised"); }
        public void FixApplicationMuteVolumeResult() { Fixes.Add("Muted device or applications unmuted"); }
    }
}

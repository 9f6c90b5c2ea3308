using System;
using System.Text.RegularExpressions;

namespace Ixvevo.CDMDataEventHandler.Utils
{
    public static class SchemaUtil
    {
        /// <summary>The UUID in lower-case 8-4-4-4-12 form; a value that is no UUID gives the schema's unknown UUID.</summary>
        public static string ValidateUUIDAndFix(string uuid)
        {
            return Guid.TryParse(uuid, out Guid guid) ? guid.ToString() : Guid.Empty.ToString();
        }

        /// <summary>Removes what the pattern matches.</summary>
        public static string ValidateDataPatternAndFix(string value, string pattern, RegexOptions options)
        {
            return Regex.Replace(value, pattern, string.Empty, options);
        }
    }
}

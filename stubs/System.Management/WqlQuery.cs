// Stand-in for Windows WMI (System.Management), used when not on Windows:
// parses the WQL the stand-in evaluates: SELECT * FROM Class [WHERE Prop = 'value' [AND Prop2 = 'value2' ...]].
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal class WqlQuery
    {
        private const string CONDITION = @"(?<name>\w+)\s*=\s*'(?<value>[^']*)'";

        private static readonly Regex _selectPattern = new Regex(
            @"^\s*SELECT\s+\*\s+FROM\s+(?<class>\w+)(?:\s+WHERE\s+" + CONDITION + @"(?:\s+AND\s+" + CONDITION + @")*)?\s*$",
            RegexOptions.IgnoreCase);

        public string ClassName { get; private set; }

        /// <summary>
        /// Equality tests, all of which an instance must pass (property name, value).
        /// </summary>
        public List<KeyValuePair<string, string>> Conditions { get; } = new List<KeyValuePair<string, string>>();

        public static WqlQuery Parse(string queryString)
        {
            Match match = _selectPattern.Match(queryString ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }

            WqlQuery query = new WqlQuery { ClassName = match.Groups["class"].Value };
            CaptureCollection names = match.Groups["name"].Captures;
            CaptureCollection values = match.Groups["value"].Captures;
            for (int i = 0; i < names.Count; i++)
            {
                query.Conditions.Add(new KeyValuePair<string, string>(names[i].Value, values[i].Value));
            }

            return query;
        }
    }
}

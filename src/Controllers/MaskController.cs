using Intel.DSA.CommonCore.Interfaces;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Intel.DSA.CommonCore.Controllers
{
    /// <summary>
    /// Reads versions that System.Version rejects, such as "1.2a.3" or "31.0.101.4091 (DCH)".
    /// </summary>
    public static class MaskController
    {
        private static readonly Regex _numberPattern = new Regex(@"\d+", RegexOptions.Compiled);

        /// <summary>
        /// Returns the numeric components of a version, in order; empty when it has none.
        /// A mask ("x.x.0.x") keeps the components whose mask entry is x; a null mask keeps all.
        /// </summary>
        public static int[] ApplyComparisonMask(string version, string mask, ILogging logging)
        {
            var components = new List<int>();
            if (version == null)
            {
                return components.ToArray();
            }

            string[] maskEntries = mask?.Split('.');
            int index = 0;
            foreach (Match match in _numberPattern.Matches(version))
            {
                bool keep = maskEntries == null || (index < maskEntries.Length && maskEntries[index].Trim().ToLowerInvariant() == "x");
                index++;
                if (!keep)
                {
                    continue;
                }

                if (int.TryParse(match.Value, out int component))
                {
                    components.Add(component);
                }
                else
                {
                    logging?.TraceWarning($"Version component {match.Value} of {version} is out of range", typeof(MaskController));
                }
            }

            return components.ToArray();
        }
    }
}

using System.Linq;
using System.Text;

namespace Intel.DSA.CommonCore.Models.Network
{
    /// <summary>
    /// The User-Agent of installation telemetry requests:
    /// ProgramName/ProgramVersion (InstallationId; InvokedProgram; RequestInitiator; InstalledDsaVersion),
    /// absent parts left out
    /// </summary>
    public class UserAgent
    {
        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }

        public string InstallationId { get; set; }

        public string InvokedProgram { get; set; }

        public string RequestInitiator { get; set; }

        public string InstalledDsaVersion { get; set; }

        public override string ToString()
        {
            var builder = new StringBuilder(ToToken(ProgramName));
            if (!string.IsNullOrWhiteSpace(ProgramVersion))
            {
                builder.Append('/').Append(ToToken(ProgramVersion));
            }

            var comments = new[] { InstallationId, InvokedProgram, RequestInitiator, InstalledDsaVersion }
                .Where(comment => !string.IsNullOrWhiteSpace(comment))
                .Select(ToComment)
                .ToArray();
            if (comments.Length > 0)
            {
                builder.Append(" (").Append(string.Join("; ", comments)).Append(')');
            }

            return builder.ToString();
        }

        /// <summary>
        /// A product token: no white space, separators or control characters
        /// </summary>
        private static string ToToken(string value)
        {
            var builder = new StringBuilder();
            foreach (var character in (value ?? string.Empty).Trim())
            {
                if (character > ' ' && character < 127 && "()<>@,;:\\\"/[]?={}".IndexOf(character) < 0)
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// A part of the comment: no parentheses, part separator or control characters
        /// </summary>
        private static string ToComment(string value)
        {
            var builder = new StringBuilder();
            foreach (var character in value.Trim())
            {
                if (character >= ' ' && character < 127 && "();\\".IndexOf(character) < 0)
                {
                    builder.Append(character);
                }
            }

            return builder.ToString();
        }
    }
}

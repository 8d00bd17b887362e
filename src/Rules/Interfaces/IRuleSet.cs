using DSAClientCore.Models;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Rules.Models;
using Intel.DSA.Common.Rules.Enums;
using System.Collections.Generic;

namespace Intel.DSA.CommonCore.Rules.Interfaces
{
    /// <summary>
    /// Rule sets run in ascending Order. The services and dictionaries are settable properties, so
    /// they are assigned only after the constructor has run and must not be used there.
    /// Translations are keyed by HintID, and ConfigurationFiles are keyed by file name and hold raw
    /// bytes.
    /// </summary>
    public interface IRuleSet : IRuleEvents
    {
        /// <summary>
        /// The name of the set of rules.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The order of the rule set.
        /// With lower numbers being run first.
        /// </summary>
        int Order { get; }

        /// <summary>
        /// Reference to the CommonCore logging
        /// </summary>
        ILogging Logging { get; set; }

        /// <summary>
        /// Reference to the CommonCore telemetry
        /// </summary>
        ITelemetry Telemetry { get; set; }

        /// <summary>
        /// Reference to the CommonCore localization
        /// </summary>
        ILocalization Localization { get; set; }

        /// <summary>
        /// <para>The translations of the rule set.</para>
        /// <para>Type: Dictionary&lt;string {HintID}, string&gt;</para>
        /// </summary>
        Dictionary<string, string> Translations { get; set; }

        /// <summary>
        /// <para>If the RuleSet provides any file resources, set it up and DSA will make it available to the user.</para>
        /// <para>Type: Dictionary&lt;string {file name}, byte[] data&gt;</para>
        /// </summary>
        Dictionary<string, byte[]> ConfigurationFiles { get; set; }

        /// <summary>
        /// Reference to the CommonCore registry
        /// </summary>
        IRegistry Registry { get; set; }
    }
}

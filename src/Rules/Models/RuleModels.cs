namespace Intel.DSA.CommonCore.Rules.Models
{
    // Passed to the rule sets through IRuleEvents; their content is the rule sets' own.

    public class DeviceDriverConfigurationPair
    {
    }

    public class OemSupportContactInfo
    {
    }
}

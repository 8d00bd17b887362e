namespace DSAClientCore.Models
{
    // The types the rule-set contract (IRuleEvents, IRuleSet) passes to the rule sets; their content is the rule sets' own.

    public class MutableDevice
    {
    }

    /// <summary>
    /// Like every class here it has no members, so no data passes through it.
    /// </summary>
    public class MutableUpdate
    {
    }

    public class MutableDeviceComponent
    {
    }

    public class SystemInventory
    {
    }

    public class Application
    {
    }

    public class UpdateInstall
    {
    }

    public class SystemComponent
    {
    }

    public class Message
    {
    }

    public class Notification
    {
    }
}

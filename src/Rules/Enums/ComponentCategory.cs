/*
 * Names the component kinds a software configuration component can have.
 */
namespace Intel.DSA.CommonCore.Rules.Enums
{
    public enum ComponentCategory
    {
        Graphics,
        Bios,
    }
}

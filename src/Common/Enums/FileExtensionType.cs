/*
 * Enumerates five file extension kinds, numbered from zero in declared order.
 */
namespace Intel.DSA.Common.Enums
{
    public enum FileExtensionType
    {
        EXE,
        ZIP,
        MSI,
        MSU,
        CAB,
    }
}

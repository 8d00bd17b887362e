/*
 * Names the three periods a notification frequency can use: day, week or month.
 */
namespace Intel.DSA.CommonCore.Enums
{
    public enum NotificationFrequencyEnum
    {
        perDay,
        perWeek,
        perMonth,
    }
}

/*
 * Immutable pair of new and total counts, compared by value as a record.
 */
namespace XdOnePlusComms.Models
{
    public record XdOnePlusEventsCount(uint New, uint Total)
    {
        public override string ToString() => $"New = {New}, Total = {Total}";
    }
}

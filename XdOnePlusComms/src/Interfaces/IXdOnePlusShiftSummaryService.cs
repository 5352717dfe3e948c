using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces
{
    /// <summary>
    /// Defines behaviour for services responsible for shift summary data.
    /// </summary>
    public interface IXdOnePlusShiftSummaryService
    {
        /// <summary>
        /// Parses a shift summary reply into a single summary record.
        /// </summary>
        XdOnePlusShiftSummary GenerateShiftSummary(byte[] data);

        /// <summary>
        /// Parses the reply that reports how many shift summary records the device holds.
        /// </summary>
        XdOnePlusEventsCount GenerateShiftSummaryCount(byte[] data);

    }
}

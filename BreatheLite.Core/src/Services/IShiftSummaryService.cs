using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the shift summaries downloaded from devices and reads them back.
/// </summary>
public interface IShiftSummaryService
{
    Task<List<ShiftSummary>?> GetAsync(string serialNumber, DateTime startDate, DateTime endDate, Units units, bool utcTime = false);

    Task<int> InsertAsync(string serialNumber, XdOnePlusShiftSummary item);

    Task<int> InsertAsync(string serialNumber, List<XdOnePlusShiftSummary> items);
}

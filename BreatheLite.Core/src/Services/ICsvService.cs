using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Services;

/// <summary>
/// Exports telemetry to CSV files.
/// </summary>
public interface ICsvService
{
    Task<bool> ExportAsync(XdOneDevice device, PmSizes pmSize, Units units, DateTime startDate, DateTime endDate);
}

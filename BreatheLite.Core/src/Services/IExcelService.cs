using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;

namespace BreatheLite.Core.Services;

/// <summary>
/// Exports telemetry to Excel workbooks.
/// </summary>
public interface IExcelService
{
    Task<bool> ExportAsync(List<XdOneDevice> devices, DateTime startDate, DateTime endData, Units units);

    Task<bool> ExportAsync(XdOneDevice device, InCabTest inCabTest);
}

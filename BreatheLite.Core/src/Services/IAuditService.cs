using BreatheLite.Core.Models;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the audit events downloaded from devices and reads them back.
/// </summary>
public interface IAuditService
{
    Task<List<Audit>> GetAllAsync(string serialNumber);

    Task<Audit> GetAsync(string serialNumber, DateTime startDate, DateTime endDate);

    Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber);
}

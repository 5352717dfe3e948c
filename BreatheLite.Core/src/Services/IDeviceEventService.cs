using BreatheLite.Core.Models;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the events downloaded from devices and reads them back.
/// </summary>
public interface IDeviceEventService
{
    Task<List<DeviceEvent>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate);

    Task<List<DeviceEvent>> GetAsync(List<string> serialNumbers, DateTime startDate, DateTime endDate);

    Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber);
}

using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Keeps the known devices, stored and cached, in step with those discovered.
/// </summary>
public interface IDeviceService
{
    List<XdOneDevice> DueDevices { get; }

    List<XdOneDevice> DeviceCache { get; }

    Task<bool> CheckIfDeviceAlreadyExistsAsync(string serialNumber);

    Task<List<XdOneDevice>> GetAllAsync(bool includeArchivedDevices = false);

    Task<int> SaveAsync(XdOneDevice device);

    Task<int> UpdateAsync(XdOneDevice device, bool archived = false);

    Task<bool> UpdateAsync(IReadOnlyList<DeviceDiscoveryInfo> devices, bool connected = true);
}

using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the device settings templates and applies the global one to a device.
/// </summary>
public interface IDeviceSettingsTemplateService
{
    Task<List<DeviceSettingsTemplate>> GetAsync();

    Task<bool> UpdateAsync(DeviceSettingsTemplate template);

    Task UpdateDeviceWithGlobalSettingsAsync(XdOneDevice xdOneDevice);
}

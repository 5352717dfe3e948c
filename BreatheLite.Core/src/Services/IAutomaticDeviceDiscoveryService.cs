using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Looks for plugged-in devices at intervals and reports those found, those gone and any errors.
/// </summary>
public interface IAutomaticDeviceDiscoveryService
{
    event EventHandler<IReadOnlyList<DeviceDiscoveryInfo>>? DevicesDetected;

    event EventHandler<IReadOnlyList<DeviceDiscoveryInfo>>? DevicesRemoved;

    event EventHandler<IReadOnlyList<string>>? ErrorsDetected;

    bool Start();

    bool Stop();
}

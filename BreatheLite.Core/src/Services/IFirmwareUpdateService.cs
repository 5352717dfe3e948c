using BreatheLite.Core.Models;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Services;

/// <summary>
/// Checks for newer device firmware and keeps the latest copies on disk.
/// </summary>
public interface IFirmwareUpdateService
{
    IReadOnlyList<FirmwareInfo> LatestFirmware { get; }

    bool IsRunning { get; }

    Task<bool> StartAsync();

    Task<bool> StopAsync();

    bool IsUpdateAvailable(XdOneModels model, string deviceFirmwareVersion);

    FirmwareInfo? GetDeviceLatestFirmware(XdOneModels model);
}

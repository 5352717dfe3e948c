/*
 * Loads and saves AppSettings as JSON at MultiPlatform.SettingsPath and applies two of its
 * switches to the device discovery and firmware update services. The constructor runs
 * GetSettingsAsync to completion. When the file is missing, GenerateSettingsAsync builds defaults
 * and writes them through SaveAsync, and LoadSettingsAsync then reads the file back. Every save
 * and load ends by starting or stopping both services to match the current values. Errors are
 * logged and rethrown rather than turned into false.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace BreatheLite.Infrastructure.Services;

public class AppSettingsService : IAppSettingsService
{
    /// <summary>
    /// Each load replaces this object entirely; the public setter lets callers swap or edit it
    /// before calling SaveAsync.
    /// </summary>
    public AppSettings AppSettings { get; set; } = new();
    
    private readonly IAutomaticDeviceDiscoveryService _automaticDeviceDiscoveryService;
    private readonly IFirmwareUpdateService _firmwareUpdateService;
    private readonly ILogger<AppSettingsService> _logger;

    public AppSettingsService(IAutomaticDeviceDiscoveryService automaticDeviceDiscoveryService, IFirmwareUpdateService firmwareUpdateService, ILogger<AppSettingsService> logger)
    {
        _automaticDeviceDiscoveryService = automaticDeviceDiscoveryService ?? throw new ArgumentNullException(nameof(automaticDeviceDiscoveryService));
        _firmwareUpdateService = firmwareUpdateService ?? throw new ArgumentNullException(nameof(firmwareUpdateService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger)); 
        
        // Blocks the constructor until the settings are loaded, so the first screen reads them; the load
        // runs off the caller's (render) thread.
        Task.Run(GetSettingsAsync).GetAwaiter().GetResult();
    }

    public async Task<bool> GetSettingsAsync()
    {
        try
        {
            // On a first run the defaults are applied twice, once inside SaveAsync and again after
            // LoadSettingsAsync reads the new file.
            if (!File.Exists(MultiPlatform.SettingsPath))
            {
                await GenerateSettingsAsync();
            }

            return await LoadSettingsAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AppSettingsService.GetSettingsAsync");
            // Rethrowing here makes the constructor throw, so the service cannot be created
            // without readable settings.
            throw;
        }
    }

    public async Task<bool> SaveAsync()
    {
        try
        {
            // Returns false without writing when AppSettings is null, as after deserializing a
            // file containing the JSON literal null.
            if (AppSettings != null)
            {
                await File.WriteAllTextAsync(MultiPlatform.SettingsPath, JsonSerializer.Serialize(AppSettings));
                // The services are switched only after the file write succeeded; a failed write
                // throws before either is touched.
                UpdateAutomaticDeviceDetectionService();
                await UpdateAutomaticallyCheckForFirmwareUpdatesAsync();
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AppSettingsService.SaveAsync");
            throw;
        }
    }

    private async Task<bool> GenerateSettingsAsync()
    {
        try
        {
            // First-run defaults: device auto detection on, automatic firmware update checks off.
            AppSettings = new AppSettings
            {
                AutoDetection = true,
                AutomaticallyCheckForFirmwareUpdates = false
            };
            return await SaveAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AppSettingsService.GenerateSettingsAsync");
            throw;
        }
    }

    private async Task<bool> LoadSettingsAsync()
    {
        try
        {
            var settings = await File.ReadAllTextAsync(MultiPlatform.SettingsPath);
            // Replaces the whole object, so edits made to the previous instance are discarded.
            AppSettings = JsonSerializer.Deserialize<AppSettings>(settings);
            UpdateAutomaticDeviceDetectionService();
            await UpdateAutomaticallyCheckForFirmwareUpdatesAsync();
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AppSettingsService.LoadSettingsAsync");
            throw;
        }
    }

    private void UpdateAutomaticDeviceDetectionService()
    {
        // Start runs on every save or load while the flag is on; the discovery service's Start
        // resets its port and device lists, so already connected devices are reported as newly
        // detected again at the next tick.
        if (AppSettings.AutoDetection)
        {
            _automaticDeviceDiscoveryService.Start();
        }
        else
        {
            _automaticDeviceDiscoveryService.Stop();
        }
    }

    private async Task UpdateAutomaticallyCheckForFirmwareUpdatesAsync()
    {
        if (AppSettings.AutomaticallyCheckForFirmwareUpdates)
        {
            await _firmwareUpdateService.StartAsync();
        }
        else
        {
            await _firmwareUpdateService.StopAsync();
        }
    }
}

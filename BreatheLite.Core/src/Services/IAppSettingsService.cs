using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Loads and saves the app settings (settings.json).
/// </summary>
public interface IAppSettingsService
{
    AppSettings AppSettings { get; set; }

    Task<bool> GetSettingsAsync();

    Task<bool> SaveAsync();
}

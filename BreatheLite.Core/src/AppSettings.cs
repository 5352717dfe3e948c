using System.Text;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents the application settings
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Should we set the channel when the file is opened?
    /// </summary>
    public bool AutoDetection { get; set; }

    /// <summary>
    /// Should this program check for firmware updates when the program starts?
    /// </summary>
    public bool AutomaticallyCheckForFirmwareUpdates { get; set; }

    /// <summary>
    /// Should the update files automatically download, or should they ask first?
    /// </summary>
    public bool AutomaticDownload { get; set; }

    /// <summary>
    /// Should the settings apply across all connected devices, or should they
    /// apply changes to specific connected devices?
    /// </summary>
    public bool GlobalSettings { get; set; }

    /// <summary>
    /// Should the video chart display the timestamps when hovering over it?
    /// </summary>
    public bool ShowTimestampsOnVideoChart { get; set; }

    /// <summary>
    /// Enable expert analytics (manual scaling and annotations)
    /// </summary>
    public bool AdvancedAnalysisMode { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        StringBuilder sb = new();

        sb.Append($"{nameof(AutoDetection)}: {AutoDetection},");
        sb.Append($"{nameof(AutomaticallyCheckForFirmwareUpdates)}: {AutomaticallyCheckForFirmwareUpdates},");
        sb.Append($"{nameof(AutomaticDownload)}: {AutomaticDownload},");
        sb.Append($"{nameof(GlobalSettings)}: {GlobalSettings},");
        sb.Append($"{nameof(ShowTimestampsOnVideoChart)}: {ShowTimestampsOnVideoChart},");
        sb.Append($"{nameof(AdvancedAnalysisMode)}: {AdvancedAnalysisMode}");

        return sb.ToString();
    }
}

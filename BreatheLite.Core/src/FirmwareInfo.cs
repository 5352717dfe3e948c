/*
 * Describes one firmware release entry, keeping the version text and its parsed SemVer in step,
 * because each assignment to Version rebuilds VersionNo from the new string.
 */
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

public class FirmwareInfo
{
    public string Version
    {
        get => _version;
        set
        {
            _version = value;
            VersionNo = new SemVer(value);
        }
    }

    /// <summary>
    /// Assigning VersionNo directly leaves Version unchanged, so the two can differ.
    /// </summary>
    public SemVer VersionNo { get; set; } = new SemVer();

    public bool Mandatory { get; set; }

    public XdOneModels Model { get; set; }

    public string Url { get; set; } = string.Empty;

    public string Hash { get; set; } = string.Empty;

    public string ChangeLogUrl { get; set; } = string.Empty;

    public string FilePath { get; set; } = string.Empty;

    public string FileName { get; set; } = string.Empty;

    private string _version = string.Empty;
}

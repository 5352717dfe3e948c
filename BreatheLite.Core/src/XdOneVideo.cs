namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a video recorded alongside a device's readings, stored in the video library.
/// </summary>
public class XdOneVideo
{
    /// <summary>
    /// Gets or sets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; set; } = Guid.CreateVersion7();

    /// <summary>
    /// Gets or sets the serial number of the device the video belongs to.
    /// </summary>
    public string SerialNo { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the path of the video file in the video library.
    /// </summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the UTC time at which the recording started.
    /// </summary>
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// Gets or sets the length of the recording.
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    /// Gets or sets the name of the file the video was imported from.
    /// </summary>
    public string OriginalFileName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the size of the video file, in bytes.
    /// </summary>
    public long FileSize { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"Serial Number: {SerialNo}, File: {OriginalFileName}, Path: {FilePath}, Time Stamp: {TimeStamp:o}, Duration: {Duration}, Size: {FileSize} bytes";
    }
}

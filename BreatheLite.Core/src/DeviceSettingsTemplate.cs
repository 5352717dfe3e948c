using BreatheLite.Core.Interfaces;
using System.Text;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents a persistent template of device settings that can be applied to any compatible supported device.
/// </summary>
public class DeviceSettingsTemplate : IDeviceSettings
{
	/// <summary>
	/// Gets or sets the unique identifier for this instance.
	/// </summary>
	public Guid Id { get; set; } = Guid.CreateVersion7();

	/// <summary>
	/// Gets or sets the user-defined name of the template.
	/// </summary>
	public string Name { get; set; } = "Default";

	/// <summary>
	/// Gets or sets the instrument model associated with this template.
	/// </summary>
	public XdOneModels Model { get; set; } = XdOneModels.XdOnePlus;

	// Firmware Information

	/// <summary>
	/// Gets or sets the firmware version the template was generated from.
	/// </summary>
	public string FirmwareVersion { get; set; } = string.Empty;

	/// <summary>
	/// Gets or sets the TWA period.
	/// </summary>
	public uint TwaPeriod { get; set; }

	/// <summary>
	/// Gets or sets the STEL period.
	/// </summary>
	public uint StelPeriod { get; set; }

	/// <summary>
	/// Gets or sets the STEL threshold value.
	/// </summary>
	public float StelThreshold { get; set; }

	/// <summary>
	/// Gets or sets the TWA threshold value.
	/// </summary>
	public float TwaThreshold { get; set; }

	/// <summary>
	/// Gets or sets the log rate.
	/// </summary>
	public ushort LogRate { get; set; }

	/// <summary>
	/// Gets or sets the active operating mode.
	/// </summary>
	public OperatingMode OperatingMode { get; set; }

	/// <summary>
	/// Gets or sets the PmSizes
	/// </summary>
	public PmSizes PmSize { get; set; }

	/// <summary>
	/// Gets or sets the particle density.
	/// </summary>
	public float ParticleDensity { get; set; }

	/// <summary>
	/// Gets or sets the Units
	/// </summary>
	public Units Units { get; set; }

	/// <summary>
	/// Gets or sets the Minimum Shift Time (seconds)
	/// </summary>
	public ushort MinimumShiftTime { get; set; }

	/// <inheritdoc />
    public override string ToString()
    {
        var sb = new StringBuilder(256);

        sb.Append(nameof(Id))
          .Append(": ").Append(Id).Append(", ");

        sb.Append(nameof(Name))
          .Append(": ").Append(Name ?? string.Empty).Append(", ");

        sb.Append(nameof(Model))
          .Append(": ").Append(Model).Append(", ");

        sb.Append(nameof(TwaPeriod))
          .Append(": ").Append(TwaPeriod).Append(", ");

        sb.Append(nameof(StelPeriod))
          .Append(": ").Append(StelPeriod).Append(", ");

        sb.Append(nameof(StelThreshold))
          .Append(": ").Append(StelThreshold).Append(", ");

        sb.Append(nameof(TwaThreshold))
          .Append(": ").Append(TwaThreshold).Append(", ");

        sb.Append(nameof(LogRate))
          .Append(": ").Append(LogRate).Append(", ");

        sb.Append(nameof(OperatingMode))
          .Append(": ").Append(OperatingMode).Append(", ");

        sb.Append(nameof(PmSize))
          .Append(": ").Append(PmSize).Append(", ");

        sb.Append(nameof(ParticleDensity))
          .Append(": ").Append(ParticleDensity).Append(", ");

        sb.Append(nameof(Units))
          .Append(": ").Append(Units).Append(", ");

        sb.Append(nameof(MinimumShiftTime))
          .Append(": ").Append(MinimumShiftTime).Append(", ");

        sb.Append(nameof(FirmwareVersion))
          .Append(": ").Append(FirmwareVersion ?? string.Empty);

        return sb.ToString();
    }
}

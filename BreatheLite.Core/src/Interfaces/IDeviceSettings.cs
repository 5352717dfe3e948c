using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Interfaces;

/// <summary>
/// The settings a device holds and a settings template carries to it.
/// </summary>
public interface IDeviceSettings
{
    uint TwaPeriod { get; set; }

    uint StelPeriod { get; set; }

    float StelThreshold { get; set; }

    float TwaThreshold { get; set; }

    ushort LogRate { get; set; }

    OperatingMode OperatingMode { get; set; }

    PmSizes PmSize { get; set; }

    float ParticleDensity { get; set; }

    Units Units { get; set; }

    ushort MinimumShiftTime { get; set; }
}

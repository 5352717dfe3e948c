/*
 * Device error codes, numbered from 0 in declaration order, each carrying a Display name to show
 * users.
 */
using System.ComponentModel.DataAnnotations;

namespace XdOnePlusComms.Enums;

public enum ErrorCodes
{
    /// <summary>
    /// NoError's Display name is empty, so GetDisplayName yields no text for it.
    /// </summary>
    [Display(Name = "")]
    NoError,
    [Display(Name = "Data Log Corrupt")]
    DataLogCorrupt,
    [Display(Name = "Log Memory Full")]
    LogMemoryFull,
    [Display(Name = "Particle Data Error")]
    ParticleDataError,
    [Display(Name = "Failed To Read Device Settings")]
    FailedToReadDeviceSettings,
    [Display(Name = "Particle Sensor Error")]
    ParticleSensorError,
    [Display(Name = "Log Memory Error")]
    LogMemoryError
}

/*
 * Immutable record describing one alarm for display, with its value, particle size and units.
 */
using System;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.ViewModels
{
    public record AlarmViewModel(string DeviceName, DateTime StartTimestamp, AlarmTypes AlarmType, PmSizes PmSize, double Value, Units Units);
}

/*
 * Wraps a DeviceEvent with a device display name for grid binding; every other property reads
 * through to Event, so Event must be set before any of them is read.
 */
using System;
using BreatheLite.Core.Models;
using Jalmebex.Particulates.Extensions;

namespace BreatheLite.Razor.ViewModels;

public class DeviceEventViewModel
{
    public DeviceEvent Event { get; init; } = null!;

    public string DeviceName { get; init; } = string.Empty;
    public string          Serial     => Event.Serial;
    public DateTime        Timestamp  => Event.Timestamp;
    public string          EventType  => Event.EventType.GetDisplayName();
    public string          Result     => Event.Result;
    public string          Error      => Event.Error;
}

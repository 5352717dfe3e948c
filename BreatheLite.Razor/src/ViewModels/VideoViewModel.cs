/*
 * Pairs an XdOneVideo with the device name, particle size and units chosen for display; all four
 * must be set at initialisation, and the file details read straight from Video.
 */
using System;
using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.ViewModels;

public class VideoViewModel
{
    public required XdOneVideo Video { get; init; }
    public required string DeviceName { get; init; }
    public required PmSizes PmSize { get; init; }
    public required Units Units { get; init; }
    public string   SerialNo          => Video.SerialNo;
    public string   OriginalFileName  => Video.OriginalFileName;
    public long     FileSize          => Video.FileSize;
    public DateTime TimeStamp         => Video.TimeStamp;
    public TimeSpan Duration          => Video.Duration;
}

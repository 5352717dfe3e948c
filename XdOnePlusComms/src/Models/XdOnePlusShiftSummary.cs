/*
 * Holds one shift's start and end times, its length split into whole minutes plus seconds, and
 * STEL and TWA figures for PM1, PM2.5, PM4.25 and PM10. ToString joins them into a single line of
 * labelled values.
 */
using System;
using System.Text;

namespace XdOnePlusComms.Models;

public sealed class XdOnePlusShiftSummary
{
    public DateTimeOffset StartTime { get; set; }
    public DateTimeOffset EndTime { get; set; }
    /// <summary>
    /// The duration is split across two fields: 90 minutes 30 seconds is MinutesDuration 90 and
    /// SecondsDuration 30; ushort allows up to 65535 minutes.
    /// </summary>
    public ushort MinutesDuration { get; set; }
    public byte SecondsDuration { get; set; }
    public float Pm1Stel { get; set; }
    public float Pm25Stel { get; set; }
    public float Pm425Stel { get; set; }
    public float Pm10Stel { get; set; }
    public float Pm1Twa { get; set; }
    public float Pm25Twa { get; set; }
    public float Pm425Twa { get; set; }
    public float Pm10Twa { get; set; }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        // Every Append but the last ends with a space, so the sections read as one space-separated
        // line.
        sb.Append($"Start Time = {StartTime} End Time {EndTime} Minutes = {MinutesDuration} Seconds = {SecondsDuration} ");
        sb.Append($"PM1: Stel = {Pm1Stel}, Twa = {Pm1Twa} ");
        sb.Append($"PM2.5 Stel = {Pm25Stel}, Twa = {Pm25Twa} ");
        sb.Append($"PM4.25 Stel = {Pm425Stel}, Twa = {Pm425Twa} ");
        sb.Append($"PM10: Stel = {Pm10Stel}, Twa = {Pm10Twa}");

        return sb.ToString();
    }
}

/*
 * One telemetry sample: a timestamp; live, STEL and TWA readings for four PM sizes; a TSP count; a
 * Status; and coordinates. ToString turns the sample into one comma-separated row, which suits
 * export or logging.
 */
using System;
using System.Text;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Interfaces;

namespace XdOnePlusComms.Models;

public class XdOnePlusTelemetry : IXdOnePlusTelemetry
{
    public DateTimeOffset Timestamp { get; set; }
    public float Pm1Live { get; set; }
    public float Pm25Live { get; set; }
    public float Pm425Live { get; set; }
    public float Pm10Live { get; set; }
    public float Pm1Stel { get; set; }
    public float Pm25Stel { get; set; }
    public float Pm425Stel { get; set; }
    public float Pm10Stel { get; set; }
    public float Pm1Twa { get; set; }
    public float Pm25Twa { get; set; }
    public float Pm425Twa { get; set; }
    public float Pm10Twa { get; set; }
    public uint Tsp { get; set; }
    public Status Status { get; set; }
    public float Latitude { get; set; }
    public float Longitude { get; set; }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();

        // The round-trip "o" format keeps the offset and sub-second digits, so the timestamp
        // parses back exactly.
        sb.Append($"{Timestamp.ToString("o")},");
        // Columns go per size as live, STEL, TWA; Tsp, Latitude and Longitude are not written, so
        // each row has 14 fields.
        sb.Append($"{Pm1Live},{Pm1Stel},{Pm1Twa},");
        sb.Append($"{Pm25Live},{Pm25Stel},{Pm25Twa},");
        sb.Append($"{Pm425Live},{Pm425Stel},{Pm425Twa},");
        sb.Append($"{Pm10Live},{Pm10Stel},{Pm10Twa},");
        sb.Append($"{Status}");

        return sb.ToString();
    }
}

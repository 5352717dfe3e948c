using XdOnePlusComms.Models;

namespace BreatheLite.Core.Models;

/// <summary>
/// One live reading from an instrument, with live, STEL and TWA concentrations for each particle
/// size.
/// </summary>
public class Telemetry
{
    /// <summary>
    /// The unique identifier for the telemetry record in the database.
    /// </summary>
    public Guid Id {  get; set; }

    /// <summary>
    /// The serial number of the instrument associated with the telemetry, used for identification purposes.
    /// </summary>
    public string Serial { get; set; }

    /// <summary>
    /// The timestamp of when the telemetry data was recorded, represented as a DateTime object in UTC.
    /// </summary>
    public DateTime Timestamp { get; set; }

    /// <summary>
    /// The PM1 concentration in the live data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm1Live { get; set; }

    /// <summary>
    /// The PM2.5 concentration in the live data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm25Live { get; set; }

    /// <summary>
    /// The PM4.25 concentration in the live data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm425Live { get; set; }

    /// <summary>
    /// The PM10 concentration in the live data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm10Live { get; set; }

    /// <summary>
    /// The PM1 concentration in the Short Term Exposure Limit (STEL) data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm1Stel { get; set; }

    /// <summary>
    /// The PM2.5 concentration in the STEL data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm25Stel { get; set; }

    /// <summary>
    /// The PM4.25 concentration in the STEL data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm425Stel { get; set; }

    /// <summary>
    /// The PM10 concentration in the STEL data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm10Stel { get; set; }

    /// <summary>
    /// The PM1 concentration in the Time-Weighted Average (TWA) data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm1Twa { get; set; }

    /// <summary>
    /// The PM2.5 concentration in the TWA data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm25Twa { get; set; }

    /// <summary>
    /// The PM4.25 concentration in the TWA data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm425Twa { get; set; }

    /// <summary>
    /// The PM10 concentration in the TWA data, represented as a floating-point number, in mg/m3.
    /// </summary>
    public float Pm10Twa { get; set; }

    /// <summary>
    /// The TSP value reported by the instrument, represented as an unsigned integer.
    /// </summary>
    public uint Tsp { get; set; }

    public Telemetry()
    {
        Id = Guid.CreateVersion7();
        Serial = string.Empty;
    }

    public Telemetry(string serialNumber, XdOnePlusTelemetry telemetry)
    {
        Id = Guid.CreateVersion7();
        Serial = serialNumber;
        // The timestamp is cut to whole seconds and marked UTC without shifting its value, so an
        // instrument clock set to local time is stored as if it were UTC.
        Timestamp = new DateTime(telemetry.Timestamp.Year, telemetry.Timestamp.Month, telemetry.Timestamp.Day, telemetry.Timestamp.Hour, telemetry.Timestamp.Minute, telemetry.Timestamp.Second, DateTimeKind.Utc);
        // Tsp is copied as the unsigned integer the instrument reports, unlike the float
        // concentrations.
        Tsp = telemetry.Tsp;
        Pm1Live = telemetry.Pm1Live;
        Pm25Live = telemetry.Pm25Live;
        Pm425Live = telemetry.Pm425Live;
        Pm10Live = telemetry.Pm10Live;
        Pm1Stel = telemetry.Pm1Stel;
        Pm25Stel = telemetry.Pm25Stel;
        Pm425Stel = telemetry.Pm425Stel;
        Pm10Stel = telemetry.Pm10Stel;
        Pm1Twa = telemetry.Pm1Twa;
        Pm25Twa = telemetry.Pm25Twa;
        Pm425Twa = telemetry.Pm425Twa;
        Pm10Twa = telemetry.Pm10Twa;
    }
}

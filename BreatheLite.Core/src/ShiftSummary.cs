using XdOnePlusComms.Models;

namespace BreatheLite.Core.Models;

/// <summary>
/// A stored copy of one shift's exposure results for one instrument, identified by its serial
/// number.
/// </summary>
public class ShiftSummary
{
    /// <summary>
    /// The unique identifier for the shift summary record in the database.
    /// </summary>
    public Guid Id { get; private set; }

    /// <summary>
    /// The serial number of the instrument associated with the shift summary, used for identification purposes.
    /// </summary>
    public string Serial { get; set; } = string.Empty;

    /// <summary>
    /// The start time of the shift, represented as a DateTime object in UTC.
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// The end time of the shift, represented as a DateTime object in UTC.
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// The minutes part of the shift duration, represented as an unsigned short.
    /// </summary>
    public ushort MinutesDuration { get; set; }

    /// <summary>
    /// The seconds part of the shift duration, represented as a byte.
    /// </summary>
    public byte SecondsDuration { get; set; }

    /// <summary>
    /// The PM1 Short Term Exposure Limit (STEL) value for the shift.
    /// </summary>
    public float Pm1Stel { get; set; }

    /// <summary>
    /// The PM2.5 STEL value for the shift.
    /// </summary>
    public float Pm25Stel { get; set; }

    /// <summary>
    /// The PM4.25 STEL value for the shift.
    /// </summary>
    public float Pm425Stel { get; set; }

    /// <summary>
    /// The PM10 STEL value for the shift.
    /// </summary>
    public float Pm10Stel { get; set; }

    /// <summary>
    /// The PM1 Time-Weighted Average (TWA) value for the shift.
    /// </summary>
    public float Pm1Twa { get; set; }

    /// <summary>
    /// The PM2.5 TWA value for the shift.
    /// </summary>
    public float Pm25Twa { get; set; }

    /// <summary>
    /// The PM4.25 TWA value for the shift.
    /// </summary>
    public float Pm425Twa { get; set; }

    /// <summary>
    /// The PM10 TWA value for the shift.
    /// </summary>
    public float Pm10Twa { get; set; }

    public ShiftSummary()
    {
        Id = Guid.CreateVersion7();
    }

    public ShiftSummary(string serialNumber, XdOnePlusShiftSummary shiftSummary)
    {
        Id = Guid.CreateVersion7();
        Serial = serialNumber;
        // The instrument's start and end times are rebuilt to the second and stamped as UTC; parts
        // below a second are dropped and no time-zone conversion is done.
        StartTime = new DateTime(shiftSummary.StartTime.Year, shiftSummary.StartTime.Month, shiftSummary.StartTime.Day, shiftSummary.StartTime.Hour, shiftSummary.StartTime.Minute, shiftSummary.StartTime.Second, DateTimeKind.Utc);
        EndTime = new DateTime(shiftSummary.EndTime.Year, shiftSummary.EndTime.Month, shiftSummary.EndTime.Day, shiftSummary.EndTime.Hour, shiftSummary.EndTime.Minute, shiftSummary.EndTime.Second, DateTimeKind.Utc);
        MinutesDuration = shiftSummary.MinutesDuration;
        SecondsDuration = shiftSummary.SecondsDuration;
        Pm1Stel = shiftSummary.Pm1Stel;
        Pm25Stel = shiftSummary.Pm25Stel;
        Pm425Stel = shiftSummary.Pm425Stel;
        Pm10Stel = shiftSummary.Pm10Stel;
        Pm1Twa = shiftSummary.Pm1Twa;
        Pm25Twa = shiftSummary.Pm25Twa;
        Pm425Twa = shiftSummary.Pm425Twa;
        Pm10Twa = shiftSummary.Pm10Twa;

    }
}

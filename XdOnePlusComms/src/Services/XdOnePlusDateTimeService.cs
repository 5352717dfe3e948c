/*
 * Converts between the .NET clock and the byte layouts that XD ONE and XD1+ devices use for
 * set-time payloads, get-time replies, telemetry, event, shift-summary and compliance frames. The
 * public methods take an XdOneModels value and pick a model-specific private encoder or decoder,
 * returning an empty list or default(DateTimeOffset) for any other model. XD ONE carries its UTC
 * offset as two signed bytes (hours, minutes), while XD1+ packs it into one signed byte of quarter
 * hours, decoded by ConvertXdOnePlusOffsetToTimeSpan. Frame timestamps are four-byte
 * seconds-since-1970 counters at fixed positions. Most methods log failures and rethrow; the
 * quarter-hour decoder instead logs and falls back to a zero offset.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;

namespace XdOnePlusComms.Services;

/// <summary>
/// Converts date and time values to and from the byte formats used by XD ONE and XD1+ devices.
/// </summary>
internal sealed class XdOnePlusDateTimeService(ILogger<XdOnePlusDateTimeService> logger) : IXdOnePlusDateTimeService
{
    #region Constants
    /// <summary>
    /// Years travel as a single byte counted from this base, so 2024 is sent and read as 24; only
    /// years 2000 to 2255 fit.
    /// </summary>
    private const int StartYear = 2000;
    private const int XdOneTelemetryTimestampPosition = 4;
    private const int XdOneTelemetryHourOffsetPosition = 8;
    private const int XdOneTelemetryMinuteOffsetPosition = 9;
    private const int XdOnePlusTelemetryTimestampPosition = 4;
    private const int XdOnePlusTelemetryOffsetPosition = 8;
    private const int XdOneEventTimestampPosition = 5;
    private const int XdOneEventHourOffsetPosition = 9;
    private const int XdOneEventMinuteOffsetPosition = 10;
    private const int XdOnePlusEventTimestampPosition = 5;
    private const int XdOnePlusEventOffsetPosition = 9;
    /// <summary>
    /// Byte indices of a get-time reply: day, month and year at 4 to 6, then hour, minute and
    /// second at 7 to 9, the reverse of the day-first order written by the set-time encoders at 0
    /// to 5.
    /// </summary>
    private const int YearPosition = 6;
    private const int MonthPosition = 5;
    private const int DayPosition = 4;
    private const int HourPosition = 7;
    private const int MinutePosition = 8;
    private const int SecondPosition = 9;
    private const int HourOffsetPosition = 10;
    private const int MinuteOffsetPosition = 11;
    /// <summary>
    /// In the XD1+ get-time reply, byte 10 holds the single quarter-hour offset where the XD ONE
    /// reply has its hour-offset byte.
    /// </summary>
    private const int XdOnePlusGetTimeOffsetPosition = 10;
    private const int ShiftSummaryStartTimePosition = 4;
    private const int ShiftSummaryEndTimePosition = 8;
    /// <summary>
    /// Start and end timestamps of a shift summary share this one offset byte, so both get the same
    /// UTC offset.
    /// </summary>
    private const int ShiftSummaryOffsetPosition = 12;
    private const int ComplianceCheckDeadlinePosition = 4;
    /// <summary>
    /// Reserved quarter-hour value meaning the device has no timezone; it decodes to a zero offset.
    /// GetXdOnePlusOffset never produces it, because real offsets stay within ±56 quarter hours.
    /// </summary>
    private const sbyte TimezoneUnknown = -128;
    #endregion

    /// <summary>
    /// Gives the current instant shifted to the machine's current local offset, so the UtcDateTime
    /// is unchanged and only the displayed clock time and Offset differ.
    /// </summary>
    public DateTimeOffset GetUtcNowWithLocalTimeOffset() =>
        DateTimeOffset.UtcNow.ToOffset(DateTimeOffset.Now.Offset);

    public List<byte> SetDateTime(XdOneModels model)
    {
        try
        {
            // An unrecognised model yields an empty payload rather than an exception, so callers
            // must check the count before sending.
            return model switch
            {
                XdOneModels.XdOne => SetDateTimeForXdOne(),
                XdOneModels.XdOnePlus => SetDateTimeForXdOnePlus(),
                _ => [],
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(SetDateTime)}");
            // A bare throw rethrows with the original stack trace after the error is logged.
            throw;
        }
    }

    public DateTimeOffset GetDateTime(XdOneModels model, byte[] data)
    {
        try
        {
            // For an unrecognised model the result is default(DateTimeOffset), 0001-01-01 with
            // zero offset, which is distinct from the 1970 fallback the frame decoders use.
            return model switch
            {
                XdOneModels.XdOne => GetDateTimeForXdOne(data),
                XdOneModels.XdOnePlus => GetDateTimeForXdOnePlus(data),
                _ => default,
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GetDateTime)}");
            throw;
        }
    }

    public DateTimeOffset GenerateTelemetryTimestamp(XdOneModels model, byte[] data)
    {
        try
        {
            return model switch
            {
                XdOneModels.XdOne => GenerateXdOneTelemetryTimestamp(data),
                XdOneModels.XdOnePlus => GenerateXdOnePlusTelemetryTimestamp(data),
                _ => default,
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateTelemetryTimestamp)}");
            throw;
        }
    }

    public DateTimeOffset GenerateEventTimestamp(XdOneModels model, byte[] data)
    {
        try
        {
            return model switch
            {
                XdOneModels.XdOne => GenerateXdOneEventTimestamp(data),
                XdOneModels.XdOnePlus => GenerateXdOnePlusEventTimestamp(data),
                _ => default,
            };
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateEventTimestamp)}");
            throw;
        }
    }

    public DateTimeOffset GenerateShiftSummaryStartTimestamp(byte[] data)
    {
        try
        {
            // Thirteen bytes are needed because the offset byte sits at index 12; shorter or null
            // data yields 1970-01-01 at offset zero instead of throwing.
            if (data is not null && data.Length >= 13)
            {
                // The seconds are added to a 1970 DateTime of unspecified kind, and the
                // DateTimeOffset constructor reads that as clock time at the decoded offset, so
                // the counter is local seconds at that offset, not UTC: counter 0 with offset byte
                // 4 gives 1970-01-01 00:00 +01:00.
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, ShiftSummaryStartTimePosition));
                return new DateTimeOffset(datetime, ConvertXdOnePlusOffsetToTimeSpan(
                    data, ShiftSummaryOffsetPosition));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateShiftSummaryStartTimestamp)}");
            throw;
        }
    }

    public DateTimeOffset GenerateShiftSummaryEndTimestamp(byte[] data)
    {
        try
        {
            if (data is not null && data.Length >= 13)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, ShiftSummaryEndTimePosition));
                return new DateTimeOffset(datetime, ConvertXdOnePlusOffsetToTimeSpan(
                    data, ShiftSummaryOffsetPosition));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateShiftSummaryEndTimestamp)}");
            throw;
        }
    }

    public DateTimeOffset GenerateComplianceCheckDeadline(byte[] data)
    {
        try
        {
            // Eight bytes cover the four-byte counter at indices 4 to 7; there is no offset byte,
            // so the deadline is always returned at offset zero.
            if (data is not null && data.Length >= 8)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, ComplianceCheckDeadlinePosition));
                return new DateTimeOffset(datetime, new TimeSpan(0, 0, 0));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateComplianceCheckDeadline)}");
            throw;
        }
    }

    public List<byte> GenerateFutureDeadlineDateTime() 
    {
        try
        {
            // The deadline is 90 days from now, encoded as four bytes of seconds since 1970 in the
            // machine's byte order, the same layout GenerateComplianceCheckDeadline reads from
            // position 4.
            var deadline = DateTime.UtcNow.AddDays(90);
            // The cast to uint drops the fractional second.
            var totalSeconds = (uint)(deadline - new DateTime(1970, 1, 1)).TotalSeconds;
            return [.. BitConverter.GetBytes(totalSeconds)];
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateFutureDeadlineDateTime)}");
            throw;
        }
    }
    #region Private Methods

    private DateTimeOffset GenerateXdOneTelemetryTimestamp(byte[] data)
    {
        try
        {
            // Ten bytes cover the counter at 4 to 7 and the hour and minute offset bytes at 8 and
            // 9.
            if (data is not null && data.Length >= 10)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, XdOneTelemetryTimestampPosition));
                // Each offset byte is read as signed, so 0xFB and 0xE2 give -5 h and -30 min, i.e.
                // -05:30; the DateTimeOffset constructor throws if the combined offset is beyond
                // ±14 hours.
                return new DateTimeOffset(
                    datetime,
                    new TimeSpan(
                        ConvertByteToSbyte(data[XdOneTelemetryHourOffsetPosition]),
                        ConvertByteToSbyte(data[XdOneTelemetryMinuteOffsetPosition]), 0));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateXdOneTelemetryTimestamp)}");
            throw;
        }
    }

    private DateTimeOffset GenerateXdOnePlusTelemetryTimestamp(byte[] data)
    {
        try
        {
            // Nine bytes cover the counter at 4 to 7 and the quarter-hour offset at index 8.
            if (data is not null && data.Length >= 9)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, XdOnePlusTelemetryTimestampPosition));
                return new DateTimeOffset(datetime, ConvertXdOnePlusOffsetToTimeSpan(
                    data, XdOnePlusTelemetryOffsetPosition));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateXdOnePlusTelemetryTimestamp)}");
            throw;
        }
    }

    private DateTimeOffset GenerateXdOneEventTimestamp(byte[] data)
    {
        try
        {
            // Event frames sit one byte later than telemetry frames: the counter is at 5 to 8 and
            // the two offset bytes at 9 and 10, hence the 11-byte minimum.
            if (data is not null && data.Length >= 11)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, XdOneEventTimestampPosition));
                return new DateTimeOffset(
                    datetime,
                    new TimeSpan(
                        ConvertByteToSbyte(data[XdOneEventHourOffsetPosition]),
                        ConvertByteToSbyte(data[XdOneEventMinuteOffsetPosition]), 0));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GenerateXdOneEventTimestamp)}");
            throw;
        }
    }

    private DateTimeOffset GenerateXdOnePlusEventTimestamp(byte[] data)
    {
        try
        {
            // Ten bytes cover the counter at 5 to 8 and the quarter-hour offset at index 9.
            if (data is not null && data.Length >= 10)
            {
                var datetime = new DateTime(1970, 1, 1, 0, 0, 0)
                    .AddSeconds(BitConverter.ToUInt32(data, XdOnePlusEventTimestampPosition));
                return new DateTimeOffset(datetime, ConvertXdOnePlusOffsetToTimeSpan(
                    data, XdOnePlusEventOffsetPosition));
            }
            return new DateTimeOffset(1970, 1, 1, 0, 0, 0, new TimeSpan(0, 0, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(ConvertXdOnePlusOffsetToTimeSpan)}");
            throw;
        }
    }

    private List<byte> SetDateTimeForXdOne()
    {
        try
        {
            logger.LogDebug(
                "Setting XD ONE DateTime to UTC Now: {UtcNow} with Offset: {Hours}:{Minutes}",
                DateTime.UtcNow,
                DateTimeOffset.Now.Offset.Hours,
                DateTimeOffset.Now.Offset.Minutes);

            const int XdOneDateTimeSize = 8;
            // Capacity is reserved and SetCount then makes all eight zeroed elements exist, so
            // AsSpan can write straight into the list's backing array; the span must not be used
            // after the list changes size.
            List<byte> data = new(XdOneDateTimeSize);
            CollectionsMarshal.SetCount(data, XdOneDateTimeSize);
            Span<byte> dataSpan = CollectionsMarshal.AsSpan(data);
            /*Day*/dataSpan[0] = Convert.ToByte(DateTime.UtcNow.Day);
            /*Month*/dataSpan[1] = Convert.ToByte(DateTime.UtcNow.Month);
            /*Year*/dataSpan[2] = Convert.ToByte(DateTime.UtcNow.Year - StartYear);
            /*Hours*/dataSpan[3] = Convert.ToByte(DateTime.UtcNow.Hour);
            /*Minutes*/dataSpan[4] = Convert.ToByte(DateTime.UtcNow.Minute);
            /*Seconds*/dataSpan[5] = Convert.ToByte(DateTime.UtcNow.Second);
            /*Hour offset*/dataSpan[6] = (byte)Convert.ToSByte(DateTimeOffset.Now.Offset.Hours);
            /*Minute offset*/dataSpan[7] = (byte)Convert.ToSByte(DateTimeOffset.Now.Offset.Minutes);

            return data;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(ConvertXdOnePlusOffsetToTimeSpan)}");
            throw;
        }
    }

    private List<byte> SetDateTimeForXdOnePlus()
    {
        try
        {
            logger.LogDebug("Setting XD1+ DateTime to UTC Now: {UtcNow} with Offset: {Offset}",
                DateTime.UtcNow, GetXdOnePlusOffset());

            const int XdOnePlusDateTimeSize = 7;
            List<byte> data = new(XdOnePlusDateTimeSize);
            CollectionsMarshal.SetCount(data, XdOnePlusDateTimeSize);
            Span<byte> dataSpan = CollectionsMarshal.AsSpan(data);
            /*Day*/dataSpan[0] = Convert.ToByte(DateTime.UtcNow.Day);
            /*Month*/dataSpan[1] = Convert.ToByte(DateTime.UtcNow.Month);
            /*Year*/dataSpan[2] = Convert.ToByte(DateTime.UtcNow.Year - StartYear);
            /*Hours*/dataSpan[3] = Convert.ToByte(DateTime.UtcNow.Hour);
            /*Minutes*/dataSpan[4] = Convert.ToByte(DateTime.UtcNow.Minute);
            /*Seconds*/dataSpan[5] = Convert.ToByte(DateTime.UtcNow.Second);
            /*Timezone*/dataSpan[6] = (byte)Convert.ToSByte(GetXdOnePlusOffset());

            return data;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(SetDateTimeForXdOnePlus)}");
            throw;
        }
    }

    private int GetXdOnePlusOffset()
    {
        try
        {
            // Hours and minutes of a negative offset are both negative, so -05:30 gives -20 + -2 =
            // -22; minutes that are not a multiple of 15 are truncated.
            var hours = DateTimeOffset.Now.Offset.Hours * 4;
            var minutes = DateTimeOffset.Now.Offset.Minutes / 15;
            return hours + minutes;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GetXdOnePlusOffset)}");
            throw;
        }
    }

    private TimeSpan ConvertXdOnePlusOffsetToTimeSpan(byte[] data, int position)
    {
        try
        {
            // A null array makes the lifted comparison false, so null and too-short data both give
            // a zero offset.
            if (data?.Length >= position + 1)
            {
                var xdOnePlusOffset = ConvertByteToSbyte(data[position]);

                if (xdOnePlusOffset == TimezoneUnknown)
                {
                    return new TimeSpan(0, 0, 0);
                }

                // The device offset counts quarter hours as a signed byte. % and / both truncate
                // toward zero, so hours and minutes share the sign: -22 gives -5 h and -30 min,
                // i.e. -05:30; +22 gives +05:30.
                var quarterHours = xdOnePlusOffset % 4;
                var hours = xdOnePlusOffset / 4;
                var minutes = quarterHours * 15;
                return new TimeSpan(hours, minutes, 0);
            }
            return new TimeSpan(0, 0, 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(ConvertXdOnePlusOffsetToTimeSpan)}");
            // Unlike the other methods, failures here are logged and swallowed, so callers receive
            // a zero offset instead of an exception.
            return new TimeSpan(0, 0, 0);
        }
    }

    private DateTimeOffset GetDateTimeForXdOne(byte[] data)
    {
        try
        {
            // No length check precedes these reads, so a reply shorter than 12 bytes throws
            // IndexOutOfRangeException, which is logged and rethrown; out-of-range field values
            // make the DateTimeOffset constructor throw the same way.
            var day = data[DayPosition];
            var month = data[MonthPosition];
            var year = data[YearPosition] + StartYear;
            var hour = data[HourPosition];
            var min = data[MinutePosition];
            var second = data[SecondPosition];
            var hourOffset = Convert.ToInt32(ConvertByteToSbyte(data[HourOffsetPosition]));
            var minOffset = Convert.ToInt32(ConvertByteToSbyte(data[MinuteOffsetPosition]));
            return new DateTimeOffset(year, month, day, hour, min, second, 0,
                new TimeSpan(hourOffset, minOffset, 0));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GetDateTimeForXdOne)}");
            throw;
        }
    }

    private DateTimeOffset GetDateTimeForXdOnePlus(byte[] data)
    {
        try
        {
            var day = data[DayPosition];
            var month = data[MonthPosition];
            var year = data[YearPosition] + StartYear;
            var hour = data[HourPosition];
            var min = data[MinutePosition];
            var second = data[SecondPosition];
            // Only 11 bytes are read here, because the offset is the single quarter-hour byte at
            // index 10.
            return new DateTimeOffset(year, month, day, hour, min, second, 0,
                ConvertXdOnePlusOffsetToTimeSpan(data, XdOnePlusGetTimeOffsetPosition));
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GetDateTimeForXdOnePlus)}");
            throw;
        }
    }

    private sbyte ConvertByteToSbyte(byte value)
    {
        try
        {
            // Reinterprets the bits without a range check, so 0 to 127 are unchanged and 128 to
            // 255 become -128 to -1, e.g. 0xEA becomes -22.
            return unchecked((sbyte)value);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, $"XdOnePlusDateTimeService.{nameof(GetDateTimeForXdOnePlus)}");
            return 0;
        }
    }

    #endregion
}

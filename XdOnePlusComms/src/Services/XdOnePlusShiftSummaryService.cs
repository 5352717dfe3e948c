using Microsoft.Extensions.Logging;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services;

/// <summary>
/// Shift summary reply (50 bytes, little-endian): AA, length, cookie, command, then
/// start uint32 seconds since 1970 @4, end uint32 @8, sbyte quarter-hour offset @12,
/// MinutesDuration ushort @13, SecondsDuration byte @15,
/// floats Pm1Stel @16, Pm25Stel @20, Pm425Stel @24, Pm10Stel @28,
/// Pm1Twa @32, Pm25Twa @36, Pm425Twa @40, Pm10Twa @44, checksum @48..49.
/// A 7-byte reply with 0 at [4] means no summary is left. The count reply holds New uint32 @4, Total @8.
/// </summary>
internal sealed class XdOnePlusShiftSummaryService(IXdOnePlusDateTimeService dateTimeService, ILogger<XdOnePlusShiftSummaryService> logger) : IXdOnePlusShiftSummaryService
{
    private const int MinutesDurationPosition = 13;
    private const int SecondsDurationPosition = 15;
    private const int Pm1StelPosition = 16;
    private const int Pm25StelPosition = 20;
    private const int Pm425StelPosition = 24;
    private const int Pm10StelPosition = 28;
    private const int Pm1TwaPosition = 32;
    private const int Pm25TwaPosition = 36;
    private const int Pm425TwaPosition = 40;
    private const int Pm10TwaPosition = 44;
    private const int ShiftSummaryPacketSize = 50;
    private const int NackMessageSize = 7;
    private const int NackPosition = 4;
    private const int NewShiftSummariesPosition = 4;
    private const int TotalShiftSummariesPosition = 8;
    private const int MinimumShiftSummaryCountSize = 14;

    private readonly IXdOnePlusDateTimeService _dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    private readonly ILogger<XdOnePlusShiftSummaryService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Reads the layout above; a no-data reply, or any reply shorter than a summary, gives null.
    /// </summary>
    public XdOnePlusShiftSummary GenerateShiftSummary(byte[] data)
    {
        try
        {
            if (data == null || data.Length < ShiftSummaryPacketSize)
            {
                if (data?.Length == NackMessageSize && data[NackPosition] == 0)
                {
                    _logger.LogInformation("No shift summaries to download");
                }
                return null!;
            }

            return new XdOnePlusShiftSummary
            {
                StartTime = _dateTimeService.GenerateShiftSummaryStartTimestamp(data),
                EndTime = _dateTimeService.GenerateShiftSummaryEndTimestamp(data),
                MinutesDuration = BitConverter.ToUInt16(data, MinutesDurationPosition),
                SecondsDuration = data[SecondsDurationPosition],
                Pm1Stel = BitConverter.ToSingle(data, Pm1StelPosition),
                Pm25Stel = BitConverter.ToSingle(data, Pm25StelPosition),
                Pm425Stel = BitConverter.ToSingle(data, Pm425StelPosition),
                Pm10Stel = BitConverter.ToSingle(data, Pm10StelPosition),
                Pm1Twa = BitConverter.ToSingle(data, Pm1TwaPosition),
                Pm25Twa = BitConverter.ToSingle(data, Pm25TwaPosition),
                Pm425Twa = BitConverter.ToSingle(data, Pm425TwaPosition),
                Pm10Twa = BitConverter.ToSingle(data, Pm10TwaPosition)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"XdOnePlusShiftSummaryService.{nameof(GenerateShiftSummary)}");
            throw;
        }
    }

    /// <summary>
    /// Reads New uint32 at [4] and Total uint32 at [8]; a short reply gives zero counts.
    /// </summary>
    public XdOnePlusEventsCount GenerateShiftSummaryCount(byte[] data)
    {
        try
        {
            return data == null || data.Length < MinimumShiftSummaryCountSize
                ? new XdOnePlusEventsCount(0, 0)
                : new XdOnePlusEventsCount(BitConverter.ToUInt32(data, NewShiftSummariesPosition),
                                           BitConverter.ToUInt32(data, TotalShiftSummariesPosition));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"XdOnePlusShiftSummaryService.{nameof(GenerateShiftSummaryCount)}");
            throw;
        }
    }
}

/*
 * Validates, encodes and decodes serial numbers in two formats: seven characters (two uppercase
 * letters then five digits) or ten digits. EncodeSerialNumber checks input with the same generated
 * regex as IsValidSerialNumber and yields ten bytes for either valid format, zero-padding the
 * short form. DecodeSerialNumber undoes that padding by stopping at the first zero byte. Decoding
 * returns an empty string on any failure, while encoding and validation log and rethrow.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using SelraBex.Interfaces;
using SelraBex.Services;

namespace SelraBex.Services;

public partial class SerialNumberService : ISerialNumberService
{
    private readonly ILogger<SerialNumberService> _logger;

    public SerialNumberService(
        ILogger<SerialNumberService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Both constants are used as character lengths: 7 is the letters-and-digits form, and 10 is
    /// the all-digit form and also the encoded buffer size.
    /// </summary>
    private const int SerialNumberCurrentVersion = 7;
    private const int SerialNumberOldVersion = 10;
    private const string NewSerialNoPattern = "^[A-Z]{2}[0-9]{5}$";
    private const string OldSerialNoPattern = "^[0-9]{10}$";

    public string DecodeSerialNumber(ReadOnlySpan<byte> data)
    {
        try
        {
            // A buffer shorter than the short form cannot hold a serial number, so for example a
            // 5-byte buffer returns an empty string.
            if (data.Length < SerialNumberCurrentVersion)
                return string.Empty;

            int endIndex = data.IndexOf((byte)0); // Find the first null terminator
            if (endIndex < 0)
                endIndex = data.Length; // If no null terminator found, use the entire length

            // Example: the encoded "AB12345" is those seven ASCII bytes plus three zeros, so
            // endIndex is 7 and the padding is dropped; a ten-digit number contains no zero byte
            // and is read whole.
            return Encoding.ASCII.GetString(data.Slice(0, endIndex));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DecodeSerialNumber));
            return string.Empty;
        }
    }

    public byte[] EncodeSerialNumber(string serialNumber)
    {
        try
        {
            if (!IsValidSerialNumber(serialNumber))
                throw new InvalidDataException("The provided serial number is invalid. Please ensure it matches the expected format.");

            if (serialNumber.Length == SerialNumberCurrentVersion)
            {
                // Sizing the array to ten bytes leaves the last three as zero, the terminator
                // DecodeSerialNumber searches for.
                byte[] serialNoData = new byte[SerialNumberOldVersion];
                Encoding.ASCII.GetBytes(serialNumber, 0, serialNumber.Length, serialNoData, 0);
                return serialNoData;
            }
            else if (serialNumber.Length == SerialNumberOldVersion)
            {
                return Encoding.ASCII.GetBytes(serialNumber);
            }
            else
            {
                return [];
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(EncodeSerialNumber));
            throw;
        }
    }

    public bool IsValidSerialNumber(string serialNumber)
    {
        try
        {
            if (string.IsNullOrEmpty(serialNumber))
                return false;

            // The pattern is the two anchored alternatives joined with '|', so a value matches if
            // it fits either format as a whole.
            return SerialNumberRegex().IsMatch(serialNumber);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(IsValidSerialNumber));
            throw;
        }
    }

    [GeneratedRegex($"{NewSerialNoPattern}|{OldSerialNoPattern}")]
    private static partial Regex SerialNumberRegex();
}

/*
 * Reads text files through IFileService in which the first line is a '/'-separated header and
 * every later line is an Intel HEX record. GetMetaDataAsync parses only the header.
 * GetHexRecordsAsync turns the remaining lines into HexRecord objects tagged with the extended
 * linear address in force when each was read. VerifyHexRecord checks a byte buffer, laid out as a
 * 4-byte address, a length byte and the data, against one of those records. All three public
 * methods log and rethrow exceptions.
 */
using IntelHexFormatReader;
using IntelHexFormatReader.Model;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services;

public sealed class TdfuFileService : ITdfuFileService
{
    private const int HexAddressPosition = 0;
    private const int HexLengthPosition = 4;
    private const int HexDataPosition = 5;

    private readonly IFileService _fileService;
    private readonly ILogger<TdfuFileService> _logger;

    public TdfuFileService(IFileService fileService, ILogger<TdfuFileService> logger)
    {
        _fileService = fileService ?? throw new ArgumentNullException(nameof(fileService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<ProgramMetaData?> GetMetaDataAsync(string filename)
    {
        try
        {
            if (!_fileService.VerifyFileExtension(filename))
                throw new NotSupportedException("Invalid file, please select a file with a .tdfu extension");

            var lines = await _fileService.ReadFileAsync(filename);

            // At least four lines are required, so a shorter file yields null. Example: header
            // "x/a/b/c" gives fields a, b and c, with index 0 ignored; a header with fewer than
            // four fields throws, and the exception is rethrown.
            if (lines != null && lines.Length > 3)
            {
                var headerFields = lines[0].Split('/');
                return new ProgramMetaData(headerFields[1], headerFields[2], headerFields[3]);
            }

            return null;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetMetaDataAsync));
            throw;
        }
    }

    public async Task<List<HexRecord>?> GetHexRecordsAsync(string filename)
    {
        try
        {
            int upperAddressWord = 0;
            List<HexRecord> newFirmware = new();

            // Skip(1) drops the header line that GetMetaDataAsync reads, so only hex records are
            // parsed here.
            var lines = (await _fileService.ReadFileAsync(filename)).Skip(1).ToArray();
            if (lines is not null)
            {
                foreach (string line in lines)
                {
                    var hexLine = HexFileLineParser.ParseLine(line);

                    switch (hexLine.RecordType)
                    {
                        case RecordType.StartLinearAddress:
                            break;
                        case RecordType.Data:
                            // Each data record carries the upper word in force when it was read;
                            // records before any extended address record get 0.
                            newFirmware.Add(new HexRecord(hexLine.Bytes, hexLine.Address, upperAddressWord));
                            break;
                        case RecordType.ExtendedLinearAddress:
                            // The two data bytes form a big-endian word, e.g. 0x08, 0x00 becomes
                            // 0x0800, which applies to all following data records until the next
                            // such record.
                            upperAddressWord = hexLine.Bytes[0] << 8;
                            upperAddressWord |= hexLine.Bytes[1];
                            break;
                        default:
                            break;
                    }
                }
            }

            return newFirmware;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetHexRecordsAsync));
            throw;
        }
    }

    public bool VerifyHexRecord(ReadOnlyMemory<byte> data, HexRecord hexRecord)
    {
        try
        {
            ReadOnlySpan<byte> span = data.Span;

            // The length byte is compared first, so a mismatch returns false before the data slice
            // below uses hexRecord.Length.
            bool verifyLength = span[HexLengthPosition] == hexRecord.Length;
            if (!verifyLength)
                return false;

            // BitConverter reads the four bytes in machine byte order; on a little-endian machine,
            // 00 10 00 08 gives 0x08001000.
            int address = BitConverter.ToInt32(span.Slice(HexAddressPosition, 4).ToArray());
            // A buffer too short for this slice throws, and the exception is logged and rethrown
            // rather than reported as false.
            bool verifyData = span.Slice(HexDataPosition, hexRecord.Length).SequenceEqual(
                hexRecord.Data);

            bool verifyAddress = hexRecord.Address == address;
            return verifyAddress && verifyData;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(VerifyHexRecord));
            throw;
        }
    }
}

/*
 * Turns a tdfu firmware file into data records ready for writing. The file is read through the
 * helper service and its first line is dropped. Each remaining line is parsed as an Intel HEX
 * record. Data records are kept together with the current upper address word, and extended linear
 * address records change that word for the records that follow, so line order matters. Any read or
 * parse error is logged and rethrown.
 */
using IntelHexFormatReader;
using IntelHexFormatReader.Model;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services
{
    /// <summary>
    /// Service containing the HexRecord related methods
    /// </summary>
    /// <param name="helperService">HelperService</param>
    /// <param name="logger">ILogger</param>
    public class HexRecordService(IHelperService helperService, ILogger<HexRecordService> logger) : IHexRecordService
    {
        private readonly IHelperService _helperService = helperService;
        private readonly ILogger<HexRecordService> _logger = logger;

        /// <summary>
        /// Process the tdfu file and returns the hex records found in the file
        /// </summary>
        /// <param name="filename">string</param>
        /// <returns>List of HexRecords</returns>
        public List<HexRecord> ProcessTdfuFile(string filename)
        {
            try
            {
                // Starts at zero, so data records that come before any extended address record get
                // an upper word of 0.
                var upperAddressWord = 0;

                var result = new List<HexRecord>();

                // The first line is the metadata header that ProgramMetaDataService reads, not a
                // hex record.
                var lines = this._helperService.ReadFile(filename).Skip(1).ToArray();

                if (lines != null)
                {
                    foreach (var line in lines)
                    {
                        var parsedLine = HexFileLineParser.ParseLine(line);

                        switch (parsedLine.RecordType)
                        {
                            case RecordType.StartLinearAddress:
                                continue;
                            case RecordType.Data:
                                result.Add(new HexRecord(parsedLine.Bytes, parsedLine.Address, upperAddressWord));
                                continue;
                            case RecordType.ExtendedLinearAddress:
                                // Builds the upper 16 address bits big-endian from the two payload
                                // bytes; for example, bytes 0x08 and 0x01 give 0x0801.
                                upperAddressWord = parsedLine.Bytes[0] << 8;
                                upperAddressWord |= parsedLine.Bytes[1];
                                continue;
                            // End-of-file and any other record types carry nothing needed here and
                            // are skipped.
                            default:
                                continue;
                        }
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(ProcessTdfuFile));
                throw;
            }
        }
    }
}

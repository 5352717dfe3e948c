/*
 * Turns raw telemetry packets from the two device models into XdOnePlusTelemetry objects and reads
 * log counts from count packets. The public methods pick a model-specific parser. Each parser
 * checks the packet length, then reads 4-byte values at fixed offsets with BitConverter in the
 * host byte order. The live variants reuse those parsers and can rescale the particulate values to
 * mg_m3. The only shared state is the injected date-time service and logger, and every method logs
 * any exception and rethrows it.
 */
using System;
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services
{
    internal sealed class XdOnePlusTelemetryService : IXdOnePlusTelemetryService
    {
        /// <summary>
        /// The count packet holds two uint32 values at offsets 4 and 8. Together they cover bytes
        /// 4–11, so shorter packets are answered with zero counts.
        /// </summary>
        private const int MinimumTelemetryCountDataSize = 14;
        private const int NewDataLogsPosition = 4;
        private const int TotalDataLogsPosition = 8;

        /// <summary>
        /// The last XdOne field is PM10 TWA at offset 60 and fills bytes 60–63, so a full XdOne
        /// packet must be at least 65 bytes.
        /// </summary>
        private const int XdOneMinimumDataSize = 65;
        /// <summary>
        /// Any packet of 7 bytes or more is long enough to read the acknowledgement byte at
        /// NackPosition (4).
        /// </summary>
        private const int XdOneNackPackageSize = 7;
        private const int XdOneTspPosition = 12;
        private const int XdOnePm1LivePosition = 16;
        private const int XdOnePm25LivePosition = 20;
        private const int XdOnePm425LivePosition = 24;
        private const int XdOnePm10LivePosition = 28;
        private const int XdOnePm1StelPosition = 32;
        private const int XdOnePm25StelPosition = 36;
        private const int XdOnePm425StelPosition = 40;
        private const int XdOnePm10LStelPosition = 44;
        private const int XdOnePm1TwaPosition = 48;
        private const int XdOnePm25TwaPosition = 52;
        private const int XdOnePm425TwaPosition = 56;
        private const int XdOnePm10TwaPosition = 60;

        /// <summary>
        /// XdOnePlus adds longitude at offset 64 and latitude at 68. Latitude ends at byte 71, and
        /// the minimum size is 73.
        /// </summary>
        private const int XdOnePlusMinimumDataSize = 73;
        private const int XdOnePlusTspPosition = 12;
        private const int XdOnePlusPm1LivePosition = 16;
        private const int XdOnePlusPm25LivePosition = 20;
        private const int XdOnePlusPm425LivePosition = 24;
        private const int XdOnePlusPm10LivePosition = 28;
        private const int XdOnePlusPm1StelPosition = 32;
        private const int XdOnePlusPm25StelPosition = 36;
        private const int XdOnePlusPm425StelPosition = 40;
        private const int XdOnePlusPm10LStelPosition = 44;
        private const int XdOnePlusPm1TwaPosition = 48;
        private const int XdOnePlusPm25TwaPosition = 52;
        private const int XdOnePlusPm425TwaPosition = 56;
        private const int XdOnePlusPm10TwaPosition = 60;
        private const int XdOnePlusLongitudePosition = 64;
        private const int XdOnePlusLatitudePosition = 68;

        /// <summary>
        /// Live readings are divided by this when mg_m3 is requested; for example a stored 250
        /// becomes 0.25.
        /// </summary>
        private const int MgConversion = 1000;
        /// <summary>
        /// In a packet too short to hold data, a 0 here means Nack and any other value means Error.
        /// </summary>
        private const int NackPosition = 4;

        private readonly IXdOnePlusDateTimeService _dateTimeService;
        private readonly ILogger<XdOnePlusTelemetryService> _logger;

        public XdOnePlusTelemetryService(IXdOnePlusDateTimeService dateTimeService, ILogger<XdOnePlusTelemetryService> logger)
        {
            _dateTimeService = dateTimeService;
            _logger = logger;
        }

        /// <summary>
        /// An unknown model gives a default-constructed telemetry object with no parsing done; it
        /// does not return null.
        /// </summary>
        public XdOnePlusTelemetry GenerateTelemetry(XdOneModels model, byte[] data)
        {
            try
            {
                return model switch
                {
                    XdOneModels.XdOne => GenerateXdOneTelemetry(data),
                    XdOneModels.XdOnePlus => GenerateXdOnePlusTelemetry(data),
                    _ => new XdOnePlusTelemetry()
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "TelemetryService.GenerateTelemetry");
                throw;
            }
        }

        /// <summary>
        /// Unlike GenerateTelemetry, an unknown model returns null here. So does a packet that is
        /// too short.
        /// </summary>
        public XdOnePlusTelemetry? GenerateLiveTelemetry(XdOneModels model, byte[] data, Units units)
        {
            try
            {
                return model switch
                {
                    XdOneModels.XdOne => GenerateXdOneLiveTelemetry(data, units),
                    XdOneModels.XdOnePlus => GenerateXdOnePlusLiveTelemetry(data, units),
                    _ => null
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "TelemetryService.GenerateLiveTelemetry");
                throw;
            }
        }

        /// <summary>
        /// With a 14-byte packet whose bytes 4–7 encode 3 and bytes 8–11 encode 20, the result is
        /// (3, 20). A null or shorter packet gives (0, 0).
        /// </summary>
        public XdOnePlusEventsCount GetTelemetryCount(byte[] data)
        {
            try
            {
                if (null == data || data.Length < MinimumTelemetryCountDataSize) return new XdOnePlusEventsCount(0, 0);

                var newLogs = BitConverter.ToUInt32(data, NewDataLogsPosition);
                var totalLogs = BitConverter.ToUInt32(data, TotalDataLogsPosition);

                return new XdOnePlusEventsCount(newLogs, totalLogs);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "TelemetryService.GetTelemetryCount");
                throw;
            }
        }

        /// <summary>
        /// There are three outcomes. Under 7 bytes gives Error, 7–64 bytes gives Nack or Error from
        /// byte 4, and 65 bytes or more gives a fully parsed reading.
        /// </summary>
        private XdOnePlusTelemetry GenerateXdOneTelemetry(byte[] data)
        {
            try
            {
                var telemetry = new XdOnePlusTelemetry();

                if (null == data || data.Length < XdOneNackPackageSize)
                {
                    telemetry.Status = Status.Error;
                    return telemetry;
                }

                if (data.Length < XdOneMinimumDataSize)
                {
                    telemetry.Status = data[NackPosition] == 0 ? Status.Nack : Status.Error;
                    return telemetry;
                }

                // The success path builds a fresh object. Longitude and latitude are set to 0
                // because the XdOne layout has no position fields.
                return new XdOnePlusTelemetry
                {
                    Timestamp = _dateTimeService.GenerateTelemetryTimestamp(XdOneModels.XdOne, data),
                    Tsp = CreateUintReading(data, XdOneTspPosition),
                    Pm1Live = CreateFloatReading(data, XdOnePm1LivePosition),
                    Pm25Live = CreateFloatReading(data, XdOnePm25LivePosition),
                    Pm425Live = CreateFloatReading(data, XdOnePm425LivePosition),
                    Pm10Live = CreateFloatReading(data, XdOnePm10LivePosition),
                    Pm1Stel = CreateFloatReading(data, XdOnePm1StelPosition),
                    Pm25Stel = CreateFloatReading(data, XdOnePm25StelPosition),
                    Pm425Stel = CreateFloatReading(data, XdOnePm425StelPosition),
                    Pm10Stel = CreateFloatReading(data, XdOnePm10LStelPosition),
                    Pm1Twa = CreateFloatReading(data, XdOnePm1TwaPosition),
                    Pm25Twa = CreateFloatReading(data, XdOnePm25TwaPosition),
                    Pm425Twa = CreateFloatReading(data, XdOnePm425TwaPosition),
                    Pm10Twa = CreateFloatReading(data, XdOnePm10TwaPosition),
                    Status = Status.OK,
                    Longitude = 0f,
                    Latitude = 0f
                };
            }
            catch (Exception e)
            {
                _logger.LogError(e, "TelemetryService.GenerateXdOneTelemetry");
                throw;
            }
        }

        private XdOnePlusTelemetry GenerateXdOnePlusTelemetry(byte[] data)
        {
            try
            {
                // The status starts as Error, so the null and too-short return below reports Error
                // without setting it again.
                var telemetry = new XdOnePlusTelemetry { Status = Status.Error };
                if (null == data || data.Length < XdOneNackPackageSize)
                {
                    return telemetry;
                }

                if (data.Length < XdOnePlusMinimumDataSize)
                {
                    telemetry.Status = data[NackPosition] == 0 ? Status.Nack : Status.Error;
                    return telemetry;
                }

                // From here every field is read at its XdOnePlus offset. The length check above
                // keeps each 4-byte read inside the array.
                telemetry.Timestamp = _dateTimeService.GenerateTelemetryTimestamp(XdOneModels.XdOnePlus, data);
                telemetry.Tsp = CreateUintReading(data, XdOnePlusTspPosition);
                telemetry.Pm1Live = CreateFloatReading(data, XdOnePlusPm1LivePosition);
                telemetry.Pm25Live = CreateFloatReading(data, XdOnePlusPm25LivePosition);
                telemetry.Pm425Live = CreateFloatReading(data, XdOnePlusPm425LivePosition);
                telemetry.Pm10Live = CreateFloatReading(data, XdOnePlusPm10LivePosition);
                telemetry.Pm1Stel = CreateFloatReading(data, XdOnePlusPm1StelPosition);
                telemetry.Pm25Stel = CreateFloatReading(data, XdOnePlusPm25StelPosition);
                telemetry.Pm425Stel = CreateFloatReading(data, XdOnePlusPm425StelPosition);
                telemetry.Pm10Stel = CreateFloatReading(data, XdOnePlusPm10LStelPosition);
                telemetry.Pm1Twa = CreateFloatReading(data, XdOnePlusPm1TwaPosition);
                telemetry.Pm25Twa = CreateFloatReading(data, XdOnePlusPm25TwaPosition);
                telemetry.Pm425Twa = CreateFloatReading(data, XdOnePlusPm425TwaPosition);
                telemetry.Pm10Twa = CreateFloatReading(data, XdOnePlusPm10TwaPosition);
                telemetry.Longitude = CreateFloatReading(data, XdOnePlusLongitudePosition);
                telemetry.Latitude = CreateFloatReading(data, XdOnePlusLatitudePosition);
                // The status becomes OK only once every field has been read.
                telemetry.Status = Status.OK;

                return telemetry;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GenerateXdOnePlusTelemetry");
                throw;
            }
        }

        /// <summary>
        /// Short packets return null here, not a Nack or Error telemetry object. This check also
        /// stops the shared parser's Nack and Error results from reaching the live path.
        /// </summary>
        private XdOnePlusTelemetry? GenerateXdOneLiveTelemetry(byte[] data, Units units)
        {
            try
            {
                if (null == data || data.Length < XdOneMinimumDataSize) return null;
                var telemetry = GenerateXdOneTelemetry(data);
                // Only the twelve PM fields are rescaled. Tsp, longitude and latitude keep their
                // raw values, and a -1 invalid marker becomes -0.001 after the division.
                if (null != telemetry && units == Units.mg_m3)
                {
                    telemetry.Pm1Live /= MgConversion;
                    telemetry.Pm25Live /= MgConversion;
                    telemetry.Pm425Live /= MgConversion;
                    telemetry.Pm10Live /= MgConversion;
                    telemetry.Pm1Stel /= MgConversion;
                    telemetry.Pm25Stel /= MgConversion;
                    telemetry.Pm425Stel /= MgConversion;
                    telemetry.Pm10Stel /= MgConversion;
                    telemetry.Pm1Twa /= MgConversion;
                    telemetry.Pm25Twa /= MgConversion;
                    telemetry.Pm425Twa /= MgConversion;
                    telemetry.Pm10Twa /= MgConversion;
                }

                return telemetry;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GenerateXdOneLiveTelemetry");
                throw;
            }
        }

        /// <summary>
        /// Same flow as the XdOne live path, but it uses the 73-byte XdOnePlus minimum and parser.
        /// </summary>
        private XdOnePlusTelemetry? GenerateXdOnePlusLiveTelemetry(byte[] data, Units units)
        {
            try
            {
                if (null == data || data.Length < XdOnePlusMinimumDataSize) return null;

                var telemetry = GenerateXdOnePlusTelemetry(data);
                // As with XdOne, only the PM fields are divided by 1000. Position and Tsp are left
                // unchanged.
                if (null != telemetry && units == Units.mg_m3)
                {
                    telemetry.Pm1Live /= MgConversion;
                    telemetry.Pm25Live /= MgConversion;
                    telemetry.Pm425Live /= MgConversion;
                    telemetry.Pm10Live /= MgConversion;
                    telemetry.Pm1Stel /= MgConversion;
                    telemetry.Pm25Stel /= MgConversion;
                    telemetry.Pm425Stel /= MgConversion;
                    telemetry.Pm10Stel /= MgConversion;
                    telemetry.Pm1Twa /= MgConversion;
                    telemetry.Pm25Twa /= MgConversion;
                    telemetry.Pm425Twa /= MgConversion;
                    telemetry.Pm10Twa /= MgConversion;
                }

                return telemetry;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "GenerateXdOnePlusLiveTelemetry");
                throw;
            }
        }

        /// <summary>
        /// Reads four bytes at the position as a float. A NaN result is replaced with -1 so that no
        /// NaN reaches the telemetry. Callers must have checked the length first, because
        /// BitConverter throws if fewer than four bytes remain.
        /// </summary>
        private static float CreateFloatReading(byte[] data, int position)
        {
            var invalidReadingValue = -1f;
            var reading = BitConverter.ToSingle(data, position);
            if (float.IsNaN(reading)) reading = invalidReadingValue;
            return reading;
        }

        /// <summary>
        /// Reads four bytes at the position as an unsigned integer. The all-ones value
        /// uint.MaxValue is reported as 0.
        /// </summary>
        private static uint CreateUintReading(byte[] data, int position)
        {
            var reading = BitConverter.ToUInt32(data, position);
            if (uint.MaxValue == reading) reading = 0;
            return reading;
        }
    }
}

/*
 * Translates raw device responses into alarm events, alarm counts, STEL/TWA periods and
 * thresholds, and builds byte payloads for requesting one alarm log entry or setting periods and
 * thresholds. GenerateAlarm picks the packet layout from the array length alone and hands the
 * bytes to one of two private decoders, which also pass the whole array to the date-time service
 * for the timestamp. Multi-byte fields are read and written with BitConverter, so they follow the
 * machine's byte order. Public methods log and rethrow exceptions, while the two decoders log and
 * return null.
 */
using Microsoft.Extensions.Logging;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services
{
    internal sealed class XdOnePlusAlarmService : IXdOnePlusAlarmService
    {
        /// <summary>
        /// Byte offsets into received arrays; AlarmTypePosition serves both event layouts, and each
        /// XdOnePlus tag offset sits one byte before the matching XdOne one.
        /// </summary>
        private const int AlarmTypePosition = 4;
        private const int XdOneTagOnePosition = 11;
        private const int XdOneTagTwoPosition = 15;
        private const int XdOneTagThreePosition = 19;
        private const int XdOnePlusTagOnePosition = 10;
        private const int XdOnePlusTagTwoPosition = 14;
        private const int XdOnePlusTagThreePosition = 18;
        private const int XdOnePlusTagFourPosition = 22;
        private const int XdOnePlusTagFivePosition = 26;
        /// <summary>
        /// Exact lengths GenerateAlarm uses to tell an XdOne event, an XdOnePlus event and a
        /// seven-byte reply apart; any other length yields no event.
        /// </summary>
        private const int XdOnePacketSize = 29;
        private const int XdOnePlusPacketSize = 32;
        private const int NackMessageSize = 7;
        private const int NackPosition = 4;
        /// <summary>
        /// The threshold, period and count readers each parse their own response, so offsets 4 and
        /// 8 mean different fields depending on which method reads them.
        /// </summary>
        private const int StelThresholdPosition = 4;
        private const int TwaThresholdPosition = 8;
        private const int StelPeriodPosition = 4;
        private const int TwaPeriodPosition = 8;
        private const int NewStelAlarmsPosition = 4;
        private const int NewTwaAlarmsPosition = 8;
        private const int TotalStelAlarmsPosition = 12;
        private const int TotalTwaAlarmsPosition = 16;
        /// <summary>
        /// Shortest arrays the count, period and threshold readers accept; counts read up to byte
        /// 19, periods and thresholds up to byte 11.
        /// </summary>
        private const int MinimumAlarmCount = 22;
        private const int MinimumAlarmPeriodCount = 14;
        private const int MinimumAlarmThresholdCount = 14;

        private readonly ILogger<XdOnePlusAlarmService> _logger;
        private readonly IXdOnePlusDateTimeService _dateTimeService;

        /// <summary>
        /// Both dependencies are required, so a null one fails at construction rather than at first
        /// use.
        /// </summary>
        public XdOnePlusAlarmService(ILogger<XdOnePlusAlarmService> logger, IXdOnePlusDateTimeService dateTimeService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
        }

        public XdOnePlusDeviceEvent GenerateAlarm(byte[] data, XdOneModels model)
        {
            try
            {
                if(data == null)
                {
                    return null;
                }

                // Dispatch depends on length only; the start byte and checksum are not checked
                // here.
                switch (data.Length)
                {
                    // A seven-byte reply returns null whether or not byte 4 is zero; only the
                    // informational log differs.
                    case NackMessageSize:
                        if (data[NackPosition] == 0)
                        {
                            _logger.LogInformation("No alarms to download");
                            return null;
                        }
                        break;
                    case XdOnePacketSize:
                        return GenerateXdOneAlarm(data);
                       
                    case XdOnePlusPacketSize:
                        return GenerateXdOnePlusAlarm(data);
                }
                return null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.GenerateAlarm");
                throw;
            }
        }

        public XdOnePlusAlarmsCount GetAlarmCount(byte[] data)
        {
            try
            {
                // A null or shorter-than-22-byte array gives all four counts as zero rather than
                // failing.
                if (data == null || data.Length < MinimumAlarmCount)
                {
                    return new XdOnePlusAlarmsCount(0, 0, 0, 0);
                }

                // Four unsigned 32-bit values at offsets 4, 8, 12 and 16, passed as new STEL, new
                // TWA, total STEL, total TWA.
                return new XdOnePlusAlarmsCount(BitConverter.ToUInt32(data, NewStelAlarmsPosition),
                                                BitConverter.ToUInt32(data, NewTwaAlarmsPosition),
                                                BitConverter.ToUInt32(data, TotalStelAlarmsPosition),
                                                BitConverter.ToUInt32(data, TotalTwaAlarmsPosition));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.GetAlarmCount");
                throw;
            }
        }
        public XdOnePlusAlarmPeriods GetAlarmPeriods(byte[] data)
        {
            try
            {
                // A null or short array gives two zero periods.
                if (data == null || data.Length < MinimumAlarmPeriodCount)
                {
                    return new XdOnePlusAlarmPeriods(0, 0);
                }

                // The TWA period at offset 8 is passed first and the STEL period at offset 4
                // second.
                return new XdOnePlusAlarmPeriods(BitConverter.ToUInt32(data, TwaPeriodPosition),
                                                 BitConverter.ToUInt32(data, StelPeriodPosition));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.GetAlarmPeriods");
                throw;
            }
        }
        public XdOnePlusAlarmThresholds GetAlarmThresholds(byte[] data)
        {
            try
            {
                if (data == null || data.Length < MinimumAlarmThresholdCount)
                {
                    return new XdOnePlusAlarmThresholds(0, 0);
                }

                // Thresholds are 32-bit floats, STEL at offset 4 and TWA at offset 8, passed in
                // that order; a null or short array gives two zeros.
                return new XdOnePlusAlarmThresholds(BitConverter.ToSingle(data, StelThresholdPosition),
                                                    BitConverter.ToSingle(data, TwaThresholdPosition));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.GetAlarmThresholds");
                throw;
            }
        }

        public List<byte> GetSpecificAlarmLog(uint logIndex, AlarmTypes alarmType)
        {
            try
            {
                // The payload is the alarm type byte followed by the four bytes of logIndex; index
                // 3 on a little-endian machine gives [type, 0x03, 0x00, 0x00, 0x00].
                var command = new List<byte> { (byte)alarmType };
                command.AddRange(BitConverter.GetBytes(logIndex));

                return command;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.GetSpecificAlarmLog");
                throw;
            }
        }

        public List<byte> SetAlarmPeriod(XdOnePlusAlarmPeriods alarmPeriods)
        {
            try
            {
                // A null argument yields an empty payload, not an exception.
                if (alarmPeriods == null)
                {
                    return new List<byte>();
                }

                var updateAlarmBytes = new List<byte>();                

                // STEL bytes precede TWA bytes, the same order as offsets 4 and 8 that
                // GetAlarmPeriods reads.
                updateAlarmBytes.AddRange(BitConverter.GetBytes(alarmPeriods.StelPeriod));
                updateAlarmBytes.AddRange(BitConverter.GetBytes(alarmPeriods.TwaPeriod));

                return updateAlarmBytes;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.SetAlarmPeriod");
                throw;
            }
        }

        public List<byte> SetAlarmThresholds(XdOnePlusAlarmThresholds alarmThresholds)
        {
            try
            {
                // A null argument yields an empty payload, not an exception.
                if (alarmThresholds == null)
                {
                    return new List<byte>();
                }


                var updateAlarmBytes = new List<byte>();
                // STEL threshold bytes come before TWA, matching the offsets GetAlarmThresholds
                // reads.
                updateAlarmBytes.AddRange(BitConverter.GetBytes(alarmThresholds.Stel));
                updateAlarmBytes.AddRange(BitConverter.GetBytes(alarmThresholds.Twa));

                return updateAlarmBytes;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "AlarmService.SetAlarmThresholds");
                throw;
            }
        }

        #region Private Methods
        /// <summary>
        /// Generates an XdOne alarm event from the received byte payload.
        /// </summary>
        private XdOnePlusDeviceEvent GenerateXdOneAlarm(byte[] data)
        {
            try
            {
                // In the 29-byte layout the threshold and measured value are floats at 11 and 15,
                // and the PM size is a 32-bit value at 19 ending at byte 22; longitude and
                // latitude are set to zero so the dictionary carries the same keys as an XdOnePlus
                // event.
                return new XdOnePlusDeviceEvent
                {
                    Event = (EventType)data[AlarmTypePosition],
                    Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOne, data),
                    Events = new Dictionary<EventKeys, object>
                    {
                        { EventKeys.Threshold, BitConverter.ToSingle(data, XdOneTagOnePosition) },
                        { EventKeys.Value, BitConverter.ToSingle(data, XdOneTagTwoPosition) },
                        { EventKeys.PmSize, (PmSizes)BitConverter.ToUInt32(data, XdOneTagThreePosition) },
                        { EventKeys.Longitude, 0},
                        { EventKeys.Latitude, 0}
                    }
                };
            }
            catch (Exception ex)
            {
                // Returning null means a failure in decoding or timestamping reaches GenerateAlarm
                // as a null result, not as an exception.
                _logger.LogError(ex, "AlarmService.GenerateXdOneAlarm");
                return null;
            }
        }
        /// <summary>
        /// Generates an XdOnePlus alarm event from the received byte payload.
        /// </summary>
        private XdOnePlusDeviceEvent GenerateXdOnePlusAlarm(byte[] data)
        {
            try
            {
                // The 32-byte layout adds longitude and latitude floats at 22 and 26, so the last
                // field ends at byte 29 of 32.
                return new XdOnePlusDeviceEvent
                {
                    Event = (EventType)data[AlarmTypePosition],
                    Timestamp = _dateTimeService.GenerateEventTimestamp(XdOneModels.XdOnePlus, data),
                    Events = new Dictionary<EventKeys, object>
                    {
                        { EventKeys.Threshold, BitConverter.ToSingle(data, XdOnePlusTagOnePosition) },
                        { EventKeys.Value, BitConverter.ToSingle(data, XdOnePlusTagTwoPosition) },
                        { EventKeys.PmSize, (PmSizes)BitConverter.ToUInt32(data, XdOnePlusTagThreePosition) },
                        { EventKeys.Longitude, BitConverter.ToSingle(data, XdOnePlusTagFourPosition) },
                        { EventKeys.Latitude, BitConverter.ToSingle(data, XdOnePlusTagFivePosition) }
                    }
                    
                };
            }
            catch (Exception ex)
            { 
                // As in the XdOne decoder, any failure is logged and becomes a null event.
                _logger.LogError(ex, "AlarmService.GenerateXdOnePlusAlarm");
                return null;
            }
        }
        #endregion Private Methods
    }
}

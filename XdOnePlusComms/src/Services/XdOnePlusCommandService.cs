/*
 * Builds the outgoing byte packets for the device protocol. Each public method picks a Command
 * code, may get an encoded payload from the settings, alarm or compliance-check service, and
 * passes both to CreateCommand, which frames them. Every packet is laid out as the start byte, the
 * total length, a magic-cookie byte, the command code, the payload and then the CRC bytes computed
 * over all the bytes before them. Setter methods log the requested value before encoding it.
 * Nothing here sends the bytes or reads replies, so callers must transmit the returned list
 * themselves.
 */
using Microsoft.Extensions.Logging;
namespace XdOnePlusComms.Services;
using Enums;
using Interfaces;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps no mutable state of its own, and every dependency is required: passing null for any of
/// them throws at construction.
/// </summary>
internal sealed class XdOnePlusCommandService(IMagicCookieService magicCookieService, ICrcService crcService, IXdOnePlusSettingsService deviceSettingsService, IXdOnePlusComplianceCheckService xdOnePlusComplianceCheckService, IXdOnePlusAlarmService alarmService, ILogger<XdOnePlusCommandService> logger) : IXdOnePlusCommandService
{
    /// <summary>
    /// First byte of every framed packet.
    /// </summary>
    private const byte StartCommand = 0xAA;

    /// <summary>
    /// Added to the payload length to form the length byte, so a packet with no payload reports 6
    /// and a packet with one payload byte reports 7.
    /// </summary>
    internal const int MinimumPacketSize = 6;

    private readonly ICrcService _crcService = crcService ?? throw new ArgumentNullException(nameof(crcService));
    private readonly IMagicCookieService _magicCookieService = magicCookieService ?? throw new ArgumentNullException(nameof(magicCookieService));
    private readonly IXdOnePlusSettingsService _deviceSettingsService = deviceSettingsService ?? throw new ArgumentNullException(nameof(deviceSettingsService));
    private readonly IXdOnePlusComplianceCheckService _xdOnePlusComplianceCheckService = xdOnePlusComplianceCheckService ?? throw new ArgumentNullException(nameof(xdOnePlusComplianceCheckService));
    private readonly IXdOnePlusAlarmService _alarmService = alarmService ?? throw new ArgumentNullException(nameof(alarmService));
    private readonly ILogger<XdOnePlusCommandService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Parameterless queries send only the header and the CRC, and their length byte is 6.
    /// </summary>
    public List<byte> Ping() => CreateCommand(Command.Ping);

    public List<byte> GetBatteryLevel() => CreateCommand(Command.GetBatteryLevel);

    public List<byte> GetAlarmCount() => CreateCommand(Command.GetAlarmCount);

    public List<byte> GetEventCount() => CreateCommand(Command.GetEventCount);

    public List<byte> GetTelemetryCount() => CreateCommand(Command.GetTelemetryCount);

    public List<byte> GetFirmwareVersion() => CreateCommand(Command.GetFirmwareVersion);

    public List<byte> GetLiveTelemetry() => CreateCommand(Command.GetLiveTelemetry);

    /// <summary>
    /// Identify reuses the serial-number encoding, so its payload is the same bytes that
    /// SetSerialNumber would send for the same string; only the command code differs.
    /// </summary>
    public List<byte> IdentifyDevice(string serialNumber) => CreateCommand(Command.Identify, _deviceSettingsService.SetSerialNumber(serialNumber));

    public List<byte> GetParticleDensity() => CreateCommand(Command.GetParticleDensity);

    public List<byte> GetNewTelemetry() => CreateCommand(Command.GetNewTelemetry);

    public List<byte> GetNewEvents() => CreateCommand(Command.GetNewEvents);

    /// <summary>
    /// The alarm type's enum value is cast straight to a single payload byte, which gives a length
    /// byte of 7.
    /// </summary>
    public List<byte> GetNewAlarms(AlarmTypes alarmType) => CreateCommand(Command.GetNewAlarms, [(byte)alarmType]);

    public List<byte> ClearMemory(MemoryType memoryType)
    {
        _logger.LogInformation("Clearing {Memory} memory", memoryType);
        // The payload is built before CreateCommand runs. An exception thrown by the settings
        // service here is therefore not caught by CreateCommand's handler and reaches the caller,
        // unlike framing failures.
        return CreateCommand(Command.ClearMemory, _deviceSettingsService.ClearMemory(memoryType));
    }

    public List<byte> GetAlarmThresholds() => CreateCommand(Command.GetAlarmThresholds);

    public List<byte> SetAlarmThresholds(XdOnePlusAlarmThresholds alarmThresholds)
    {
        _logger.LogInformation("Setting alarm periods, stel = {Stel}, twa = {Twa}", alarmThresholds.Stel, alarmThresholds.Twa);
        return CreateCommand(Command.SetAlarmThresholds, _alarmService.SetAlarmThresholds(alarmThresholds));
    }

    public List<byte> GetAlarmPeriods() => CreateCommand(Command.GetAlarmPeriods);

    public List<byte> SetAlarmPeriods(XdOnePlusAlarmPeriods alarmPeriods)
    {
        _logger.LogInformation("Setting alarm periods, stel = {Stel}, twa = {Twa}", alarmPeriods.StelPeriod, alarmPeriods.TwaPeriod);
        return CreateCommand(Command.SetAlarmPeriods, _alarmService.SetAlarmPeriod(alarmPeriods));
    }

    public List<byte> GetOperatingMode() => CreateCommand(Command.GetOperatingMode);

    public List<byte> SetOperatingMode(OperatingMode operatingMode)
    {
        _logger.LogInformation("Setting Operating mode to {OperatingMode}", operatingMode);
        return CreateCommand(Command.SetOperatingMode, _deviceSettingsService.SetOperatingMode(operatingMode));
    }

    public List<byte> GetDateTime() => CreateCommand(Command.GetDateTime);

    public List<byte> SetDateTime(XdOneModels model)
    {
        // The logged time is read here, separately from whatever time value the settings service
        // encodes for the given model.
        _logger.LogInformation("Setting device date and time to {Time}", DateTimeOffset.UtcNow);
        return CreateCommand(Command.SetDateTime, _deviceSettingsService.SetDateTime(model));
    }

    public List<byte> GetDeviceName() => CreateCommand(Command.GetName);

    public List<byte> SetDeviceName(string name)
    {
        _logger.LogInformation("Setting device name to {Name}", name);
        return CreateCommand(Command.SetName, _deviceSettingsService.SetDeviceName(name));
    }

    public List<byte> GetLogRate() => CreateCommand(Command.GetLogRate);

    public List<byte> SetLogRate(XdOneModels model, ushort logRate)
    {
        _logger.LogInformation("Setting log rate to {LogRate}", logRate);
        return CreateCommand(Command.SetLogRate, _deviceSettingsService.SetLogRate(model, logRate));
    }

    public List<byte> SetComplianceCheckMode(XdOneModels model, bool enabled)
    {
        _logger.LogInformation("Set Compliance Audit Check mode, enabled = {Enabled}.", enabled);
        // For a model it does not handle, the compliance service returns null, and CreateCommand
        // treats that as an empty payload and still frames a 6-length packet. In
        // XdOnePlusComplianceCheckService this call also draws a new session token, so results
        // from any earlier check are then rejected.
        return CreateCommand(Command.SetComplianceCheckMode, _xdOnePlusComplianceCheckService.CreateCommand(model, enabled));
    }

    public List<byte> GetComplianceCheckResult() => CreateCommand(Command.GetComplianceCheckResult);

    public List<byte> GetPmSize() => CreateCommand(Command.GetPmSize);

    public List<byte> SetPmSize(PmSizes pmSize)
    {
        _logger.LogInformation("Setting PM Size {PmSize}", pmSize);
        return CreateCommand(Command.SetPmSize, _deviceSettingsService.SetPmSize(pmSize));
    }

    public List<byte> RemoteShutdown()
    {
        _logger.LogInformation("Starting Remote shutdown...");
        return CreateCommand(Command.RemoteShutdown);
    }

    public List<byte> GetShiftSummary() => CreateCommand(Command.GetShiftSummary);

    public List<byte> GetShiftSummaryCount() => CreateCommand(Command.GetShiftSummaryCount);

    public List<byte> GetMinimumShiftTime() => CreateCommand(Command.GetMinimumShiftTime);

    public List<byte> SetMinimumShiftTime(XdOneModels model, ushort time)
    {
        _logger.LogInformation("Setting minimum shift time to {Time}", time);
        return CreateCommand(Command.SetMinimumShiftTime, _deviceSettingsService.SetMinimumShiftTime(model, time));
    }

    public List<byte> GetComplianceCheckDeadline()
    {
        _logger.LogInformation("Getting Compliance Check Deadline");
        return CreateCommand(Command.GetComplianceCheckDeadline);
    }

    public List<byte> GetUserCalibrationMultiplier() => CreateCommand(Command.GetUserCalibrationMultiplier);

    public List<byte> SetUserCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusUserCalibrationMultiplier)
    {
        _logger.LogInformation("Setting user calibration multiplier: {Multiplier}", xdOnePlusUserCalibrationMultiplier);
        // Uses the same payload encoder as SetCalibrationMultiplier; the two packets differ only
        // in command code.
        return CreateCommand(Command.SetUserCalibrationMultiplier, _deviceSettingsService.SetCalibrationMultiplier(xdOnePlusUserCalibrationMultiplier));
    }

    public List<byte> DeviceLock(bool deviceLock)
    {
        _logger.LogInformation("Setting device lock = {DeviceLock}", deviceLock);
        return CreateCommand(Command.SettingsLock, _deviceSettingsService.DeviceLock(deviceLock));
    }

    public List<byte> SetSerialNumber(string serialNumber)
    {
        _logger.LogInformation("Setting serial number to {SerialNumber}", serialNumber);
        return CreateCommand(Command.SetSerialNumber, _deviceSettingsService.SetSerialNumber(serialNumber));
    }

    public List<byte> SetParticleDensity(float particleDensity)
    {
        _logger.LogInformation("Setting particle density to {ParticleDensity}", particleDensity);
        return CreateCommand(Command.SetParticleDensity, _deviceSettingsService.SetParticleDensity(particleDensity));
    }

    public List<byte> GetOpcSerial() => CreateCommand(Command.GetOpcSerial);

    public List<byte> GetBatteryCycleCount() => CreateCommand(Command.GetBatteryCycleCount);

    public List<byte> ForceChargerOnOff(byte onOff, byte stayAlive)
    {
        _logger.LogInformation("Force Charger On off: {OnOff},{StayAlive}", onOff, stayAlive);
        // The caller's two bytes are sent as the payload exactly as given, with no range check.
        return CreateCommand(Command.ForceChargerOnOff, [onOff, stayAlive]);
    }

    public List<byte> SetBatteryParameters(XdOnePlusBatteryParameters xdOnePlusBatteryParameters)
    {
        _logger.LogInformation("Setting battery parameters {BatteryParameters}", xdOnePlusBatteryParameters);
        return CreateCommand(Command.SetBatteryParameters, _deviceSettingsService.SetBatteryParameters(xdOnePlusBatteryParameters));
    }

    public List<byte> SetComplianceCheckDeadline()
    {
        // The logged deadline is computed here as 90 days from now. The encoded bytes come from
        // the compliance service's own date calculation and are not taken from this value.
        _logger.LogInformation("Set Compliance Check Deadline {DeadlineDate}.", DateTime.UtcNow.AddDays(90));
        return CreateCommand(Command.SetComplianceDeadline, _xdOnePlusComplianceCheckService.CreateComplianceCheckDeadlineCommand());
    }

    public List<byte> SetCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusCalibrationMultiplier)
    {
        _logger.LogInformation("Setting calibration multiplier {Multiplier}", xdOnePlusCalibrationMultiplier);
        return CreateCommand(Command.SetCalibrationMultiplier, _deviceSettingsService.SetCalibrationMultiplier(xdOnePlusCalibrationMultiplier));
    }

    public List<byte> GetCalibrationMultiplier() => CreateCommand(Command.GetCalibrationMultiplier);

    /// <summary>
    /// Null data is treated as an empty payload. A failure is logged and returns an empty list
    /// instead of throwing, so callers must check for an empty result before sending. Failures
    /// include a payload longer than 249 bytes, which pushes the length past 255 and makes
    /// Convert.ToByte overflow, and an exception from the cookie or CRC service.
    /// </summary>
    internal List<byte> CreateCommand(Command command, List<byte>? data = null)
    {
        try
        {
            // Copying to an array turns a null payload into an empty one and fixes the length used
            // in the header.
            var dataArray = data?.ToArray() ?? [];
            // The header order is start byte, length, cookie, command; for a two-byte payload the
            // length byte is 2 + 6 = 8.
            var outgoingCommand = new List<byte>
            {
                StartCommand,
                Convert.ToByte(dataArray.Length + MinimumPacketSize),
                _magicCookieService.Generate(),
                (byte)command
            };

            outgoingCommand.AddRange(dataArray);
            // The CRC is computed over the header and payload already in the list, so it must be
            // appended last; anything added after it would leave the checksum covering the wrong
            // bytes.
            outgoingCommand.AddRange(_crcService.Generate(outgoingCommand));
            return outgoingCommand;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOnePlusComms.GenerateOutgoingCommand");
            return [];
        }
    }
}

/*
 * Builds request frames as byte lists, one method per device operation, with names matching the
 * IXdOnePlusComms calls. Most getters take no arguments; setters take the value to encode and, for
 * some, the device model. Each call returns a fresh list holding the bytes of a single request.
 */
using System.Collections.Generic;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusCommandService
{
    List<byte> Ping();

    List<byte> GetBatteryLevel();

    List<byte> GetAlarmCount();
    
    List<byte> GetEventCount();
    
    List<byte> GetTelemetryCount();
    
    List<byte> GetFirmwareVersion();
    
    List<byte> GetLiveTelemetry();
    
    /// <summary>
    /// Addresses the identify request to one device by its serial number string.
    /// </summary>
    List<byte> IdentifyDevice(string serialNumber);
    
    List<byte> GetParticleDensity();
    
    /// <summary>
    /// The three download requests take no index or range, so each call asks only for the log's new
    /// records.
    /// </summary>
    List<byte> GetNewTelemetry();

    List<byte> GetNewEvents();
    
    /// <summary>
    /// The alarm type picks which log, STEL or TWA, the request reads.
    /// </summary>
    List<byte> GetNewAlarms(AlarmTypes alarmType);

    List<byte> ClearMemory(MemoryType memoryType);
    
    List<byte> GetAlarmThresholds();
    
    List<byte> SetAlarmThresholds(XdOnePlusAlarmThresholds alarmThresholds);
    
    List<byte> GetAlarmPeriods();
    
    List<byte> SetAlarmPeriods(XdOnePlusAlarmPeriods alarmPeriods);

    List<byte> GetOperatingMode();
    
    List<byte> SetOperatingMode(OperatingMode operatingMode);
    
    List<byte> GetDateTime();
    
    /// <summary>
    /// Takes no time value; the builder supplies the time it encodes.
    /// </summary>
    List<byte> SetDateTime(XdOneModels model);
    
    List<byte> GetDeviceName();
    
    List<byte> SetDeviceName(string name);
    
    List<byte> GetLogRate();
    
    /// <summary>
    /// Log rate and minimum shift time are encoded with the model, as 16-bit values.
    /// </summary>
    List<byte> SetLogRate(XdOneModels model, ushort logRate);

    List<byte> SetComplianceCheckMode(XdOneModels model, bool enabled);
    
    List<byte> GetComplianceCheckResult();
    
    List<byte> GetPmSize();
    
    List<byte> SetPmSize(PmSizes pmSize);

    List<byte> RemoteShutdown();

    List<byte> GetShiftSummary();

    List<byte> GetShiftSummaryCount();
    
    List<byte> GetMinimumShiftTime();
    
    List<byte> SetMinimumShiftTime(XdOneModels model, ushort time);

    List<byte> GetComplianceCheckDeadline();

    List<byte> GetUserCalibrationMultiplier();
    
    List<byte> SetUserCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusUserCalibration);
    
    List<byte> DeviceLock(bool deviceLock);
    
    List<byte> SetSerialNumber(string serialNumber);
    
    List<byte> SetParticleDensity(float particleDensity);
    
    List<byte> GetOpcSerial();
    
    List<byte> GetBatteryCycleCount();

    /// <summary>
    /// Both switches are passed as raw bytes rather than bools, so the caller chooses the exact
    /// byte values sent.
    /// </summary>
    List<byte> ForceChargerOnOff(byte onOff, byte stayAlive);
    
    List<byte> SetBatteryParameters(XdOnePlusBatteryParameters xdOnePlusBatteryParameters);
    
    /// <summary>
    /// Takes no deadline value, so the deadline encoded comes from the implementation.
    /// </summary>
    List<byte> SetComplianceCheckDeadline();

    List<byte> SetCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusCalibrationMultiplier);
    List<byte> GetCalibrationMultiplier();
}

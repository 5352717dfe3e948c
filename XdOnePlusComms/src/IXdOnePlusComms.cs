/*
 * Defines the asynchronous device API that sits above a byte link. Open takes a port name, and
 * most later calls take no port, returning a decoded reply as a model, a value or a success flag.
 * Log downloads return a Status paired with the decoded list and accept a cancellation token, and
 * four progress events carrying a uint match the four download kinds. Several calls also take an
 * XdOneModels value.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms;

public interface IXdOnePlusComms
{
    bool Open(string port);
    bool Close();

    List<string> GetComPorts();

    /// <summary>
    /// Returns ping results in a dictionary keyed by string; PingAsync is the single-port form,
    /// giving serial number, model, port and bootloader flag.
    /// </summary>
    Task<Dictionary<string, XdOnePlusPingResult>> ScanForDevicesAsync();

    Task<XdOnePlusPingResult> PingAsync(string comPort);

    Task<byte> GetBatteryLevelAsync();

    /// <summary>
    /// The count tasks return nullable records, so callers must handle null separately from a count
    /// of zero.
    /// </summary>
    Task<XdOnePlusAlarmsCount?> GetAlarmCountAsync();

    Task<XdOnePlusEventsCount?> GetEventsCountAsync();
    
    /// <summary>
    /// Telemetry counts reuse XdOnePlusEventsCount, giving New and Total.
    /// </summary>
    Task<XdOnePlusEventsCount?> GetTelemetryCountAsync();
    
    Task<string> GetFirmwareVersionAsync();
    
    /// <summary>
    /// A live reading needs both the device model and the Units to report values in.
    /// </summary>
    Task<XdOnePlusTelemetry> GetLiveTelemetryAsync(XdOneModels model, Units units);
    
    Task<bool> IdentifyDeviceAsync(string serialNumber);
    
    Task<float> GetParticleDensityAsync();
    
    /// <summary>
    /// Pairs a Status with the list, so an outcome is reported even when the list comes back empty.
    /// </summary>
    Task<(Status, List<XdOnePlusTelemetry>)> GetTelemetryAsync(XdOneModels model, CancellationToken cancellationToken);

    Task<(Status, List<XdOnePlusDeviceEvent>)> GetEventsAsync(CancellationToken cancellationToken);
    
    /// <summary>
    /// TWA and STEL alarm logs are fetched by separate calls, both returning XdOnePlusDeviceEvent
    /// lists.
    /// </summary>
    Task<(Status, List<XdOnePlusDeviceEvent>)> GetTwaAlarmsAsync(XdOneModels model, CancellationToken cancellationToken);
    
    Task<(Status, List<XdOnePlusDeviceEvent>)> GetStelAlarmsAsync(XdOneModels model, CancellationToken cancellationToken);
    
    Task<bool> ClearMemoryAsync(MemoryType memoryType);
    
    Task<XdOnePlusAlarmThresholds> GetAlarmThresholdsAsync();
    
    Task<bool> SetAlarmThresholdsAsync(XdOnePlusAlarmThresholds alarmThresholds);
    
    Task<XdOnePlusAlarmPeriods> GetAlarmPeriodsAsync();
    
    Task<bool> SetAlarmPeriodsAsync(XdOnePlusAlarmPeriods alarmPeriods);
    
    Task<OperatingMode> GetOperatingModeAsync();
    
    Task<bool> SetOperatingModeAsync(OperatingMode operatingMode);
    
    Task<DateTimeOffset> GetDateTimeAsync(XdOneModels model);
    
    /// <summary>
    /// Takes no time argument; the time written to the device is chosen by the implementation, not
    /// the caller.
    /// </summary>
    Task<bool> SetDateTimeAsync(XdOneModels model);
    
    Task<string> GetDeviceNameAsync();
    
    Task<bool> SetDeviceNameAsync(string name);
    
    Task<ushort> GetLogRateAsync(XdOneModels model);
    
    Task<bool> SetLogRateAsync(XdOneModels model, ushort logRate);
    
    Task<bool> SetComplianceCheckModeAsync(XdOneModels model, bool enabled);
    
    Task<XdOnePlusComplianceCheck> GetComplianceCheckAsync();
    
    Task<PmSizes> GetPmSizeAsync();
    
    Task<bool> SetPmSizeAsync(PmSizes pmSize);
    
    Task<bool> RemoteShutdownAsync();

    Task<(Status, List<XdOnePlusShiftSummary>)> GetShiftSummariesAsync(XdOneModels model, CancellationToken cancellationToken);
    
    /// <summary>
    /// Shift-summary counts are also nullable and also reuse XdOnePlusEventsCount, but this call
    /// needs the model.
    /// </summary>
    Task<XdOnePlusEventsCount?> GetShiftSummaryCountAsync(XdOneModels model);
    
    Task<ushort> GetMinimumShiftTimeAsync(XdOneModels model);
    
    Task<bool> SetMinimumShiftTimeAsync(XdOneModels model, ushort shiftTime);
    
    Task<DateTimeOffset> GetComplianceCheckDeadlineAsync(XdOneModels model);
    
    Task<XdOnePlusCalibrationMultiplier> GetUserCalibrationMultiplierAsync(XdOneModels model);
    
    Task<bool> SetUserCalibrationMultiplierAsync(XdOneModels model, XdOnePlusCalibrationMultiplier xdOnePlusUserCalibration);
    
    Task<bool> DeviceLockAsync(bool deviceLock);
    
    Task<bool> SetSerialNumberAsync(string serialNumber);
    
    Task<bool> SetParticleDensityAsync(float particleDensity);
    
    Task<string> GetOpcSerialAsync();
    
    Task<float> GetBatteryCycleCountAsync();

    Task<bool> ForceChargerOnOffAsync(byte onOff, byte stayAlive);
    
    Task<bool> SetBatteryParametersAsync(XdOnePlusBatteryParameters xdOnePlusBatteryParameters);
    
    /// <summary>
    /// Like SetDateTimeAsync, this takes only the model; the deadline value itself is not supplied
    /// by the caller.
    /// </summary>
    Task<bool> SetComplianceCheckDeadlineAsync(XdOneModels model);

    Task<bool> SetCalibrationMultiplierAsync(XdOnePlusCalibrationMultiplier xdOnePlusCalibrationMultiplier);
    Task<XdOnePlusCalibrationMultiplier> GetCalibrationMultiplierAsync();

    /// <summary>
    /// Progress events for the telemetry, alarm, event and shift-summary downloads, each carrying a
    /// uint.
    /// </summary>
    event EventHandler<uint> TelemetryDownloadProgress; 
    event EventHandler<uint> AlarmsDownloadProgress; 
    event EventHandler<uint> EventsDownloadProgress; 
    event EventHandler<uint> ShiftSummariesDownloadProgress; 
}

/*
 * Decodes alarm reply bytes into alarm records, counts, periods and thresholds, and builds request
 * bytes for setting periods and thresholds. GenerateAlarm takes the device model alongside the
 * bytes, and GetSpecificAlarmLog addresses one record by index in either the STEL or the TWA log.
 */
using System.Collections.Generic;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusAlarmService
{
    XdOnePlusDeviceEvent GenerateAlarm(byte[] data, XdOneModels model);
    
    XdOnePlusAlarmsCount GetAlarmCount(byte[] data);
    
    XdOnePlusAlarmPeriods GetAlarmPeriods(byte[] data);
    
    XdOnePlusAlarmThresholds GetAlarmThresholds(byte[] data);
    
    List<byte> SetAlarmPeriod(XdOnePlusAlarmPeriods alarmPeriods);
    
    List<byte> SetAlarmThresholds(XdOnePlusAlarmThresholds alarmThresholds);

    List<byte> GetSpecificAlarmLog(uint logIndex, AlarmTypes alarmType);
}

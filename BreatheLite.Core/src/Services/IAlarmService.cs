using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the STEL/TWA alarms downloaded from devices and reads them back.
/// </summary>
public interface IAlarmService
{
    Task<List<Alarm>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate, Units units);

    Task<List<Alarm>> GetAsync(List<string> serialNumbers, PmSizes pmSize, DateTime startDate, DateTime endDate, Units pmUnits);

    Task<bool> InsertAsync(List<XdOnePlusDeviceEvent> deviceEvents, string serialNumber);
}

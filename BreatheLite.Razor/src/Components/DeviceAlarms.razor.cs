using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Razor.ViewModels;
using BreatheLite.Core.Services;

namespace BreatheLite.Razor.Components;

/// <summary>
/// Represents a component that displays a data grid of device alarms, allowing users to filter and page through the results. Provides functionality for updating the displayed alarms based on device, measurement, and time range parameters.
/// </summary>
public partial class DeviceAlarms : ComponentBase
{

    /// <summary>
    /// Gets the total number of alarms currently displayed in the data grid.
    /// </summary>
    public int AlarmCount { get; private set; } = 0;

    [Inject]
    private IAlarmService alarmService { get; set; } = default!;

    private FluentDataGrid<AlarmViewModel>? grid;

    private IQueryable<AlarmViewModel>? alarms;

    private IQueryable<AlarmViewModel>? filteredAlarms;

    private PaginationState alarmPagination = new PaginationState { ItemsPerPage = 10 };

    private string deviceFilter = string.Empty;

    protected override void OnInitialized()
    {
        alarms ??= Enumerable.Empty<AlarmViewModel>().AsQueryable();
        filteredAlarms = alarms;
        AlarmCount = alarms.Count();
    }

    /// <summary>
    /// Updates the displayed list of alarms based on the specified devices, measurement, time range, and units.
    /// Retrieves alarms for each device within the given date range and aggregates them for display.
    /// </summary>
    /// <param name="devices">The list of devices for which to retrieve and display alarms. Each device must have a valid serial number.</param>
    /// <param name="pmSize">The particulate matter size category used to filter alarms.</param>
    /// <param name="startDate">The start date and time (inclusive) for the range of alarms to retrieve.</param>
    /// <param name="endDate">The end date and time (inclusive) for the range of alarms to retrieve.</param>
    /// <param name="units">The measurement units in which alarm values are to be interpreted.</param>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    public async Task UpdateAlarmsAsync(
        List<XdOneDevice> devices,
        PmSizes pmSize,
        DateTime startDate,
        DateTime endDate,
        Units units
    )
    {
        // ToDictionary throws on a duplicate serial, so each device in the list must have a
        // distinct serial.
        var deviceLookup = devices.ToDictionary(d => d.Serial, d => d.Name);
        var deviceAlarms = new List<Alarm>();
        // Queries one serial at a time and appends the results, so alarms are grouped by device in
        // list order.
        foreach (var device in devices)
        {
            deviceAlarms.AddRange(await alarmService.GetAsync(
                new List<string> { device.Serial },
                pmSize,
                startDate,
                endDate,
                units
            ));
        };

        // An alarm whose serial has no matching device keeps the serial as its display name.
        alarms = deviceAlarms.Select(alarm => new AlarmViewModel(
            deviceLookup.TryGetValue(alarm.Serial, out var name) ? name : alarm.Serial,
            alarm.StartTimestamp,
            alarm.AlarmType,
            alarm.PmSize,
            (double)alarm.Value,
            alarm.Units
        )).AsQueryable();


        // A new load replaces any active name filter, although deviceFilter keeps its text until
        // it is edited.
        filteredAlarms = alarms;
        // Counts the full list, so AlarmCount ignores the device name filter.
        AlarmCount = alarms.Count();

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Filters on every keystroke and matches any part of the name regardless of case, so "lab"
    /// matches "Lab-2".
    /// </summary>
    private void HandleDeviceFilter(ChangeEventArgs args)
    {
        if (args.Value is string filter)
        {
            deviceFilter = filter;
            // Assumes alarms is set, which OnInitialized ensures before the user can interact.
            filteredAlarms = alarms!.Where(p => p.DeviceName.Contains(deviceFilter, StringComparison.OrdinalIgnoreCase)).AsQueryable();
        }
    }

    /// <summary>
    /// Runs after the bound value changes and restores the full list once the box is empty or only
    /// whitespace.
    /// </summary>
    private void HandleDeviceClear()
    {
        if (string.IsNullOrWhiteSpace(deviceFilter))
        {
            deviceFilter = string.Empty;
            filteredAlarms = alarms;
        }
    }

    private async Task HandleDeviceFilterAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            // Only the field is cleared here; filteredAlarms keeps the last filter until the next
            // input or bound change.
            deviceFilter = string.Empty;
        }
        if (args.Key == "Enter" && grid is not null)
        {
            await grid.CloseColumnOptionsAsync();
        }
    }


}

/*
 * Loads device events for a set of devices into a paged, filterable Fluent data grid.
 * UpdateEventsAsync fetches each device's events, tags each one with a display name, and resets
 * both the full set and the filtered view the grid binds to. The type and device filter handlers
 * each rebuild the filtered view from the full set using a case-insensitive substring match. The
 * clear and key handlers reset the filter text or close the grid's column options popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BreatheLite.Core.Models;
using BreatheLite.Razor.ViewModels;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Components;

public partial class DeviceEvents
{
    /// <summary>
    /// Checked for null by the key handlers before they close the column options.
    /// </summary>
    private FluentDataGrid<DeviceEventViewModel> grid = null!;

    protected override void OnInitialized()
    {
        // Keeps any events already loaded; otherwise it starts with an empty set, so EventCount is
        // 0 and the grid gets a non-null source.
        events ??= Enumerable.Empty<DeviceEventViewModel>().AsQueryable();
        filteredEvents = events;
        EventCount = events.Count();
    }

    public async Task UpdateEventsAsync(List<XdOneDevice> devices, DateTime startDate, DateTime endDate)
    {
        // Maps each serial to a display name, falling back to the serial when Name is null: a
        // device named "Lab" shows "Lab", and an unnamed one with serial X2 shows "X2". Duplicate
        // serials make ToDictionary throw.
        var deviceLookup = devices.ToDictionary(d => d.Serial, d => d.Name ?? d.Serial);
        var deviceEvents = new List<DeviceEventViewModel>();

        foreach (var device in devices)
        {
            // Devices are queried one after another. A failing call ends the update and leaves the
            // previous events in place.
            var deviceEventList = await deviceEventService.GetAsync(device.Serial, startDate, endDate);
            // An event whose serial is not in the lookup shows its own serial as the device name.
            deviceEvents.AddRange(deviceEventList.Select(evt => new DeviceEventViewModel 
            { 
                Event = evt, 
                DeviceName = deviceLookup.GetValueOrDefault(evt.Serial, evt.Serial) 
            }));
        }

        events = deviceEvents.AsQueryable();
        // Loading replaces any active filtered view with the full set, but the filter text fields
        // keep their values.
        filteredEvents = events;
        EventCount = events.Count();

        // Routes the re-render through the renderer's context, since this public method can be
        // called from outside the component's own event handlers.
        await InvokeAsync(StateHasChanged);
    }
    
    private void HandleTypeFilter(ChangeEventArgs args)
    {
        if (args.Value is string value)
        {
            typeFilter = value;
            // Matches anywhere in the type, ignoring case, so "err" keeps "Error" and an empty
            // value keeps every event. The match runs against the full set, not the current view.
            filteredEvents = events?.Where(p => p.EventType.Contains(typeFilter, StringComparison.OrdinalIgnoreCase)).AsQueryable();
        }
    }

    private void HandleClear()
    {
        if (string.IsNullOrWhiteSpace(typeFilter))
        {
            typeFilter = string.Empty;
            filteredEvents = events;
        }
    }

    private async Task HandleCloseFilterAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            typeFilter = string.Empty;
        }

        // Enter closes the column options popup. Escape only clears the filter text and leaves the
        // filtered view as it is.
        if (args.Key == "Enter" && grid is not null)
        {
            await grid.CloseColumnOptionsAsync();
        }
    }

    private void HandleDeviceFilter(ChangeEventArgs args)
    {
        if (args.Value is string value)
        {
            deviceFilter = value;
            // Matches the device name the same way as the type filter, again starting from the
            // full set.
            filteredEvents = events?.Where(p => p.DeviceName.Contains(deviceFilter, StringComparison.OrdinalIgnoreCase)).AsQueryable();
        }
    }

    private void HandleDeviceClear()
    {
        if (string.IsNullOrWhiteSpace(deviceFilter))
        {
            deviceFilter = string.Empty;
            filteredEvents = events;
        }
    }

    private async Task HandleDeviceFilterAsync(KeyboardEventArgs args)
    {
        if (args.Key == "Escape")
        {
            deviceFilter = string.Empty;
        }

        if (args.Key == "Enter" && grid is not null)
        {
            await grid.CloseColumnOptionsAsync();
        }
    }
}

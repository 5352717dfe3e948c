/*
 * Holds the state shared by the device events grid: the full event set, the filtered view the grid
 * shows, paging at ten rows per page, the filter text for each column, the injected event service,
 * and the count of loaded events.
 */
using System.Linq;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Razor.ViewModels;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Components;

public partial class DeviceEvents
{
    private IQueryable<DeviceEventViewModel>? events;
    private IQueryable<DeviceEventViewModel>? filteredEvents;
    private PaginationState eventPagination = new() { ItemsPerPage = 10 };
    private string typeFilter = string.Empty;
    private string deviceFilter = string.Empty;
    [Inject]
    private IDeviceEventService deviceEventService { get; set; } = null!;
    public int EventCount { get; private set; } = 0;
}

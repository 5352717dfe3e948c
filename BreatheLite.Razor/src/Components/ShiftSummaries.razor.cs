/*
 * Shows per-device shift summaries in a paged Fluent data grid with a device-name filter.
 * UpdateShiftSummariesAsync is the entry point: it relabels the STEL and TWA headers for the
 * chosen units, and it queries the shift summary service for each device. It then wraps the
 * results in view models for the selected PM size, replaces both the full and filtered sets, and
 * asks for a re-render. The filter handlers narrow filteredShiftSummaries from shiftSummaries
 * using a case-insensitive substring match on device name.
 */
using Microsoft.AspNetCore.Components;
using BreatheLite.Core.Models;
using System.Collections.Generic;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using BreatheLite.Razor.ViewModels;
using BreatheLite.Core.Services;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace BreatheLite.Razor.Components;

#pragma warning disable CA1515 // Consider making public types internal
public partial class ShiftSummaries : ComponentBase
{
	public int ShiftSummaryCount { get; private set; } = 0;

	private string StelHeader = "STEL";
	private string TwaHeader = "TWA";

	PaginationState eventPagination = new() { ItemsPerPage = 10 };
	private string deviceFilter = string.Empty;
	private FluentDataGrid<ShiftSummaryViewModel>? grid;

	[Inject]
	IShiftSummaryService shiftSummaryService { get; set; } = null!;

	private IQueryable<ShiftSummaryViewModel>? shiftSummaries;
	private IQueryable<ShiftSummaryViewModel>? filteredShiftSummaries;

	protected override void OnInitialized()
	{
		// Before any data arrives, the grid gets an empty query, so the count starts at zero and
		// the filter handlers have a non-null set to work on.
		shiftSummaries ??= Enumerable.Empty<ShiftSummaryViewModel>().AsQueryable();
		filteredShiftSummaries = shiftSummaries;
		ShiftSummaryCount = shiftSummaries.Count();
	}

	public async Task UpdateShiftSummariesAsync(List<XdOneDevice> devices, DateTime startDate, DateTime endDate, Units units, PmSizes pmSize)
	{
		UpdateTableHeaders(units);
		// Maps each serial to a display name, falling back to the serial when the name is null;
		// ToDictionary throws if two devices share a serial.
		var deviceLookup = devices.ToDictionary(d => d.Serial, d => d.Name ?? d.Serial);
		var shiftSummariesList = new List<ShiftSummaryViewModel>();
		foreach (var device in devices)
		{
			// Devices are queried one after another, and each call is awaited before the next one
			// starts.
			var shiftSummaryList = await shiftSummaryService.GetAsync(device.Serial, startDate, endDate, units, false);

			if (shiftSummaryList != null)
			{
				// If a summary's serial is not in the lookup, the serial itself becomes its device
				// name.
				shiftSummariesList.AddRange(shiftSummaryList.Select(shift => new ShiftSummaryViewModel(deviceLookup.GetValueOrDefault(shift.Serial, shift.Serial), shift, pmSize)));
			}
		}

		shiftSummaries = shiftSummariesList.AsQueryable();
		filteredShiftSummaries = shiftSummaries;
		ShiftSummaryCount = shiftSummaries.Count();
		// InvokeAsync runs the re-render on the renderer's context, since this method may be
		// called from outside the component's own event handling.
		await InvokeAsync(StateHasChanged);
	}

	private void UpdateTableHeaders(Units units)
	{
		if (units == Units.mg_m3)
		{
			StelHeader = $"STEL ({units.GetDisplayName()})";
			TwaHeader = $"TWA ({units.GetDisplayName()})";
		}
		else
		{
			StelHeader = $"STEL ({units.GetDisplayName()})";
			TwaHeader = $"TWA ({units.GetDisplayName()})";
		}
	}
	
	private void HandleDeviceFilter(ChangeEventArgs args)
	{
		var currentText = args.Value as string;
		if(currentText != null)
		{
			deviceFilter = currentText;
			// Filters from the full set, not the current filtered one, so each change re-applies
			// the whole text; typing "ab" after "a" keeps only names containing "ab".
			filteredShiftSummaries = shiftSummaries!.Where(p => p.DeviceName.Contains(deviceFilter, StringComparison.OrdinalIgnoreCase)).AsQueryable();
		}
	}

	private void HandleDeviceClear()
	{
		if(string.IsNullOrWhiteSpace(deviceFilter))
		{
			deviceFilter = string.Empty;
			filteredShiftSummaries = shiftSummaries;
		}
	}

	private async Task HandleDeviceFilterAsync(KeyboardEventArgs args)
	{
		if (args.Key == "Escape")
		{//Clear out the current selection
			deviceFilter = string.Empty;
		}
		if (args.Key == "Enter" && grid != null)
		{
			await grid.CloseColumnOptionsAsync();
		}
	}
}
#pragma warning restore CA1515 // Consider making public types internal

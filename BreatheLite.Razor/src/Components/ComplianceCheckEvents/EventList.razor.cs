using BreatheLite.Core.DTOs;
using BreatheLite.Core.Entities;
using BreatheLite.Core.Interfaces.Repositories;
using BreatheLite.Core.Interfaces.Services;
using BreatheLite.Infrastructure.Services;
using BreatheLite.Razor.Components.SubPanels;
using MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using System.Linq.Expressions;
using Jalmebex.Particulates.Decoders.Serialization;

namespace BreatheLite.Razor.Components.ComplianceCheckEvents;

public partial class EventList : ComponentBase
{
    private bool IsDescending { get; set; }

    [Inject]
    private IComplianceCheckEventService<BreatheLiteSqliteContext> complianceCheckEventService { get; set; }

    [Inject]
    private IHubService HubService { get; set; }

    [Inject]
    private IComplianceCheckEventRepository<BreatheLiteSqliteContext> complianceCheckEventRepository { get; set; } = default!;

    [Inject]
    private IDialogService DialogService { get; set; } = default!;

    /// <summary>
    ///     Overall dataset.
    /// </summary>
    private List<ComplianceCheckEventDTO>? allEvents = new();

    /// <summary>
    ///     Selected events within the overall data set.
    /// </summary>
    ///
    private List<ComplianceCheckEventDTO>? selectedItems = new();

    /// <summary>
    ///     IQueryable backend datasource for virtualization.
    /// </summary>
    private IQueryable<ComplianceCheckEvent>? events;

    /// <summary>
    ///     Enables intial rendering and loading spinner.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    ///     Used to manually refresh the grid.
    /// </summary>
    private enum RefreshCode
    {
        CLEAR = 0,
        LOAD
    }

    /// <summary>
    ///     Used to control grid rendering visibility.
    /// </summary>
    private enum Visibility
    {
        HIDDEN = 0, //initial
        VISIBLE //show
    }

    /// <summary>
    /// The grid starts hidden and becomes visible only on a LOAD refresh; CLEAR hides it again.
    /// </summary>
    private Visibility CurrentGridVis { get; set; } = Visibility.HIDDEN;


    /// <summary>
    ///  Hides the top columns inside the virtualized grid. Useful when Browser window scaling sends wrong column ordering to children.
    /// </summary>
    private String GridStyle => (CurrentGridVis is Visibility.HIDDEN) ? "visibility: hidden;" : "visibility: showing";


    /// <summary>
    ///     The "remove event" button is disabled if the currentRowSelectState is NONE.
    /// </summary>
    private enum RowSelectState
    {
        NONE, // initial
        ONE,
        MANY
    }

    /// <summary>
    /// The Remove Selected button is disabled while this is NONE; a completed removal resets it to
    /// NONE.
    /// </summary>
    private RowSelectState CurrentRowSelectState { get; set; } = RowSelectState.NONE;

    [Inject]
    private SensorSettingsService sensorSettingsService { get; set; }

    /// <summary>
    /// Never returns null: a null field maps to a fresh empty list, so callers can iterate without
    /// checks.
    /// </summary>
    private List<ComplianceCheckEventDTO>? GetSelectedItems()
    {
        if (selectedItems is null)
            return new List<ComplianceCheckEventDTO>();
        else
            return selectedItems;
    }
}

// Grid toolbar provider for ComplianceCheckEventDTO
public partial class EventList : ComponentBase
{
    /// <summary>
    ///     Handler for deleting selected grid row items.
    ///      Updates the DB.
    /// </summary>
    /// <returns></returns>
    private async Task HandleRemove()
    {

        // This local shadows the field; the field itself is reset through this. after the deletes.
        var selectedItems = GetSelectedItems();

        if (selectedItems is not null && selectedItems.Any())
        {
            var dialog = await DialogService.ShowConfirmationAsync(
                "Are you sure you want to remove this compliance check event?",
                "Yes",
                "No",
                "Remove Compliance Check Event");
            var result = await dialog.Result;

            // A null result or a cancel leaves the database, the list and the selection unchanged.
            if (result is not null && result.Cancelled is false)
            {
                // remove from db.
                foreach (var item in selectedItems)
                {
                    // Items without an Id are skipped rather than sent to Delete.
                    if (item is not null && item.Id is not null) {
                        // this returns the integer count of events deleted.
                        int deleted = await complianceCheckEventService.Delete(item.Id);
                    }
                }

                // publish deleted item.
                HubService.Publish(HubMessageType.COMPLIANCE_CHECK_EVENT_DELETED, null);

                // update ui
                GetEventsList();

                // clear visuals
                CurrentRowSelectState = RowSelectState.NONE;
                this.selectedItems = new List<ComplianceCheckEventDTO>();
            }
        }
    }

    /// <summary>
    /// Toolbar button fire event handler. Different tasks are performed
    /// depending upon the incoming RefreshCode.
    /// </summary>
    /// <param name="code"></param>
    private async void RefreshGrid(RefreshCode code)
    {
        // refresh grid
        if (code == RefreshCode.CLEAR)
        {
            // Nulling events leaves the grid with no Items; visibility stays HIDDEN until the next
            // LOAD.
            CurrentGridVis = Visibility.HIDDEN;

            // Clear grid dataset
            allEvents = [];

            // Clear Datasource
            events = null;

            // Refresh grid.
            this.StateHasChanged();
        }

        if (code == RefreshCode.LOAD)
        {
            // Reloads both the DTO list and the queryable source; the grid binds to events, not
            // allEvents.
            CurrentGridVis = Visibility.VISIBLE;

            // dataset
            GetEventsList();

            // invoke new datasource
            events = GetGridDatasource();

            // Refresh grid.
            this.StateHasChanged();
        }
    }

    /// <summary>
    /// Gets grid columns sorted by date/time descending.
    /// </summary>
    /// <returns></returns>
    private List<ComplianceCheckEventDTO> GetEventsList()
    {
        // Waits synchronously on GetAll and replaces allEvents with a new list on each call; every
        // item is also written to the console.
        allEvents = complianceCheckEventService.GetAll().Result.ToList();
        foreach(var item in allEvents) { Console.WriteLine(item); }
        return allEvents;
    }

    /// <summary>
    /// Data source for the virtualized grid control.
    /// </summary>
    /// <returns></returns>
    private IQueryable<ComplianceCheckEvent> GetGridDatasource()
    {
        // events source is all compliance check events, newest first
        events = complianceCheckEventRepository.QueryByDateDescending();

        // The result is also assigned to the events field, so calling this alone already swaps the
        // grid source.
        return events;
    }
}

// Personal Events grid button click Events instruction sets.
public partial class EventList : ComponentBase
{

    /// <summary>
    /// Invokes the compliance pattern modal dialog box
    /// </summary>
    private async Task OpenCompliancePatternEditor()
    {
        // Fixed defaults passed to the CompliancePattern dialog; TimeFrame is the timestamp's
        // string form in the current culture, at offset -01:00.
        EmbeddedCompliancePatternParams p = new EmbeddedCompliancePatternParams
        {
            TimeFrame = new DateTimeOffset(2011, 01, 01, 01, 0, 0, new TimeSpan(-1, 0, 0)).ToString(),

            // QUERY
            Percentage = 79,

            MaxAllowedMassPerSampleMg = 5.0,
            MinCheckPercentageMass = 17.5,
            MinScanPercentageMass = 45,
            MinCumulativeCheckPercentageMass = 75,

            MaxAllowedNumberPerSample = 2,
            MinCheckPercentageNumber = 25,
            MinScanPercentageNumber = 25,
            MinCumulativeCheckPercentageNumber = 50,

            MaxAllowedPumpFlowRate = 4.8,
            MaxAllowedPumpFlowDeviation = 5
        };
        System.Diagnostics.Debug.WriteLine("Open OpenCompliancePatternEditor");
        // Modal with no dismiss button, so the user closes it through the YES or NO action.
        var dialog = await DialogService.ShowDialogAsync<CompliancePattern>(p, new DialogParameters
        {
            Width = "800px",
            Height = "600px",
            PreventScroll = true,
            Modal = true,
            ShowDismiss = false,
            TrapFocus = true,
            PrimaryAction = "YES",
            SecondaryAction = "NO"
        });
        // Awaiting the result keeps this task pending until the dialog closes.
        var result = await dialog.Result;
    }
}

using System.Linq.Expressions;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace BreatheLite.Razor.Components;

/// <summary>
/// The ComplianceCheckEvents Razor component.
/// </summary>
public class ComplianceCheckEvents : ComponentBase
{
    /// <summary>
    /// The queryable compliance checks.
    /// </summary>
    private IQueryable<ComplianceCheck>? complianceChecks;

    /// <summary>
    /// Gets the compliance check count.
    /// </summary>
    public int ComplianceCount { get; private set; } = 0;

    /// <summary>
    /// The FluentDataGrid <see cref="PaginationState"/> for compliance checks.
    /// </summary>
    PaginationState complianceCheckPagination = new PaginationState
    {
        ItemsPerPage = 10,
    };

    /// <summary>
    /// Gets or sets the <see cref="ILogger{TCategoryName}"/>.
    /// </summary>
    [Inject]
    private ILogger<ComplianceCheckEvents>? logger { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="IToastService"/>.
    /// </summary>
    [Inject]
    private IToastService? toastService { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="IComplianceCheckService"/>.
    /// </summary>
    [Inject]
    private IComplianceCheckService? complianceCheckService { get; set; } = null;

    /// <summary>
    /// The compliance check data grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Items is passed as the current query, so when DisplayComplianceChecksAsync replaces the
        // query and re-renders, the grid picks up the new rows; the shared pagination state drives
        // both the grid and the paginator below.
        __builder.OpenComponent<FluentDataGrid<ComplianceCheck>>(0);
        __builder.AddComponentParameter(1, "Items", complianceChecks);
        __builder.AddComponentParameter(2, "ShowHover", true);
        __builder.AddComponentParameter(3, "Style", "width: 100%;");
        __builder.AddComponentParameter(4, "RowSize", DataGridRowSize.Large);
        __builder.AddComponentParameter(5, "Pagination", complianceCheckPagination);
        __builder.AddComponentParameter(6, "ChildContent", (RenderFragment)(columns =>
        {
            columns.OpenComponent<PropertyColumn<ComplianceCheck, DateTime>>(7);
            // Timestamps are converted to local time for display, and the Format string applies to
            // the converted value.
            columns.AddComponentParameter(8, "Property", (Expression<Func<ComplianceCheck, DateTime>>)(p => p.Timestamp.ToLocalTime()));
            columns.AddComponentParameter(9, "Title", "Timestamp");
            columns.AddComponentParameter(10, "Format", "yyyy-MM-dd HH:mm:ss");
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<ComplianceCheck>>(11);
            columns.AddComponentParameter(12, "Title", "Result");
            columns.AddComponentParameter(13, "ChildContent", (RenderFragment<ComplianceCheck>)(context => cell =>
            {
                // Only Pass gets the green checkmark; every other result, including NotRunning and
                // InProgress, shows the red warning icon.
                if (context.Result == XdOnePlusComms.Enums.ComplianceCheckResult.Pass)
                {
                    cell.OpenComponent<FluentIcon<Size20.CheckmarkCircle>>(14);
                    cell.AddComponentParameter(15, "Value", new Size20.CheckmarkCircle());
                    cell.AddComponentParameter(16, "Color", Color.Success);
                    cell.CloseComponent();
                }
                else
                {
                    cell.OpenComponent<FluentIcon<Size20.Warning>>(17);
                    cell.AddComponentParameter(18, "Value", new Size20.Warning());
                    cell.AddComponentParameter(19, "Color", Color.Error);
                    cell.CloseComponent();
                }
            }));
            columns.CloseComponent();
        }));
        __builder.CloseComponent();

        // The paginator uses the same PaginationState instance as the grid, so page changes here
        // move the grid, at ten rows per page.
        __builder.OpenComponent<FluentPaginator>(20);
        __builder.AddComponentParameter(21, "State", complianceCheckPagination);
        __builder.CloseComponent();
    }

    /// <summary>
    /// Initializes the component.
    /// </summary>
    protected override void OnInitialized()
    {
        // An empty query is used until a device is chosen, so the grid and Count() never see null
        // on first render.
        complianceChecks ??= Enumerable.Empty<ComplianceCheck>().AsQueryable();
        ComplianceCount = complianceChecks.Count();
    }

    /// <summary>
    /// Displays the device compliance checks.
    /// </summary>
    /// <param name="device">The <see cref="XdOneDevice"/>.</param>
    /// <returns><see cref="Task"/>.</returns>
    public async Task DisplayComplianceChecksAsync(XdOneDevice device)
    {
        try
        {
            if (device is null)
            {
                toastService!.ShowWarning("Please select a device to view videos.");
                return;
            }

            // The service result is wrapped as an in-memory query; Count() then enumerates it once
            // to update ComplianceCount.
            complianceChecks = (await complianceCheckService!.GetAsync(device.Serial)).AsQueryable();
            ComplianceCount = complianceChecks!.Count();
            // This is a public method that outside code can call, so the re-render is marshalled
            // through InvokeAsync onto the renderer's context.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Any service or rendering failure is logged and shown as a toast rather than
            // rethrown, so the current grid contents stay as they were.
            logger!.LogError(ex, "DeviceVideoLibrary.DisplayVideosAsync");
            toastService!.ShowError("An error has occurred: " + ex.Message);
        }
    }
}

/*
 * Indexes every telemetry record once, as soon as the component initializes, and reports the
 * outcome through both the logger and app notifications. IndexDatabaseAsync sets IsLoading to true
 * for the duration of the work, stores the service's result in IndexingCount, and asks for a
 * re-render before and after the slow call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;

namespace BreatheLite.Razor.Components;

/// <summary>
/// Component for indexing the database.
/// </summary>
public partial class DatabaseIndex : ComponentBase
{

    private bool IsLoading = false;

    /// <summary>
    /// Holds the value returned by the indexing service. A negative value after the call is treated
    /// as failure.
    /// </summary>
    private int IndexingCount = -2;

    [Inject]
    private ILogger<DatabaseIndex> logger { get; set; } = default!;

    /// <summary>
    /// Service for displaying toasts.
    /// </summary>
    [Inject]
    private IToastService toastService { get; set; } = default!;

    /// <summary>
    /// Service for adding application notifications.
    /// </summary>
    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = default!;

    [Inject]
    private ITelemetryRecordService TelemetryRecordService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        await IndexDatabaseAsync();
    }

    private async Task IndexDatabaseAsync()
    {
        IsLoading = true;
        logger.LogInformation("Indexing database started by user.");

        await appNotificationService.AddAsync( new AppNotification(
            "system",
            NotificationType.Info,
            "Database Indexing Started",
            "The database indexing process has started."
        ));
        // Re-renders before the long await so the loading state can show while indexing runs.
        await InvokeAsync(StateHasChanged);

        IndexingCount = await TelemetryRecordService.IndexAllTelemetryRecordsAsync();

        // default(int) is 0, so any result of zero or more counts as success. For example, 0
        // records indexed still reports completion, while -1 takes the failure branch.
        if (IndexingCount >= default(int))
        {
            logger.LogInformation("Indexing database completed successfully.");
            await appNotificationService.AddAsync( new AppNotification(
                "system",
                NotificationType.Success,
                "Database Indexing Completed",
                "The database indexing process has completed successfully."
            ));
        }
        else
        {
            logger.LogError("Indexing database failed.");
            await appNotificationService.AddAsync( new AppNotification(
                "system",
                NotificationType.Error,
                "Database Indexing Failed",
                "An error occurred while indexing the database."
            ));

        }

        // Runs after either branch, so the loading flag clears whether indexing succeeded or
        // failed.
        IsLoading = false;
        await InvokeAsync(StateHasChanged);
    }


}

/*
 * Code-behind for a dialog whose title switches between a welcome message and a version heading,
 * based on the tuple it receives as Content. On initialization it records whether any telemetry
 * data already exists. Finishing marks the current version as seen, saves app settings, then
 * closes the dialog.
 */
using BreatheLite.Core;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using BreatheLite.Core.Services;

namespace BreatheLite.Razor.Dialogs;

public partial class WhatsNewDialog : ComponentBase, IDialogContentComponent<(bool isFirstRun, string previousRelease, string currentRelease)>
{
    [Inject] private IToastService ToastService { get; set; } = null!;
    [Inject] private IAppSettingsService AppSettingsService { get; set; } = null!;
    [Inject] private ITelemetryService TelemetryService { get; set; } = null!;
    [Inject] private IVersionTrackingService VersionTrackingService { get; set; } = null!;

    [CascadingParameter] 
    public FluentDialog Dialog { get; set; } = null!;
    [Parameter]
    public (bool isFirstRun, string previousRelease, string currentRelease) Content { get; set; } 

    private List<string> Changes { get; set; } = new();
    /// <summary>
    /// For example, Content (false, "1.0", "2.1") gives "What's New in v2.1".
    /// </summary>
    private string Title => Content.isFirstRun ? "Welcome to BreatheLITE" : "What's New in v" +  Content.currentRelease;
    private bool hasPreviousTelemetryData;

    protected override async Task OnInitializedAsync()
    {
        hasPreviousTelemetryData = await TelemetryService.AnyExistsAsync();
    }

    /// <summary>
    /// The dialog closes only after both awaits complete, so an exception from either leaves it
    /// open.
    /// </summary>
    private async Task OnFinishedAsync()
    {
        await VersionTrackingService.MarkVersionAsSeenAsync();
        await AppSettingsService.SaveAsync();
        await Dialog.CloseAsync();
    }
}

/*
 * Renders the home page as a vertical stack: a "Devices" toolbar, the device list, and two tabs
 * for data analysis and live data. The layout is built in code through Blazor render fragments,
 * and each fragment is handed to a parent component as its ChildContent, Header or Content. On
 * initialization the page subscribes to hub messages so that any published Message re-renders it.
 * After a short pause it opens the compliance schedule dialog when devices are due, then the
 * welcome or what's-new dialog when version tracking reports a first run or an upgrade. Dispose
 * removes the hub subscription.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Razor.Components;
using BreatheLite.Razor.Dialogs;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using Microsoft.FluentUI.AspNetCore.Components.Components.Tooltip;

namespace BreatheLite.Razor.Pages;

[Route("/")]
public class Home : ComponentBase, IDisposable
{
    /// <summary>
    /// Token returned by Subscribe, kept so that Dispose can remove exactly this page's handler
    /// from the hub.
    /// </summary>
    private Guid messageHubSubscription;
    /// <summary>
    /// Set before the what's-new check runs, so that check happens at most once for this component
    /// instance.
    /// </summary>
    private bool _hasCheckedVersion;

    [Inject]
    private ILogger<Home> logger { get; set; } = null!;

    [Inject]
    private IDeviceService deviceService { get; set; } = null!;

    [Inject]
    private IAppSettingsService appSettingsService { get; set; } = null!;

    [Inject]
    private IVersionTrackingService versionTrackingService { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private ITooltipService tooltipService { get; set; } = null!;

    /// <summary>
    /// The integers passed to the builder are sequence numbers that Blazor uses to diff renders.
    /// Each must stay constant for its position in the code, so keep them fixed when editing even
    /// if they look out of order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// The toolbar stack uses sequence numbers 5 to 7, and the toolbar content it renders uses 8 to
    /// 25. That is why the numbering here jumps from 7 to 26.
    /// </summary>
    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentSpacer>(3);
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\n    ");

        builder.OpenComponent<FluentStack>(5);
        builder.AddComponentParameter(6, "Orientation", Orientation.Horizontal);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildToolbar);
        builder.CloseComponent();
        builder.AddMarkupContent(26, "\n    ");

        builder.OpenComponent<Devices>(27);
        builder.CloseComponent();
        builder.AddMarkupContent(28, "\n    ");

        builder.OpenComponent<FluentSpacer>(29);
        builder.CloseComponent();
        builder.AddMarkupContent(30, "\n    ");

        builder.OpenComponent<FluentTabs>(31);
        builder.AddComponentParameter(32, "Style", "width: 100%; margin-left: 5px;");
        builder.AddAttribute(33, "ChildContent", (RenderFragment)BuildTabs);
        builder.CloseComponent();
    }

    private void BuildToolbar(RenderTreeBuilder builder)
    {
        // A RenderFragment is a delegate that writes content into whatever builder the parent
        // passes to it. Here it supplies the label's text.
        RenderFragment titleText = title => title.AddContent(13, "Devices");

        builder.OpenComponent<FluentLabel>(8);
        builder.AddComponentParameter(9, "Typo", Typography.Subject);
        builder.AddComponentParameter(10, "Style", "margin-left: 20px;");
        builder.AddComponentParameter(11, "Weight", FontWeight.Bold);
        builder.AddAttribute(12, "ChildContent", titleText);
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n        ");

        builder.OpenComponent<FluentSpacer>(15);
        builder.CloseComponent();

        // The setting is read on every render, so the add button appears or disappears on the next
        // re-render after AutoDetection changes. With auto detection on, the toolbar holds only
        // the title and the spacer.
        if (!appSettingsService.AppSettings.AutoDetection)
        {
            builder.OpenComponent<FluentButton>(16);
            // The tooltip below finds its anchor by this Id, so both strings must stay identical.
            builder.AddComponentParameter(17, "Id", "addDeviceButton");
            builder.AddComponentParameter(18, "IconStart", (Icon)new Icons.Regular.Size16.AddCircle());
            builder.AddComponentParameter(19, "Appearance", (Appearance?)Appearance.Accent);
            builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAddDeviceDialogAsync));
            builder.CloseComponent();
            builder.AddMarkupContent(21, "\n            ");

            RenderFragment tooltipText = tooltip => tooltip.AddMarkupContent(25, "\n                Add Device\n            ");

            builder.OpenComponent<FluentTooltip>(22);
            builder.AddComponentParameter(23, "Anchor", "addDeviceButton");
            builder.AddAttribute(24, "ChildContent", tooltipText);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Each tab gets a plain Label and a Header fragment that renders a bold label. The Content
    /// fragment creates the tab's component (DataAnalysis or LiveData) only when FluentTab renders
    /// that content.
    /// </summary>
    private void BuildTabs(RenderTreeBuilder builder)
    {
        RenderFragment dataAnalysisHeader = header =>
        {
            header.OpenComponent<FluentLabel>(39);
            header.AddComponentParameter(40, "Typo", Typography.Subject);
            header.AddComponentParameter(41, "Weight", FontWeight.Bold);
            header.AddAttribute(42, "ChildContent", (RenderFragment)(text => text.AddContent(43, "Data Analysis")));
            header.CloseComponent();
        };
        RenderFragment dataAnalysisContent = content =>
        {
            content.OpenComponent<DataAnalysis>(45);
            content.CloseComponent();
        };

        builder.OpenComponent<FluentTab>(34);
        builder.AddComponentParameter(35, "Label", "Data Analysis");
        builder.AddComponentParameter(36, "Id", "DataAnalysisTabs");
        builder.AddComponentParameter(37, "Style", "width: 100%;");
        builder.AddAttribute(38, "Header", dataAnalysisHeader);
        builder.AddAttribute(44, "Content", dataAnalysisContent);
        builder.CloseComponent();
        builder.AddMarkupContent(46, "\n        ");

        RenderFragment liveDataHeader = header =>
        {
            header.OpenComponent<FluentLabel>(52);
            header.AddComponentParameter(53, "Typo", Typography.Subject);
            header.AddComponentParameter(54, "Weight", FontWeight.Bold);
            header.AddAttribute(55, "ChildContent", (RenderFragment)(text => text.AddContent(56, "Live Data")));
            header.CloseComponent();
        };
        RenderFragment liveDataContent = content =>
        {
            content.OpenComponent<LiveData>(58);
            content.CloseComponent();
        };

        builder.OpenComponent<FluentTab>(47);
        builder.AddComponentParameter(48, "Label", "Live Data");
        builder.AddComponentParameter(49, "Id", "LiveDataTab");
        builder.AddComponentParameter(50, "Style", "width: 100%;");
        builder.AddAttribute(51, "Header", liveDataHeader);
        builder.AddAttribute(57, "Content", liveDataContent);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The handler ignores the message payload and only triggers a re-render. It is registered
        // before the delay, so messages published during the wait already refresh the page.
        messageHubSubscription = messageHub.Subscribe<Message>(async (Message p) => await RefreshComponentAsync(p));

        // Initialization waits two seconds before opening any dialog. The compliance dialog is
        // then awaited before the version check starts, so that order is fixed.
        await Task.Delay(2000);

        await OpenComplianceScheduleAsync();

        if (!_hasCheckedVersion)
        {
            _hasCheckedVersion = true;
            await CheckAndShowWhatsNewDialogAsync();
        }
    }

    private async Task RefreshComponentAsync(Message message)
    {
        // Hub callbacks may arrive off the renderer's synchronization context, so StateHasChanged
        // is dispatched through InvokeAsync rather than called directly.
        await InvokeAsync(StateHasChanged);
    }

    private async Task OpenAddDeviceDialogAsync()
    {
        // The dialog has no dismiss button and ignores clicks on the overlay, so the Close primary
        // action is the way out of it.
        DialogParameters parameters = new()
        {
            PrimaryAction = "Close",
            PrimaryActionEnabled = true,
            Width = "600px;",
            TrapFocus = true,
            Modal = true,
            PreventDismissOnOverlayClick = true,
            ShowDismiss = false,
        };
        await DialogService.ShowDialogAsync<AddDeviceDialog>(string.Empty, parameters);
    }

    private async Task CheckAndShowWhatsNewDialogAsync()
    {
        // Any failure in version tracking or in opening the dialog is logged and swallowed, so
        // initialization still completes.
        try
        {
            bool isFirstRun = await versionTrackingService.IsFirstRunAsync();
            bool isUpgraded = await versionTrackingService.IsUpgradedAsync();

            // Example: when isFirstRun is false and isUpgraded is true, the title is "What's New"
            // and clicking the overlay may dismiss the dialog. On a first run the title is
            // "Welcome" and overlay clicks are ignored.
            if (isFirstRun || isUpgraded)
            {
                string? previousVersion = await versionTrackingService.GetPreviousVersionAsync();

                DialogParameters parameters = new()
                {
                    Title = isFirstRun ? "Welcome" : "What's New",
                    PrimaryAction = null,
                    SecondaryAction = null,
                    Width = "650px",
                    Height = "500px",
                    Modal = true,
                    PreventDismissOnOverlayClick = isFirstRun,
                };

                // The dialog receives a tuple holding the first-run flag, the previous version
                // (which may be null) and the current version as its content.
                await DialogService.ShowDialogAsync<WhatsNewDialog>(
                    (isFirstRun, previousVersion, versionTrackingService.CurrentVersion),
                    parameters);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error checking or showing what's new dialog.");
        }
    }

    private async Task OpenComplianceScheduleAsync()
    {
        // The dialog is skipped when DueDevices is empty. No data is passed to it, only an empty
        // string.
        if (deviceService.DueDevices.Any())
        {
            DialogParameters parameters = new()
            {
                PrimaryAction = null,
                SecondaryAction = null,
                Width = "650px",
                Height = "500px",
                Modal = true,
                PreventDismissOnOverlayClick = false,
                ShowDismiss = true,
            };
            await DialogService.ShowDialogAsync<ComplianceScheduleDialog>(string.Empty, parameters);
        }
    }

    public void Dispose()
    {
        // Removing the subscription stops the hub from calling RefreshComponentAsync on a page
        // that has left the render tree.
        messageHub.Unsubscribe(messageHubSubscription);
    }
}

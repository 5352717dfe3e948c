/*
 * A Fluent UI dialog for one XdOneDevice lets the user start or cancel a compliance check on it
 * and browse earlier results. BuildRenderTree writes the markup by hand: a header with the device
 * name, a tab hosting a ComplianceCheckRunner, and a tab hosting ComplianceCheckEvents. References
 * to both child components are captured while rendering and later used by the footer buttons and
 * by RefreshAsync. After the first render, and after each start or cancel, RefreshAsync has the
 * events component reload results for the device and then re-renders, so the badge count and
 * footer buttons match the new state.
 */
using BreatheLite.Core.Models;
using BreatheLite.Razor.Components;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;
using static Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;
using XdOnePlusComms.Enums;
using ClipboardCheckmark = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ClipboardCheckmark;
namespace BreatheLite.Razor.Dialogs;

public class ComplianceCheckDialog : ComponentBase, IDialogContentComponent<XdOneDevice>
{
    /// <summary>
    /// Supplied by the hosting FluentDialog and used only by CloseAsync to close it.
    /// </summary>
    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;

    /// <summary>
    /// The device the dialog was opened for; it names the header, is passed and cascaded to the
    /// runner, gates the footer buttons through Connected, and selects which results RefreshAsync
    /// loads.
    /// </summary>
    [Parameter]
    public required XdOneDevice Content { get; set; }

    /// <summary>
    /// Shown after the device name and a space, so a device named "Pump" gives the heading "Pump
    /// Compliance Check".
    /// </summary>
    private string _title = $"Compliance Check";

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private ILogger<ComplianceCheckDialog> logger { get; set; } = null!;

    [Inject]
    private IToastService toastService { get; set; } = null!;

    /// <summary>
    /// Stays null until the runner tab has rendered and its reference capture has run, which is why
    /// the footer and StartAsync check for null.
    /// </summary>
    private ComplianceCheckRunner complianceCheckComponent;
    /// <summary>
    /// Null during the first render, so the badge shows no count until a later re-render after
    /// RefreshAsync.
    /// </summary>
    private ComplianceCheckEvents complianceCheckEventsComponent;

    /// <summary>
    /// Each builder call carries a fixed sequence number that the renderer uses to match frames
    /// between renders, so added calls need numbers of their own rather than renumbering the
    /// existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)false);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
        {
            header.OpenComponent<FluentStack>(3);
            header.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
            header.AddAttribute(5, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentIcon<ClipboardCheckmark>>(6);
                stack.AddComponentParameter(7, "Value", new ClipboardCheckmark());
                stack.CloseComponent();
                stack.AddMarkupContent(8, "\n        ");
                stack.OpenComponent<FluentLabel>(9);
                stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                stack.AddAttribute(11, "ChildContent", (RenderFragment)(label =>
                {
                    label.AddContent(12, Content.Name);
                    label.AddContent(13, " ");
                    label.AddContent(14, _title);
                }));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n\n");

        builder.OpenComponent<FluentDialogBody>(16);
        builder.AddComponentParameter(17, "Style", "overflow-y: auto; overflow-x: hidden;");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<FluentTabs>(19);
            body.AddComponentParameter(20, "Style", "width: 100%;");
            body.AddAttribute(21, "ChildContent", (RenderFragment)(tabs =>
            {
                tabs.OpenComponent<FluentTab>(22);
                tabs.AddComponentParameter(23, "Label", "ImportVideo");
                tabs.AddComponentParameter(24, "Id", "ImportVideoTab");
                tabs.AddComponentParameter(25, "Style", "width: 100%;");
                tabs.AddAttribute(26, "Header", (RenderFragment)(tabHeader =>
                {
                    tabHeader.OpenComponent<FluentLabel>(27);
                    tabHeader.AddComponentParameter(28, "Typo", Typography.Subject);
                    tabHeader.AddAttribute(29, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(30, "Compliance Check");
                    }));
                    tabHeader.CloseComponent();
                }));
                tabs.AddAttribute(31, "Content", (RenderFragment)(tabContent =>
                {
                    // Makes the device available as a cascading value to anything inside the
                    // runner, in addition to the explicit Device parameter below.
                    tabContent.OpenComponent<CascadingValue<XdOneDevice>>(32);
                    tabContent.AddComponentParameter(33, "Value", Content);
                    tabContent.AddAttribute(34, "ChildContent", (RenderFragment)(cascade =>
                    {
                        cascade.OpenComponent<ComplianceCheckRunner>(35);
                        cascade.AddComponentParameter(36, "Device", Content);
                        // Runs when the runner instance is created, so the field is set only after
                        // the first render has built this subtree.
                        cascade.AddComponentReferenceCapture(37, value =>
                        {
                            complianceCheckComponent = (ComplianceCheckRunner)value;
                        });
                        cascade.CloseComponent();
                    }));
                    tabContent.CloseComponent();
                    tabContent.AddMarkupContent(38, "\n                <br>");
                }));
                tabs.CloseComponent();
                tabs.AddMarkupContent(39, "\n        ");

                tabs.OpenComponent<FluentTab>(40);
                tabs.AddComponentParameter(41, "Label", "VideoLibrary");
                tabs.AddComponentParameter(42, "Id", "VideoLibraryTab");
                tabs.AddComponentParameter(43, "Style", "width: 100%;");
                tabs.AddAttribute(44, "Header", (RenderFragment)(tabHeader =>
                {
                    tabHeader.OpenComponent<FluentLabel>(45);
                    tabHeader.AddComponentParameter(46, "Typo", Typography.Subject);
                    tabHeader.AddAttribute(47, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(48, "Previous Results");
                    }));
                    tabHeader.CloseComponent();
                    tabHeader.AddMarkupContent(49, "\n                ");
                    tabHeader.OpenComponent<FluentBadge>(50);
                    tabHeader.AddComponentParameter(51, "Circular", true);
                    tabHeader.AddComponentParameter(52, "Appearance", (Appearance?)Appearance.Accent);
                    tabHeader.AddComponentParameter(53, "Style", "margin-left: 5px;");
                    tabHeader.AddAttribute(54, "ChildContent", (RenderFragment)(badge =>
                    {
                        // Reads the count at render time and does not update it on its own; the
                        // value shown changes only when this dialog re-renders, as RefreshAsync
                        // does.
                        badge.AddContent(55, complianceCheckEventsComponent?.ComplianceCount);
                    }));
                    tabHeader.CloseComponent();
                }));
                tabs.AddAttribute(56, "Content", (RenderFragment)(tabContent =>
                {
                    tabContent.OpenComponent<ComplianceCheckEvents>(57);
                    tabContent.AddComponentReferenceCapture(58, value =>
                    {
                        complianceCheckEventsComponent = (ComplianceCheckEvents)value;
                    });
                    tabContent.CloseComponent();
                }));
                tabs.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(59, "\n\n\n");

        builder.OpenComponent<FluentDialogFooter>(60);
        builder.AddAttribute(61, "ChildContent", (RenderFragment)(footer =>
        {
            // On the first render the runner reference is still null, so only Close appears until
            // RefreshAsync triggers another render; a disconnected device also never gets Start or
            // Cancel.
            if (complianceCheckComponent is not null && Content.Connected)
            {
                // A check in progress offers Cancel; any other result, including a finished one,
                // offers Start again.
                if (complianceCheckComponent.ComplianceCheck.Result == ComplianceCheckResult.InProgress)
                {
                    footer.OpenComponent<FluentButton>(62);
                    footer.AddComponentParameter(63, "Appearance", (Appearance?)Appearance.Neutral);
                    footer.AddComponentParameter(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                    footer.AddAttribute(65, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(66, "\n                Cancel\n            ");
                    }));
                    footer.CloseComponent();
                }
                else
                {
                    footer.OpenComponent<FluentButton>(67);
                    footer.AddComponentParameter(68, "Appearance", (Appearance?)Appearance.Accent);
                    footer.AddComponentParameter(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartAsync));
                    footer.AddAttribute(70, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(71, "\n                Start\n            ");
                    }));
                    footer.CloseComponent();
                }
            }
            // Close is rendered whatever the runner or connection state is.
            footer.OpenComponent<FluentButton>(72);
            footer.AddComponentParameter(73, "Appearance", (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            footer.AddAttribute(75, "ChildContent", (RenderFragment)(button =>
            {
                button.AddMarkupContent(76, "\n        Close\n    ");
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// After the first render both child references have been captured, so this is the earliest
    /// point at which RefreshAsync can load previous results and re-render the footer with Start or
    /// Cancel.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {
                firstRender = false;

                if (complianceCheckEventsComponent is not null)
                {
                   await RefreshAsync();
                }
            }
        }
        catch (Exception ex)
        {
            // The error is logged and shown as a toast, then rethrown so it still reaches the
            // renderer.
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);
            throw;
        }
    }
    /// <summary>
    /// Awaits the runner's Start, then refreshes so the results list and badge include the new run
    /// and the footer re-reads the check's Result; it does nothing if the runner has not been
    /// captured.
    /// </summary>
    private async Task StartAsync()
    {
        try
        {
            if (complianceCheckComponent is not null)
            {
                await complianceCheckComponent.Start();
                await RefreshAsync();
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);
            throw;
        }
    }

    private async Task CancelAsync()
    {
        // Reachable only from the Cancel button, which is rendered only when the runner reference
        // is set, hence the null-forgiving operator.
        await complianceCheckComponent!.CancelAsync();
        await RefreshAsync();
    }

    private async Task CloseAsync()
    {
        // Closes the hosting dialog and passes true as its result data.
        await Dialog.CloseAsync(true);
    }

    private async Task RefreshAsync()
    {
        try
        {
            if (complianceCheckEventsComponent is not null)
            {
                // Reloads the stored compliance results for this device into the events tab.
                await complianceCheckEventsComponent.DisplayComplianceChecksAsync(Content);

                // Marshals the re-render onto the renderer's context; the render it triggers calls
                // OnAfterRenderAsync again with firstRender false, so the refresh is not repeated.
                await InvokeAsync(() => StateHasChanged());
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);
            throw;
        }
    }
}

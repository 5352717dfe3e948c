/*
 * Shows a device's compliance check as a view chosen by the current result, and runs the check.
 * Start marks the check InProgress, starts a one-second timer whose handler re-renders so the
 * progress figures stay current, then awaits the device's check using the token of the current
 * cancellation source. A non-null result replaces ComplianceCheck, is saved through the compliance
 * check service under the device serial, becomes an app notification and is announced on the
 * message hub. CancelAsync stops the timer and cancels the token, and Dispose unhooks and disposes
 * the timer and the cancellation source.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace BreatheLite.Razor.Components;

/// <summary>
/// The ComplianceCheckRunner Razor component.
/// </summary>
public class ComplianceCheckRunner : ComponentBase, IDisposable
{
    /// <summary>
    /// Gets or sets the <see cref="IMessageHub"/>.
    /// </summary>
    [Inject]
    private IMessageHub? messageHub { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="ILogger{TCategoryName}"/>.
    /// </summary>
    [Inject]
    private ILogger<ComplianceCheckRunner>? logger { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="IAppNotificationService"/>.
    /// </summary>
    [Inject]
    private IAppNotificationService? appNotificationService { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="IComplianceCheckService"/>.
    /// </summary>
    [Inject]
    private IComplianceCheckService? complianceCheckService { get; set; } = null;

    /// <summary>
    /// Gets or sets the <see cref="IToastService"/>.
    /// </summary>
    [Inject]
    private IToastService? toastService { get; set; } = null;

    /// <summary>
    /// The compliance check.
    /// </summary>
    public XdOnePlusComms.Models.XdOnePlusComplianceCheck ComplianceCheck = new();

    /// <summary>
    /// The cancellation token.
    /// </summary>
    private CancellationTokenSource _cts = new();

    /// <summary>
    /// The refresh time.
    /// </summary>
    private System.Timers.Timer _refreshTimer = new(1000D);

    /// <summary>
    /// Builds the compliance check view.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Everything sits in one vertical, centred stack. The sequence numbers are fixed per
        // source position, and Blazor's diff matches frames by them, so each must stay unique and
        // unchanged when markup is edited.
        __builder.OpenComponent<FluentStack>(0);
        __builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        __builder.AddComponentParameter(2, "HorizontalAlignment", HorizontalAlignment.Center);
        __builder.AddComponentParameter(3, "VerticalAlignment", VerticalAlignment.Center);
        __builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(content =>
        {
            // Result holds one enum value and each following block tests for different values, so
            // at most one block renders. A value none of them names adds nothing inside the stack.
            if (Device != null && Device.Connected)
            {
                // This is the state of a fresh component, and also the state after
                // PerformComplianceCheckAsync gets a null result and resets ComplianceCheck, so
                // the start prompt comes back.
                if (ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.NotRunning)
                {
                    content.OpenElement(5, "img");
                    content.AddAttribute(6, "style", "margin-top: 20px;");
                    content.AddAttribute(7, "src", Device.Icon);
                    content.AddAttribute(8, "alt", "Device image");
                    content.CloseElement();
                    content.OpenComponent<FluentLabel>(9);
                    content.AddComponentParameter(10, "Typo", Typography.H4);
                    content.AddComponentParameter(11, "ChildContent", (RenderFragment)(label => label.AddContent(12, "Start Compliance Check")));
                    content.CloseComponent();
                    content.OpenComponent<FluentIcon<Size48.Play>>(13);
                    content.AddComponentParameter(14, "Value", new Size48.Play());
                    content.AddComponentParameter(15, "Color", Color.Accent);
                    content.CloseComponent();
                }
                // The label and the progress bar both read Device.CompliancePercentage. They
                // change on screen only when the component re-renders, which the refresh timer
                // causes once per second while it runs.
                if (ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.InProgress)
                {
                    content.OpenElement(16, "img");
                    content.AddAttribute(17, "src", "_content/BreatheLite.Razor/img/ComplianceCheck.gif");
                    content.AddAttribute(18, "height", "350");
                    content.AddAttribute(19, "width", "350");
                    content.CloseElement();
                    content.OpenComponent<FluentSpacer>(20);
                    content.CloseComponent();
                    content.OpenComponent<FluentLabel>(21);
                    content.AddComponentParameter(22, "Typo", Typography.H4);
                    content.AddComponentParameter(23, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(24, "In Progress... ");
                        // With a percentage of 40 the label reads "In Progress... 40%".
                        label.AddContent(25, Device.CompliancePercentage);
                        label.AddContent(26, "%");
                    }));
                    content.CloseComponent();
                    content.OpenComponent<FluentSpacer>(27);
                    content.CloseComponent();
                    content.OpenComponent<FluentProgress>(28);
                    content.AddComponentParameter(29, "Style", "width: 100%;");
                    content.AddComponentParameter(30, "Stroke", ProgressStroke.Large);
                    // The bar's range is 0 to 100, so CompliancePercentage is drawn as a plain
                    // percentage; 40 fills 40% of the full width.
                    content.AddComponentParameter(31, "Min", 0);
                    content.AddComponentParameter(32, "Max", 100);
                    content.AddComponentParameter(33, "Value", Device.CompliancePercentage);
                    content.CloseComponent();
                }
                // Pass shows the device icon with a green checkmark, in the same layout as the
                // start prompt.
                if (ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.Pass)
                {
                    content.OpenElement(34, "img");
                    content.AddAttribute(35, "style", "margin-top: 20px;");
                    content.AddAttribute(36, "src", Device.Icon);
                    content.AddAttribute(37, "alt", "Device image");
                    content.CloseElement();
                    content.OpenComponent<FluentLabel>(38);
                    content.AddComponentParameter(39, "Typo", Typography.H4);
                    content.AddComponentParameter(40, "ChildContent", (RenderFragment)(label => label.AddContent(41, "Pass")));
                    content.CloseComponent();
                    content.OpenComponent<FluentIcon<Size48.CheckmarkCircle>>(42);
                    content.AddComponentParameter(43, "Value", new Size48.CheckmarkCircle());
                    content.AddComponentParameter(44, "Color", Color.Success);
                    content.CloseComponent();
                }
                // Failed, both aborts and an invalid session token are all shown to the user as
                // "Failed", with the same troubleshooting tips.
                if(ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.Failed || 
                                                     ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.AbortedByUser ||
                                                     ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.InvalidSessionToken || 
                                                     ComplianceCheck.Result == XdOnePlusComms.Enums.ComplianceCheckResult.AbortedByDevice)
                {
                    content.OpenElement(45, "img");
                    content.AddAttribute(46, "style", "margin-top: 20px;");
                    content.AddAttribute(47, "src", Device.Icon);
                    content.AddAttribute(48, "alt", "Device image");
                    content.CloseElement();
                    content.OpenComponent<FluentLabel>(49);
                    content.AddComponentParameter(50, "Typo", Typography.H4);
                    content.AddComponentParameter(51, "ChildContent", (RenderFragment)(label => label.AddContent(52, "Failed")));
                    content.CloseComponent();
                    content.OpenComponent<FluentIcon<Size48.Warning>>(53);
                    content.AddComponentParameter(54, "Value", new Size48.Warning());
                    content.AddComponentParameter(55, "Color", Color.Warning);
                    content.CloseComponent();
                    content.OpenComponent<FluentLabel>(56);
                    content.AddComponentParameter(57, "Typo", Typography.Body);
                    content.AddComponentParameter(58, "ChildContent", (RenderFragment)(label => label.AddContent(59, "Troubleshooting tips:")));
                    content.CloseComponent();
                    content.OpenComponent<FluentLabel>(60);
                    content.AddComponentParameter(61, "Typo", Typography.Body);
                    content.AddComponentParameter(62, "ChildContent", (RenderFragment)(label => label.AddContent(63, "- Please clean the device and try again.")));
                    content.CloseComponent();
                    content.OpenComponent<FluentLabel>(64);
                    content.AddComponentParameter(65, "Typo", Typography.Body);
                    content.AddComponentParameter(66, "ChildContent", (RenderFragment)(label =>
                    {
                        label.AddContent(67, "- After multiple failed attempts, please contact ");
                        // AddMarkupContent inserts the string as raw HTML rather than encoded
                        // text, so the anchor renders as a working mail link.
                        label.AddMarkupContent(68, "<a href=\"mailto:service@vendor.example\">Jalmebex</a>");
                    }));
                    content.CloseComponent();
                }
            }
            else
            {
                content.OpenElement(69, "img");
                content.AddAttribute(70, "style", "margin-top: 20px;");
                // The text "Disabled" is inserted four characters before the end of the icon path,
                // which is just in front of a four-character extension such as ".png":
                // "img/device.png" becomes "img/deviceDisabled.png". String.Insert throws
                // ArgumentOutOfRangeException if Icon is shorter than four characters.
                content.AddAttribute(71, "src", Device!.Icon.Insert(Device!.Icon.Length - 4, "Disabled"));
                content.AddAttribute(72, "alt", "Device image");
                content.CloseElement();
                content.OpenComponent<FluentLabel>(73);
                content.AddComponentParameter(74, "Typo", Typography.H4);
                content.AddComponentParameter(75, "ChildContent", (RenderFragment)(label => label.AddContent(76, "Disconnected")));
                content.CloseComponent();
                content.OpenComponent<FluentIcon<Size48.PlugDisconnected>>(77);
                content.AddComponentParameter(78, "Value", new Size48.PlugDisconnected());
                content.AddComponentParameter(79, "Color", Color.Error);
                content.CloseComponent();
            }
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Gets or sets the <see cref="XdOneDevice"/>.
    /// </summary>
    [Parameter]
    public XdOneDevice? Device { get; set; }

    /// <summary>
    /// Initializes the component.
    /// </summary>
    /// <returns><see cref="Task"/>.</returns>
    protected override async Task OnInitializedAsync()
    {
        // The handler is attached once, at initialization. The timer was built with a 1000 ms
        // interval and does not run until Start calls Start on it. A System.Timers.Timer raises
        // Elapsed on a thread-pool thread and keeps repeating by default until it is stopped.
        _refreshTimer!.Elapsed += new System.Timers.ElapsedEventHandler(RefreshTimerElapsed);
    }

    /// <summary>
    /// Starts the device compliance check.
    /// </summary>
    /// <returns><see cref="Task"/>.</returns>
    public async Task Start()
    {
        try
        {
            // The throw is caught below, logged and shown as a toast, then rethrown to the caller.
            if (Device is null)
            {
                throw new ArgumentNullException(nameof(Device));
            }

            // Result is set before the long await, so the next render, driven by the timer,
            // switches to the in-progress view while the device works.
            ComplianceCheck.Result = XdOnePlusComms.Enums.ComplianceCheckResult.InProgress;
            _refreshTimer.Start();

            // The bool returned is not used here. The outcome reaches the view through the
            // ComplianceCheck object that this call replaces.
            await PerformComplianceCheckAsync();

            // This render shows the final result view without waiting for the next timer tick.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger!.LogError(ex, null);
            toastService!.ShowError(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Performs the device compliance check check.
    /// </summary>
    /// <returns><see cref="Task"/>.</returns>
    private async Task<bool> PerformComplianceCheckAsync()
    {
        try
        {
            // The device's result replaces the whole ComplianceCheck object, so the view then
            // shows the device's Result. The token comes from the current _cts, which is what lets
            // CancelAsync cancel this run.
            ComplianceCheck = await Device!.RunComplianceCheckAsync(_cts.Token);
            if (ComplianceCheck is not null)
            {
                // The result is saved before the notification is made. If InsertAsync throws, no
                // notification is added and nothing is published.
                await complianceCheckService!.InsertAsync(ComplianceCheck, Device.Serial);

                await CreateNotification(ComplianceCheck);

                return true; // Compliance check completed successfully
            }
            else
            {
                // A null result (a reply the device check can't read) skips saving and notifying;
                // the view goes back to NotRunning, so the check can be started again.
                ComplianceCheck = new();
                return false; // Compliance check failed
            }
        }
        catch (Exception ex)
        {
            // The rethrown exception reaches the catch in Start, which logs it and shows a toast
            // again before rethrowing it to Start's caller.
            logger!.LogError(ex, null);
            toastService!.ShowError(ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Cancels the device compliance check.
    /// </summary>
    /// <returns><see cref="Task"/>.</returns>
    public async Task CancelAsync()
    {
        // Stopping the timer ends the periodic re-renders. The view keeps whatever was last
        // rendered until something else triggers a render.
        _refreshTimer.Stop();
        // The running check keeps the cancelled token; a new source lets a later Start run.
        _cts.Cancel();
        _cts = new();
    }

    /// <summary>
    /// Creates a notification for the users.
    /// </summary>
    /// <param name="xdOnePlusComplianceCheck">The <see cref="XdOnePlusComms.Models.XdOnePlusComplianceCheck"/>.</param>
    /// <returns><see cref="Task"/></returns>
    private async Task CreateNotification(XdOnePlusComms.Models.XdOnePlusComplianceCheck xdOnePlusComplianceCheck)
    {
        // Each final result maps to a notification type, a title and an HTML message for this
        // device's serial. NotRunning, InProgress and any unlisted value add no notification.
        switch (xdOnePlusComplianceCheck.Result)
        {
            case XdOnePlusComms.Enums.ComplianceCheckResult.Pass:
                // The message holds <b> and <br> markup and formats Device.LastComplianceCheck as
                // yyyy-MM-dd. That value is read from Device after the check has finished.
                await appNotificationService!.AddAsync(new AppNotification(Device!.Serial, NotificationType.Success, "Compliance Check Passed", $"The compliance check for <b>{Device!.Name}</b> has passed successfully.<br> Next check is due: {Device!.LastComplianceCheck.ToString("yyyy-MM-dd")}"));
                break;
            case XdOnePlusComms.Enums.ComplianceCheckResult.Failed:
                await appNotificationService!.AddAsync(new AppNotification(Device!.Serial, NotificationType.Error, "Compliance Check Failed", $"The compliance check for <b>{Device!.Name}</b> has failed. Please try again."));
                break;
            case XdOnePlusComms.Enums.ComplianceCheckResult.AbortedByUser:
                await appNotificationService!.AddAsync(new AppNotification(Device!.Serial, NotificationType.Error, "Compliance Check Aborted", $"The compliance check for <b>{Device!.Name}</b> has been aborted. Please try again."));
                break;
            case XdOnePlusComms.Enums.ComplianceCheckResult.AbortedByDevice:
                // AbortedByDevice uses the same title and text as AbortedByUser.
                await appNotificationService!.AddAsync(new AppNotification(Device!.Serial, NotificationType.Error, "Compliance Check Aborted", $"The compliance check for <b>{Device!.Name}</b> has been aborted. Please try again."));
                break;
            case XdOnePlusComms.Enums.ComplianceCheckResult.InvalidSessionToken:
                // InvalidSessionToken uses the same title and text as Failed, which matches the
                // view, where it is also shown as "Failed".
                await appNotificationService!.AddAsync(new AppNotification(Device!.Serial, NotificationType.Error, "Compliance Check Failed", $"The compliance check for <b>{Device!.Name}</b> has failed. Please try again."));
                break;
            // These states add no notification, but control still falls through to the publish
            // call below.
            case XdOnePlusComms.Enums.ComplianceCheckResult.NotRunning:
                break;
            case XdOnePlusComms.Enums.ComplianceCheckResult.InProgress:
                break;
            default:
                break;
        }

        // The message is published for every result, including NotRunning and InProgress, after any
        // notification has been added.
        messageHub!.Publish(new Message(MessageType.ComplianceCheck));
    }

    /// <summary>
    /// Occurs when the refresh timer elapses.
    /// </summary>
    /// <param name="source">The <see cref="object"/> which raised the event.</param>
    /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/>.</param>
    private async void RefreshTimerElapsed(object? source, System.Timers.ElapsedEventArgs e)
    {
        // InvokeAsync moves StateHasChanged from the timer's thread-pool thread onto the
        // renderer's dispatcher, which Blazor requires for rendering.
        try
        {
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Nothing awaits this async void handler, so the error ends here.
            logger!.LogError(ex, null);
            toastService!.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Disposes the component.
    /// </summary>
    public void Dispose()
    {
        try
        {
            // A new delegate to the same method on the same instance compares equal to the one
            // attached in OnInitializedAsync, so this removes that handler.
            _refreshTimer!.Elapsed -= new System.Timers.ElapsedEventHandler(RefreshTimerElapsed);
            // Disposing the timer also stops it, so no further Elapsed events are raised after
            // this point.
            _refreshTimer!.Dispose();
            _cts!.Dispose();
            // GC.SuppressFinalize tells the runtime not to call a finalizer for this object.
            GC.SuppressFinalize(this);
        }
        catch (Exception ex)
        {
            // The exception is logged and then rethrown to the code that disposes the component.
            logger!.LogError(ex, null);
            throw;
        }
    }
}

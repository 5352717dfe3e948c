/*
 * Runs a one-time download of stored device records when the dialog opens, and shows its progress
 * while it runs. OnInitializedAsync creates the cancellation source and the repaint timer, resets
 * the four status badges, then calls DownloadAllDeviceData. That method fetches stats, runs each
 * category download in turn, stores every non-empty batch through its injected service, and ends
 * with an app notification and a hub message. The status fields and the token source are shared:
 * the download methods write them, BuildRenderTree reads them, and CancelAsync or Dispose cancel
 * the token to reach work in progress.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Razor.Helpers;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.Dialogs;

/// <summary>
/// Dialog that downloads telemetry, alarms, events and, for XdOneModels.XdOnePlus only, shift
/// summaries from the device passed as Content, one category after another, and repaints live
/// through a periodic timer while the downloads run.
/// </summary>
public class DataDownloadDialog : ComponentBase, IDialogContentComponent<XdOneDevice>, IDisposable
{
    #region Private Fields

    /// <summary>
    /// OnInitializedAsync replaces this with a fresh source before anything reads its token. Every
    /// device transfer and the repaint loop take their token from this field when they start, so
    /// cancelling it reaches all of them.
    /// </summary>
    private CancellationTokenSource _cts = new();
    /// <summary>
    /// Ticks every 250 ms once OnInitializedAsync creates it. RunTimerAsync waits on it, and
    /// disposing it in Dispose makes that wait return false so the loop ends.
    /// </summary>
    private PeriodicTimer? _updateTimer;
    /// <summary>
    /// Holds the repaint loop started in OnInitializedAsync. Nothing in this class awaits it, so
    /// the loop runs alongside the downloads and its own catch blocks deal with its errors.
    /// </summary>
    private Task? _timerTask;

    /// <summary>
    /// Each status starts as Idle, is set back to Idle when its download begins, and takes the
    /// Status returned by the device once that download returns. Idle therefore means not finished
    /// yet. BuildRenderTree reads these fields for badge colour and text, and the footer reads them
    /// to choose between Cancel and Close.
    /// </summary>
    private Status _telemetryJobStatus = Status.Idle;
    private Status _alarmsJobStatus = Status.Idle;
    private Status _eventsJobStatus = Status.Idle;
    /// <summary>
    /// Only DownloadShiftSummariesAsync sets this away from Idle, and that method runs only on
    /// XdOnePlus. On other models it stays Idle for the life of the dialog.
    /// </summary>
    private Status _shiftSummariesJobStatus = Status.Idle;

    #endregion
    
    #region Protected Methods

    /// <summary>
    /// Builds the header, a body grid with one row per category, and a footer button by hand. The
    /// sequence numbers are fixed literals that rise in source order, which Blazor's diffing uses
    /// to match frames between renders. Computing them, or reusing one for a different frame, would
    /// misalign the diff on the repaint that happens every 250 ms.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // The dismiss button belongs to the header component and is not wired to CancelAsync here.
        // If it closes the dialog, the token is cancelled only when the component is then
        // disposed.
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", true);
        builder.AddAttribute(2, "ChildContent",
            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder) =>
            {
                childBuilder.OpenComponent<FluentStack>(3);
                childBuilder.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
                childBuilder.AddAttribute(5, "ChildContent",
                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                    {
                        childBuilder2.OpenComponent<FluentIcon<Icons.Regular.Size24.ArrowCircleDown>>(6);
                        childBuilder2.AddComponentParameter(7, "Value", new Icons.Regular.Size24.ArrowCircleDown());
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(8, "\n        ");
                        childBuilder2.OpenComponent<FluentLabel>(9);
                        childBuilder2.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                        childBuilder2.AddAttribute(11, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.AddMarkupContent(12, "\n            Download Data\n        ");
                            }
                            ));
                        childBuilder2.CloseComponent();
                    }
                    ));
                childBuilder.CloseComponent();
            }
            ));
        builder.CloseComponent();
        builder.AddMarkupContent(13, "\n\n");
        // The body scrolls vertically when the rows outgrow the dialog. Horizontal overflow is
        // hidden, so wide progress bars cannot add a sideways scrollbar.
        builder.OpenComponent<FluentDialogBody>(14);
        builder.AddComponentParameter(15, "Style", "overflow-y: auto; overflow-x: hidden;");
        builder.AddAttribute(16, "ChildContent",
            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder) =>
            {
                childBuilder.OpenComponent<FluentLabel>(17);
                childBuilder.AddComponentParameter(18, "Style", "margin-bottom: 5px;");
                childBuilder.AddComponentParameter(19, "Typo", Typography.Header);
                childBuilder.AddAttribute(20, "ChildContent",
                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                    {
                        // The device name heading. Like every count and percentage below, it is
                        // read from Content again on each render.
                        childBuilder2.AddContent(21, Content.Name);
                    }
                    ));
                childBuilder.CloseComponent();
                childBuilder.AddMarkupContent(22, "\n    ");
                // Each row is four grid items with sm widths 3, 2, 5 and 2. These add up to 12,
                // the full width of a FluentGrid row, so every group of four wraps onto its own
                // line and the label, count, bar and badge line up as columns.
                childBuilder.OpenComponent<FluentGrid>(23);
                childBuilder.AddAttribute(24, "ChildContent",
                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                    {
                        // Column headings row. The headings use Subject typography, while the data
                        // rows below use Body.
                        childBuilder2.OpenComponent<FluentGridItem>(25);
                        childBuilder2.AddComponentParameter(26, "sm", 3);
                        childBuilder2.AddAttribute(27, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(28);
                                childBuilder3.AddComponentParameter(29, "Typo", Typography.Subject);
                                childBuilder3.AddAttribute(30, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(31, "Download");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(32, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(33);
                        childBuilder2.AddComponentParameter(34, "sm", 2);
                        childBuilder2.AddAttribute(35, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(36);
                                childBuilder3.AddComponentParameter(37, "Typo", Typography.Subject);
                                childBuilder3.AddAttribute(38, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(39, "Count");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(40, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(41);
                        childBuilder2.AddComponentParameter(42, "sm", 5);
                        childBuilder2.AddAttribute(43, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(44);
                                childBuilder3.AddComponentParameter(45, "Typo", Typography.Subject);
                                childBuilder3.AddAttribute(46, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(47, "Progress");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(48, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(49);
                        childBuilder2.AddComponentParameter(50, "sm", 2);
                        childBuilder2.AddAttribute(51, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(52);
                                childBuilder3.AddComponentParameter(53, "Typo", Typography.Subject);
                                childBuilder3.AddAttribute(54, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(55, "Status");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(56, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(57);
                        childBuilder2.AddComponentParameter(58, "sm", 3);
                        childBuilder2.AddAttribute(59, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                // Telemetry row. The alarm, event and shift summary rows below
                                // follow the same four-cell pattern; only the Content properties
                                // and the status field they read change.
                                childBuilder3.OpenComponent<FluentLabel>(60);
                                childBuilder3.AddComponentParameter(61, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(62, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(63, "Telemetry");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(64, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(65);
                        childBuilder2.AddComponentParameter(66, "sm", 2);
                        childBuilder2.AddAttribute(67, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(68);
                                childBuilder3.AddComponentParameter(69, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(70, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        // Renders progress and total as plain text, for example 40
                                        // of 200. Both are whatever Content holds at the moment of
                                        // the render, and the 250 ms timer keeps that current
                                        // during the transfer.
                                        childBuilder4.AddContent(71, Content.TelemetryProgress);
                                        childBuilder4.AddContent(72, " of ");
                                        childBuilder4.AddContent(73, Content.TelemetryCount);
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(74, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(75);
                        childBuilder2.AddComponentParameter(76, "sm", 5);
                        childBuilder2.AddAttribute(77, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                // The bar range is fixed at 0 to 100, so TelemetryPercentage is
                                // drawn as a percentage, not as an item count. If it holds 20, the
                                // bar is one fifth full.
                                childBuilder3.OpenComponent<FluentProgress>(78);
                                childBuilder3.AddComponentParameter(79, "Style", "margin-top: 10px;");
                                childBuilder3.AddComponentParameter(80, "Stroke", ProgressStroke.Large);
                                childBuilder3.AddComponentParameter(81, "Min", 0);
                                childBuilder3.AddComponentParameter(82, "Max", 100);
                                childBuilder3.AddComponentParameter(83, "Value", Content.TelemetryPercentage);
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(84, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(85);
                        childBuilder2.AddComponentParameter(86, "sm", 2);
                        childBuilder2.AddAttribute(87, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                // Status badge. HtmlHelpers.GetPillColour picks the background
                                // from the status, the enum's display name supplies the text, and
                                // the text colour is fixed to white.
                                childBuilder3.OpenComponent<FluentBadge>(88);
                                childBuilder3.AddComponentParameter(89, "Fill", "somevalue");
                                childBuilder3.AddComponentParameter(90, "BackgroundColor", HtmlHelpers.GetPillColour(_telemetryJobStatus));
                                childBuilder3.AddComponentParameter(91, "Color", "#ffffff");
                                childBuilder3.AddAttribute(92, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(93, _telemetryJobStatus.GetDisplayName());
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(94, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(95);
                        childBuilder2.AddComponentParameter(96, "sm", 3);
                        childBuilder2.AddAttribute(97, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(98);
                                childBuilder3.AddComponentParameter(99, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(100, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        // Alarms row, fed by AlarmsProgress, AlarmCount,
                                        // AlarmsPercentage and _alarmsJobStatus.
                                        childBuilder4.AddContent(101, "Alarms");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(102, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(103);
                        childBuilder2.AddComponentParameter(104, "sm", 2);
                        childBuilder2.AddAttribute(105, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(106);
                                childBuilder3.AddComponentParameter(107, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(108, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        // Alarm progress text, for example 3 of 12, built the same
                                        // way as the telemetry count.
                                        childBuilder4.AddContent(109, Content.AlarmsProgress);
                                        childBuilder4.AddContent(110, " of ");
                                        childBuilder4.AddContent(111, Content.AlarmCount);
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(112, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(113);
                        childBuilder2.AddComponentParameter(114, "sm", 5);
                        childBuilder2.AddAttribute(115, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentProgress>(116);
                                childBuilder3.AddComponentParameter(117, "Style", "margin-top: 10px;");
                                childBuilder3.AddComponentParameter(118, "Stroke", ProgressStroke.Large);
                                childBuilder3.AddComponentParameter(119, "Min", 0);
                                childBuilder3.AddComponentParameter(120, "Max", 100);
                                childBuilder3.AddComponentParameter(121, "Value", Content.AlarmsPercentage);
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(122, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(123);
                        childBuilder2.AddComponentParameter(124, "sm", 2);
                        childBuilder2.AddAttribute(125, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentBadge>(126);
                                childBuilder3.AddComponentParameter(127, "Fill", "somevalue");
                                childBuilder3.AddComponentParameter(128, "BackgroundColor", HtmlHelpers.GetPillColour(_alarmsJobStatus));
                                childBuilder3.AddComponentParameter(129, "Color", "#ffffff");
                                childBuilder3.AddAttribute(130, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(131, _alarmsJobStatus.GetDisplayName());
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(132, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(133);
                        childBuilder2.AddComponentParameter(134, "sm", 3);
                        childBuilder2.AddAttribute(135, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(136);
                                childBuilder3.AddComponentParameter(137, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(138, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        // Events row, fed by EventsProgress, EventCount,
                                        // EventsPercentage and _eventsJobStatus.
                                        childBuilder4.AddContent(139, "Events");
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(140, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(141);
                        childBuilder2.AddComponentParameter(142, "sm", 2);
                        childBuilder2.AddAttribute(143, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentLabel>(144);
                                childBuilder3.AddComponentParameter(145, "Typo", Typography.Body);
                                childBuilder3.AddAttribute(146, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        // Event progress text in the same "n of total" form.
                                        childBuilder4.AddContent(147, Content.EventsProgress);
                                        childBuilder4.AddContent(148, " of ");
                                        childBuilder4.AddContent(149, Content.EventCount);
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(150, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(151);
                        childBuilder2.AddComponentParameter(152, "sm", 5);
                        childBuilder2.AddAttribute(153, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentProgress>(154);
                                childBuilder3.AddComponentParameter(155, "Style", "margin-top: 10px;");
                                childBuilder3.AddComponentParameter(156, "Stroke", ProgressStroke.Large);
                                childBuilder3.AddComponentParameter(157, "Min", 0);
                                childBuilder3.AddComponentParameter(158, "Max", 100);
                                childBuilder3.AddComponentParameter(159, "Value", Content.EventsPercentage);
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        childBuilder2.AddMarkupContent(160, "\n        ");
                        childBuilder2.OpenComponent<FluentGridItem>(161);
                        childBuilder2.AddComponentParameter(162, "sm", 2);
                        childBuilder2.AddAttribute(163, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                            {
                                childBuilder3.OpenComponent<FluentBadge>(164);
                                childBuilder3.AddComponentParameter(165, "Fill", "somevalue");
                                childBuilder3.AddComponentParameter(166, "BackgroundColor", HtmlHelpers.GetPillColour(_eventsJobStatus));
                                childBuilder3.AddComponentParameter(167, "Color", "#ffffff");
                                childBuilder3.AddAttribute(168, "ChildContent",
                                    (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                    {
                                        childBuilder4.AddContent(169, _eventsJobStatus.GetDisplayName());
                                    }
                                    ));
                                childBuilder3.CloseComponent();
                            }
                            ));
                        childBuilder2.CloseComponent();
                        // Shift summary rows are rendered for every model except XdOne. The
                        // footer and the download itself test for XdOnePlus instead, so a model
                        // that is neither XdOne nor XdOnePlus shows shift summary rows, but no
                        // shift summary download runs for it.
                        if (Content is not null && Content.Model != XdOneModels.XdOne)
                        {
                            // Sequence numbers 170 to 206 are used only inside this block, so they
                            // stay valid whether or not it is emitted. The footer carries on from
                            // 207.
                            childBuilder2.OpenComponent<FluentGridItem>(170);
                            childBuilder2.AddComponentParameter(171, "sm", 3);
                            childBuilder2.AddAttribute(172, "ChildContent",
                                (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                                {
                                    childBuilder3.OpenComponent<FluentLabel>(173);
                                    childBuilder3.AddComponentParameter(174, "Typo", Typography.Body);
                                    childBuilder3.AddAttribute(175, "ChildContent",
                                        (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                        {
                                            childBuilder4.AddContent(176, "Shift Summaries");
                                        }
                                        ));
                                    childBuilder3.CloseComponent();
                                }
                                ));
                            childBuilder2.CloseComponent();
                            childBuilder2.AddMarkupContent(177, "\n            ");
                            childBuilder2.OpenComponent<FluentGridItem>(178);
                            childBuilder2.AddComponentParameter(179, "sm", 2);
                            childBuilder2.AddAttribute(180, "ChildContent",
                                (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                                {
                                    childBuilder3.OpenComponent<FluentLabel>(181);
                                    childBuilder3.AddComponentParameter(182, "Typo", Typography.Body);
                                    childBuilder3.AddAttribute(183, "ChildContent",
                                        (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                        {
                                            // Shift summary progress text. On a model that is
                                            // neither XdOne nor XdOnePlus, this and the bar show
                                            // whatever Content holds, since no download moves
                                            // them.
                                            childBuilder4.AddContent(184, Content.ShiftSummaryProgress);
                                            childBuilder4.AddContent(185, " of ");
                                            childBuilder4.AddContent(186, Content.ShiftSummaryCount);
                                        }
                                        ));
                                    childBuilder3.CloseComponent();
                                }
                                ));
                            childBuilder2.CloseComponent();
                            childBuilder2.AddMarkupContent(187, "\n            ");
                            childBuilder2.OpenComponent<FluentGridItem>(188);
                            childBuilder2.AddComponentParameter(189, "sm", 5);
                            childBuilder2.AddAttribute(190, "ChildContent",
                                (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                                {
                                    childBuilder3.OpenComponent<FluentProgress>(191);
                                    childBuilder3.AddComponentParameter(192, "Style", "margin-top: 10px;");
                                    childBuilder3.AddComponentParameter(193, "Stroke", ProgressStroke.Large);
                                    childBuilder3.AddComponentParameter(194, "Min", 0);
                                    childBuilder3.AddComponentParameter(195, "Max", 100);
                                    childBuilder3.AddComponentParameter(196, "Value", Content.ShiftSummaryPercentage);
                                    childBuilder3.CloseComponent();
                                }
                                ));
                            childBuilder2.CloseComponent();
                            childBuilder2.AddMarkupContent(197, "\n            ");
                            childBuilder2.OpenComponent<FluentGridItem>(198);
                            childBuilder2.AddComponentParameter(199, "sm", 2);
                            childBuilder2.AddAttribute(200, "ChildContent",
                                (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder3) =>
                                {
                                    childBuilder3.OpenComponent<FluentBadge>(201);
                                    childBuilder3.AddComponentParameter(202, "Fill", "somevalue");
                                    childBuilder3.AddComponentParameter(203, "BackgroundColor", HtmlHelpers.GetPillColour(_shiftSummariesJobStatus));
                                    childBuilder3.AddComponentParameter(204, "Color", "#ffffff");
                                    childBuilder3.AddAttribute(205, "ChildContent",
                                        (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder4) =>
                                        {
                                            childBuilder4.AddContent(206, _shiftSummariesJobStatus.GetDisplayName());
                                        }
                                        ));
                                    childBuilder3.CloseComponent();
                                }
                                ));
                            childBuilder2.CloseComponent();
                        }
                    }
                    ));
                childBuilder.CloseComponent();
            }
            ));
        builder.CloseComponent();
        builder.AddMarkupContent(207, "\n\n\n    ");
        builder.OpenComponent<FluentDialogFooter>(208);
        builder.AddAttribute(209, "ChildContent",
            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder) =>
            {
                // On XdOnePlus the footer reads Cancel while any of the four statuses is still Idle.
                // Otherwise only the first three statuses count, because shift summaries are never
                // downloaded there and their status stays Idle.
                if (Content is not null && Content.Model is XdOneModels.XdOnePlus)
                {
                    // If a download throws, its status is never assigned and stays Idle, so the
                    // footer keeps showing Cancel after that failure.
                    if (_telemetryJobStatus == Status.Idle || _alarmsJobStatus == Status.Idle || _eventsJobStatus == Status.Idle || _shiftSummariesJobStatus == Status.Idle)
                    {
                        // Both labels bind the same handler. Close also goes through CancelAsync,
                        // which cancels the token before closing the dialog, so the two buttons
                        // differ only in their text.
                        childBuilder.OpenComponent<FluentButton>(210);
                        childBuilder.AddComponentParameter(211, "Appearance", Appearance.Neutral);
                        childBuilder.AddComponentParameter(212, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                        childBuilder.AddAttribute(213, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                            {
                                childBuilder2.AddMarkupContent(214, "\n                    Cancel\n                ");
                            }
                            ));
                        childBuilder.CloseComponent();
                    }
                    else
                    {
                        // Reached only once all four statuses have been set from device results.
                        childBuilder.OpenComponent<FluentButton>(215);
                        childBuilder.AddComponentParameter(216, "Appearance", Appearance.Neutral);
                        childBuilder.AddComponentParameter(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                        childBuilder.AddAttribute(218, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                            {
                                childBuilder2.AddMarkupContent(219, "\n                    Close\n                ");
                            }
                            ));
                        childBuilder.CloseComponent();
                    }
                }
                else
                {
                    // On XdOne, and on any model other than XdOnePlus, three finished statuses are
                    // enough to show Close.
                    if (_telemetryJobStatus == Status.Idle || _alarmsJobStatus == Status.Idle || _eventsJobStatus == Status.Idle)
                    {
                        childBuilder.OpenComponent<FluentButton>(220);
                        childBuilder.AddComponentParameter(221, "Appearance", Appearance.Neutral);
                        childBuilder.AddComponentParameter(222, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                        childBuilder.AddAttribute(223, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                            {
                                childBuilder2.AddMarkupContent(224, "\n                    Cancel\n                ");
                            }
                            ));
                        childBuilder.CloseComponent();
                    }
                    else
                    {
                        childBuilder.OpenComponent<FluentButton>(225);
                        childBuilder.AddComponentParameter(226, "Appearance", Appearance.Neutral);
                        childBuilder.AddComponentParameter(227, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsync));
                        childBuilder.AddAttribute(228, "ChildContent",
                            (Microsoft.AspNetCore.Components.RenderFragment)((childBuilder2) =>
                            {
                                childBuilder2.AddMarkupContent(229, "\n                    Close\n                ");
                            }
                            ));
                        childBuilder.CloseComponent();
                    }
                }
            }
            ));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once when the component is initialised. The token source must exist before the timer
    /// loop takes its token, and the timer must be assigned before RunTimerAsync dereferences it.
    /// Blazor renders once when this method first yields and again when it completes; in between,
    /// the timer's repaints show the progress.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Replaces the source from the field initializer, so the timer and every download
            // share this instance. The earlier instance is dropped without being cancelled.
            _cts = new CancellationTokenSource();
            
            // Create periodic timer for UI updates (every 250ms)
            _updateTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(250));
            // Started without being awaited, so the loop runs alongside the rest of this method.
            // Its first repaint comes about 250 ms later.
            _timerTask = RunTimerAsync(_cts.Token);
            
            // Resets the badges and paints before the first transfer begins.
            await ResetDisplayAsync();
            await DownloadAllDeviceData();
        }
        catch (Exception ex)
        {
            // Any exception that escapes the reset or the download run lands here and is logged
            // and shown as a toast. Nothing here cancels the token or closes the dialog.
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Runs the download in a fixed order: stats, telemetry, alarms, events, then shift summaries
    /// on XdOnePlus. Each step is awaited before the next starts, so this method never overlaps two
    /// transfers. Does nothing when Content is null.
    /// </summary>
    private async Task DownloadAllDeviceData()
    {
        if (Content is not null)
        {
            // Logs which device and port the download targets, before any transfer starts.
            logger.LogInformation("Manual data download for {Name}:{Serial} on {ComPort}", Content.Name, Content.Serial, Content.ComPort);

            // The summary body is HTML: <br> breaks the lines in the notification, and AppendLine
            // also adds a newline after each entry. For 120 telemetry items, 4 alarms and 0
            // events, it lists Telemetry: 120, Alarms: 4 and Events: 0 on separate lines under the
            // bold device name.
            var message = new StringBuilder($"Downloaded Data for <b>{Content.Name}</b>:<br>");

            // if a standard device
            var shiftSummariesResult = (Success: true, Count: 0);

            // Fetches stats before any category download. The repaint that follows shows whatever
            // this updated on Content before the first transfer starts.
            await Content.GetStatsAsync();
            await InvokeAsync(StateHasChanged);

            // Each category gives a (Success, Count) pair. A category that threw still adds its
            // line, with a count of 0.
            var telemetryResult = await DownloadTelemetryAsync(Content);
            message.AppendLine($"Telemetry: {telemetryResult.Count}<br>");

            // Runs even if telemetry failed. If telemetry's catch cancelled the token, this call
            // receives the already-cancelled token.
            var alarmsResult = await DownloadAlarmsAsync(Content);
            message.AppendLine($"Alarms: {alarmsResult.Count}<br>");

            var eventsResult = await DownloadEventsAsync(Content);
            message.AppendLine($"Events: {eventsResult.Count}<br>");

            // if plus model, else standard
            if (Content.Model is XdOneModels.XdOnePlus)
            {
                // On any model other than XdOnePlus, shiftSummariesResult keeps its default value of
                // (true, 0), so the missing category never turns the overall result into an error.
                shiftSummariesResult = await DownloadShiftSummariesAsync(Content);
                // The last entry, so it has no trailing <br>.
                message.AppendLine($"Shift Summaries: {shiftSummariesResult.Count}");
            }

            // notification
            if (telemetryResult.Success && alarmsResult.Success && eventsResult.Success && shiftSummariesResult.Success)
            {
                // All four flags must be true for a Debug notification titled Data Downloaded. A
                // single false flag turns it into an Error notification with the same body, so the
                // partial counts still reach the user.
                await appNotificationService.AddAsync(new AppNotification(Content.Serial, NotificationType.Debug, "Data Downloaded", message.ToString()));
            }
            else
            {
                await appNotificationService.AddAsync(new AppNotification(Content.Serial, NotificationType.Error, "Data Download Error", message.ToString()));
            }

            // A final repaint so the badges show the end statuses without waiting for a timer
            // tick. DataReceived is then published on the hub whether or not every category
            // succeeded.
            await InvokeAsync(StateHasChanged);

            // send data received message
            messageHub.Publish(new Message(MessageType.DataReceived));
        }
    }

    /// <summary>
    /// Downloads telemetry and stores it. Success is false when the device status is Error or when
    /// the insert reports 0 rows; a null or empty batch skips the insert and counts as success.
    /// Example: 50 items, an insert returning 50 and a non-Error status give (true, 50); the same
    /// with an insert returning 0 gives (false, 50). Unlike the other three methods, it is internal
    /// and its catch also cancels the token and closes the dialog.
    /// </summary>
    internal async Task<(bool Success, int Count)> DownloadTelemetryAsync(XdOneDevice device)
    {
        try
        {
            // Idle while the transfer runs, so the badge and the footer treat telemetry as
            // unfinished.
            _telemetryJobStatus = Status.Idle;
            var telemetryResult = true;

            // The logged total comes from Content, not from the device argument.
            // DownloadAllDeviceData passes Content, so there the two are the same object.
            logger.LogInformation("{Name}:{Serial} telemetry items to download = {MaxValue}", device.Name, device.Serial, Content.TelemetryCount);
            // Passes the shared token, so CancelAsync or Dispose reach this transfer.
            var telemetry = await device.DownloadTelemetryAsync(_cts.Token);

            // The ?. makes a null list compare as false, so both null and empty skip the insert.
            if (telemetry.Telemetry?.Count > 0)
            {
                // telemetryService.InsertAsync returns a number here, and only a value above 0
                // counts as stored.
                telemetryResult = (await telemetryService.InsertAsync(device.Serial, telemetry.Telemetry)) > 0;
            }

            _telemetryJobStatus = telemetry.Status;
            // An Error status overrides a successful insert. Count is the number of items received
            // from the device, not the number inserted.
            return (_telemetryJobStatus == Status.Error ? false : telemetryResult, telemetry.Telemetry?.Count ?? 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            // Cancels the token and closes the dialog before the toast. DownloadAllDeviceData
            // still goes on to the remaining categories, now with a cancelled token.
            await CancelAsync();
            toastService.ShowError($"An error occurred whilst trying to download the telemetry data - {ex.Message}");

            return (false, 0);
        }
    }

    /// <summary>
    /// Same shape as DownloadTelemetryAsync, with three differences: alarmService.InsertAsync
    /// returns a bool that is used directly, its arguments are list first and serial second, and an
    /// exception is only logged and toasted, without cancelling anything.
    /// </summary>
    private async Task<(bool Success, int Count)> DownloadAlarmsAsync(XdOneDevice device)
    {
        try
        {
            _alarmsJobStatus = Status.Idle;
            var alarmResult = true;

            logger.LogInformation("{Name}:{Serial} alarms to download = {MaxValue}", device.Name, device.Serial, Content.AlarmCount);
            var alarms = await device.DownloadAlarmsAsync(_cts.Token);

            if (alarms.Alarms?.Count > 0)
            {
                // The insert's bool becomes the result as is. False marks the category failed even
                // when the device status is not Error.
                alarmResult = await alarmService.InsertAsync(alarms.Alarms, device.Serial);
            }

            _alarmsJobStatus = alarms.Status;
            return (_alarmsJobStatus == Status.Error ? false : alarmResult, alarms.Alarms?.Count ?? 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);

            return (false, 0);
        }
    }

    /// <summary>
    /// Same shape as DownloadAlarmsAsync, storing through deviceEventService. An exception is
    /// logged and toasted, and the run moves on to the next category.
    /// </summary>
    private async Task<(bool Success, int Count)> DownloadEventsAsync(XdOneDevice device)
    {
        try
        {
            _eventsJobStatus = Status.Idle;
            var eventsResult = true;

            logger.LogInformation("{Name}:{Serial} events to download = {MaxValue}", device.Name, device.Serial, Content.EventCount);
            var events = await device.DownloadEventsAsync(_cts.Token);

            if (events.Events?.Count > 0)
            {
                // A bool result, as with alarms. A null or empty batch leaves eventsResult true.
                eventsResult = await deviceEventService.InsertAsync(events.Events, device.Serial);
            }

            _eventsJobStatus = events.Status;
            return (_eventsJobStatus == Status.Error ? false : eventsResult, events.Events?.Count ?? 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);

            return (false, 0);
        }
    }

    /// <summary>
    /// Called only for XdOnePlus. As with telemetry, the insert returns a number that must be above
    /// 0, but an exception here only logs and toasts and does not cancel the token.
    /// </summary>
    private async Task<(bool Success, int Count)> DownloadShiftSummariesAsync(XdOneDevice device)
    {
        try
        {
            _shiftSummariesJobStatus = Status.Idle;
            var shiftSummariesResult = true;

            logger.LogInformation("{Name}:{Serial} shift summaries to download = {MaxValue}", device.Name, device.Serial, Content.ShiftSummaryCount);
            var shiftSummaries = await device.DownloadShiftSummariesAsync(_cts.Token);

            if (shiftSummaries.ShiftSummaries?.Count > 0)
            {
                // For example, 8 summaries with an insert returning 0 give (false, 8), which turns
                // the whole run's notification into an error.
                shiftSummariesResult = (await shiftSummaryService.InsertAsync(device.Serial, shiftSummaries.ShiftSummaries)) > 0;
            }

            _shiftSummariesJobStatus = shiftSummaries.Status;
            return (_shiftSummariesJobStatus == Status.Error ? false : shiftSummariesResult, shiftSummaries.ShiftSummaries?.Count ?? 0);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);

            return (false, 0);
        }
    }

    /// <summary>
    /// Closes the dialog after cancelling the token. Cancelling first means running transfers and
    /// the repaint loop see cancellation before the dialog goes away. An error from either step is
    /// logged and toasted. Expects the cascading Dialog to be set.
    /// </summary>
    private async Task CancelAsync()
    {
        try
        {
            // After a completed download this still matters: it is what ends the repaint loop when
            // Close is pressed.
            _cts.Cancel();
            await Dialog.CancelAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, null);
            toastService.ShowError(ex.Message);
        }
    }

    /// <summary>
    /// Repaint loop. WaitForNextTickAsync returns false once the timer is disposed, which ends the
    /// loop quietly, and throws OperationCanceledException once the token is cancelled, which the
    /// first catch logs at debug level. Nothing stops it when the downloads finish, so it repaints
    /// every 250 ms until CancelAsync or Dispose.
    /// </summary>
    private async Task RunTimerAsync(CancellationToken cancellationToken)
    {
        try
        {
            // The ! relies on OnInitializedAsync assigning the timer before it starts this loop.
            while (await _updateTimer!.WaitForNextTickAsync(cancellationToken))
            {
                // Update UI every tick to show latest download live statistics
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException)
        {
            // Expected when timer is cancelled
            logger.LogDebug("Update timer cancelled for {Name}:{Serial}", Content?.Name, Content?.Serial);
        }
        catch (Exception ex)
        {
            // Any other failure ends the loop for good. The downloads carry on, but the dialog
            // then repaints only at the explicit StateHasChanged calls in the download and reset
            // methods.
            logger.LogError(ex, "Error in update timer for {Name}:{Serial}", Content?.Name, Content?.Serial);
        }
    }

    /// <summary>
    /// Sets all four badges back to Idle and repaints, so the footer starts on Cancel before any
    /// transfer begins.
    /// </summary>
    private async Task ResetDisplayAsync()
    {
        try
        {
            _telemetryJobStatus = Status.Idle;
            _alarmsJobStatus = Status.Idle;
            _eventsJobStatus = Status.Idle;
            _shiftSummariesJobStatus = Status.Idle;
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            // Only logged, with no toast, unlike the other handlers in this class.
            logger.LogError(ex, null);
        }
    }

    /// <summary>
    /// Disposing the timer ends the repaint loop even if the token was never cancelled. The token
    /// source is cancelled, not disposed, so a running device transfer stops and the download's
    /// later steps, which read its token, return at once.
    /// </summary>
    public void Dispose()
    {
        _cts?.Cancel();
        _updateTimer?.Dispose();
    }

    #endregion

    #region Parameters

    // passed on Show Dialog 
    [Parameter]
    public required XdOneDevice Content { get; set; }

    /// <summary>
    /// Supplied by the FluentDialog that hosts this content. CancelAsync closes the dialog through
    /// it.
    /// </summary>
    [CascadingParameter]
    public FluentDialog Dialog { get; set; } = default!;

    #endregion

    #region Injected Services

    /// <summary>
    /// Used for the per-category info logs and for the error logs in every catch.
    /// </summary>
    [Inject]
    private ILogger<DataDownloadDialog> logger { get; set; } = default!;

    /// <summary>
    /// Receives one notification per run, either Debug or Error depending on the combined result.
    /// </summary>
    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = default!;

    /// <summary>
    /// Stores downloaded events; its InsertAsync returns a bool that becomes the events result.
    /// </summary>
    [Inject]
    private IDeviceEventService deviceEventService { get; set; } = default!;

    /// <summary>
    /// Stores shift summaries; its InsertAsync returns a count that must be above 0 to count as
    /// success.
    /// </summary>
    [Inject]
    private IShiftSummaryService shiftSummaryService { get; set; } = default!;

    /// <summary>
    /// Stores downloaded alarms; its InsertAsync returns a bool that becomes the alarms result.
    /// </summary>
    [Inject]
    private IAlarmService alarmService { get; set; } = default!;

    /// <summary>
    /// Receives the DataReceived message published after every completed run of
    /// DownloadAllDeviceData.
    /// </summary>
    [Inject]
    private IMessageHub messageHub { get; set; } = default!;

    /// <summary>
    /// Stores telemetry; its InsertAsync returns a count that must be above 0 to count as success.
    /// </summary>
    [Inject]
    private ITelemetryService telemetryService { get; set; } = default!;

    /// <summary>
    /// Shows the error toasts raised by each catch block except the reset and the timer loop.
    /// </summary>
    [Inject]
    private IToastService toastService { get; set; } = default!;

    #endregion
}

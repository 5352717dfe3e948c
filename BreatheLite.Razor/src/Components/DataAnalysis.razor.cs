/*
 * Builds a two-column analysis screen. The left card holds the DataAnalysisOptions and
 * ChartSeriesOptions children and an "Actions" button that opens a menu; the right card holds five
 * tabs for the chart, alarms, events, videos and shift summaries. Each menu item runs a handler
 * that reads the current selection from the captured options children and passes it to the
 * captured tab children or to the injected csvService and excelService. The tab badges read counts
 * from those same children while rendering. Every handler catches exceptions, logs them and shows
 * the message in an error toast.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Components;

public partial class DataAnalysis : ComponentBase
{
    /// <summary>
    /// The seven child-component fields below are filled by reference capture when the tree renders,
    /// so they stay null until the first render has completed.
    /// </summary>
    private DataAnalysisOptions? dataAnalysisOptions;
    private ChartSeriesOptions? chartSeriesOptions;
    /// <summary>
    /// The alarms, events, videos and shift-summary references are used twice: the handlers call
    /// them to load data, and the tab headers read their count properties to fill the badges.
    /// </summary>
    private DeviceEvents? eventsComponent;
    private DeviceAlarms? alarmsComponent;
    private DataAnalysisChart? chartComponent;
    private DeviceVideoLibrary? videosComponent;
    private ShiftSummaries? shiftSummariesComponent;
    /// <summary>
    /// Backs the Actions menu's two-way Open binding. The button click flips it, and the menu
    /// writes it back through OpenChanged when it closes itself.
    /// </summary>
    private bool open = false;
    private FluentMenuButton menuButton = new FluentMenuButton();
    
    /// <summary>
    /// The container assigns the four injected services before the component's lifecycle runs. The
    /// handlers dereference them with the null-forgiving operator, so they assume injection has
    /// succeeded rather than checking for null.
    /// </summary>
    [Inject] 
    private ILogger<DataAnalysis>? logger { get; set; } = null!;
    
    [Inject] 
    private IToastService? toastService { get; set; } = null!;
    
    [Inject] 
    private IExcelService? excelService { get; set; } = null!;
    
    [Inject] 
    private ICsvService? csvService { get; set; } = null!;

    /// <summary>
    /// Each frame's sequence number stays fixed for its position in the tree, so the renderer can
    /// match frames between renders and update only what changed. Any new element needs its own
    /// number, and the numbers should keep increasing through the method.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(0);
        // The outer horizontal stack places three items: a 20% options column on the left, a
        // spacer, and an 80% tab column on the right.
        __builder.AddComponentParameter(1, "Orientation", (object)global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
        __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(3);
            __builder2.AddComponentParameter(4, "Orientation", (object)global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical);
            __builder2.AddComponentParameter(5, "Style", (object)"width: 20%;");
            __builder2.AddAttribute(6, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentCard>(7);
                __builder3.AddComponentParameter(8, "Style", (object)"height: 100%;");
                __builder3.AddComponentParameter(9, "AreaRestricted", (object)false);
                __builder3.AddAttribute(10, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.OpenComponent<global::BreatheLite.Razor.Components.DataAnalysisOptions>(11);
                    // The callback stores the child instance in dataAnalysisOptions once the
                    // renderer creates it. This reference is the only route by which the handlers
                    // read the user's device, PM size, unit and date choices.
                    __builder4.AddComponentReferenceCapture(12, (__value) => {
                        dataAnalysisOptions = (BreatheLite.Razor.Components.DataAnalysisOptions)__value;
                    }
                    );
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(13, "\n            ");
                    __builder4.OpenComponent<global::BreatheLite.Razor.Components.ChartSeriesOptions>(14);
                    // Stores the chart-series child; DisplayChartAsync reads its Options and
                    // WelReferencePoint and passes them to the chart only.
                    __builder4.AddComponentReferenceCapture(15, (__value) => {
                        chartSeriesOptions = (BreatheLite.Razor.Components.ChartSeriesOptions)__value;
                    }
                    );
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(16, "\n            ");
                    __builder4.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentButton>(17);
                    // This Id has to match the menu's Anchor string below. If only one of the two
                    // is renamed, the menu loses the element it positions against.
                    __builder4.AddComponentParameter(18, "Id", (object?)"DataAnalysisOptionsButton");
                    __builder4.AddComponentParameter(19, "Style", (object?)"width: 100%;");
                    __builder4.AddComponentParameter(20, "Appearance", (object)global::Microsoft.FluentUI.AspNetCore.Components.Appearance.Accent);
                    // Flips open on each click. Because the callback's receiver is this component,
                    // the component re-renders when the click is handled, which passes the new
                    // value to the menu's Open parameter.
                    __builder4.AddComponentParameter(21, "onclick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => open = !open));
                    __builder4.AddComponentParameter(22, "IconEnd", (object)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.ChevronDown());
                    __builder4.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddMarkupContent(24, "\n                Actions\n                ");
                    }
                    ));
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(25, "\n            ");
                    __builder4.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentMenu>(26);
                    __builder4.AddComponentParameter(27, "Anchor", (object?)"DataAnalysisOptionsButton");
                    __builder4.AddComponentParameter(28, "VerticalThreshold", (object)170);
                    __builder4.AddComponentParameter(29, "Open", (object)open);
                    // Writes the menu's own open-state changes back into open. Example: open is
                    // true and the menu is dismissed, so OpenChanged sends false and the next
                    // button click sets true again. Without this write-back open would stay true,
                    // the next click would set it to false, and a second click would be needed to
                    // show the menu.
                    __builder4.AddComponentParameter(30, "OpenChanged", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => open = __value, open)));
                    __builder4.AddAttribute(31, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentMenuItem>(32);
                        // Triggers the full refresh: the chart and the alarms, events, videos and
                        // shift-summary tabs all reload from the current selection.
                        __builder5.AddComponentParameter(33, "onclick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DisplayChartAsync));
                        __builder5.AddAttribute(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.DataHistogram>>(35);
                            __builder6.AddComponentParameter(36, "Value", (object)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.DataHistogram());
                            __builder6.AddComponentParameter(37, "Color", (object)global::Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(38, "\n                    View Chart\n                ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(39, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentMenuItem>(40);
                        // Asks the chart child for an image download; this item needs no device
                        // selection of its own.
                        __builder5.AddComponentParameter(41, "onclick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DownloadChartAsPngAsync));
                        __builder5.AddAttribute(42, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Image>>(43);
                            __builder6.AddComponentParameter(44, "Value", (object)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Image());
                            __builder6.AddComponentParameter(45, "Color", (object)global::Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(46, "\n                    Save Chart to Image\n                ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(47, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentMenuItem>(48);
                        // Exports each selected device through csvService in turn.
                        __builder5.AddComponentParameter(49, "onclick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExportToCsvAsync));
                        __builder5.AddAttribute(50, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Notepad>>(51);
                            __builder6.AddComponentParameter(52, "Value", (object)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Notepad());
                            __builder6.AddComponentParameter(53, "Color", (object)global::Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(54, "\n                    Export to Delimited File\n                ");
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(55, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentMenuItem>(56);
                        // Exports all selected devices in one excelService call.
                        __builder5.AddComponentParameter(57, "onclick", (object)global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ExportToExcelAsync));
                        __builder5.AddAttribute(58, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.DocumentTable>>(59);
                            __builder6.AddComponentParameter(60, "Value", (object)new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.DocumentTable());
                            __builder6.AddComponentParameter(61, "Color", (object)global::Microsoft.FluentUI.AspNetCore.Components.Color.FillInverse);
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(62, "\n                    Export to Excel\n                ");
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(63, "\n    ");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentSpacer>(64);
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(65, "\n    ");
            __builder2.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentStack>(66);
            __builder2.AddComponentParameter(67, "Orientation", (object)global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical);
            __builder2.AddComponentParameter(68, "Style", (object)"width: 80%;");
            __builder2.AddAttribute(69, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentCard>(70);
                __builder3.AddComponentParameter(71, "Style", (object)"width: 100%;");
                __builder3.AddAttribute(72, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // The five tabs each pair a header, made of a label and, on four of them, a
                    // count badge, with a content fragment that hosts one captured child
                    // component.
                    __builder4.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTabs>(73);
                    __builder4.AddComponentParameter(74, "Style", (object)"width: 100%; margin-top: -10px;");
                    __builder4.AddAttribute(75, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTab>(76);
                        __builder5.AddComponentParameter(77, "Label", (object?)"Data Analysis");
                        __builder5.AddComponentParameter(78, "Id", (object?)"ChartTab");
                        __builder5.AddComponentParameter(79, "Style", (object)"width: 100%;");
                        __builder5.AddAttribute(80, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(81);
                            __builder6.AddComponentParameter(82, "Typo", (object)global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                            __builder6.AddAttribute(83, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.AddContent(84, "Chart");
                            }
                            ));
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.AddAttribute(85, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // The chart child is captured here so DisplayChartAsync and
                            // DownloadChartAsPngAsync can call it directly.
                            __builder6.OpenComponent<global::BreatheLite.Razor.Components.DataAnalysisChart>(86);
                            __builder6.AddComponentReferenceCapture(87, (__value) => {
                                chartComponent = (BreatheLite.Razor.Components.DataAnalysisChart)__value;
                            }
                            );
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(88, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTab>(89);
                        __builder5.AddComponentParameter(90, "Label", (object?)"Alarms");
                        __builder5.AddComponentParameter(91, "Id", (object?)"AlarmsTab");
                        __builder5.AddComponentParameter(92, "Style", (object)"width: 100%;");
                        __builder5.AddAttribute(93, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(94);
                            __builder6.AddComponentParameter(95, "Typo", (object)global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                            __builder6.AddAttribute(96, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.AddContent(97, "Alarms");
                            }
                            ));
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(98, "\n                        ");
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentBadge>(99);
                            __builder6.AddComponentParameter(100, "Fill", (object?)"somevalue");
                            __builder6.AddComponentParameter(101, "Circular", (object)true);
                            __builder6.AddComponentParameter(102, "BackgroundColor", (object?)"#dc3545");
                            __builder6.AddComponentParameter(103, "Color", (object?)"#ffffff");
                            __builder6.AddComponentParameter(104, "Style", (object)"margin-left: 5px;");
                            __builder6.AddAttribute(105, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                // During the first render the header is built before the tab
                                // content has been captured, so alarmsComponent is null and the
                                // badge renders empty. The count shows on a later render of this
                                // component, such as the one that follows a completed menu
                                // handler.
                                __builder7.AddContent(106, alarmsComponent?.AlarmCount);
                            }
                            ));
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.AddAttribute(107, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // Captured so DisplayChartAsync can push the selected devices, PM
                            // size, dates and units into the alarm list. The same reference feeds
                            // the Alarms badge.
                            __builder6.OpenComponent<global::BreatheLite.Razor.Components.DeviceAlarms>(108);
                            __builder6.AddComponentReferenceCapture(109, (__value) => {
                                alarmsComponent = (BreatheLite.Razor.Components.DeviceAlarms)__value;
                            }
                            );
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(110, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTab>(111);
                        __builder5.AddComponentParameter(112, "Label", (object?)"Events");
                        __builder5.AddComponentParameter(113, "Id", (object?)"EventsTab");
                        __builder5.AddComponentParameter(114, "Style", (object)"width: 100%;");
                        __builder5.AddAttribute(115, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(116);
                            __builder6.AddComponentParameter(117, "Typo", (object)global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                            __builder6.AddAttribute(118, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.AddContent(119, "Events");
                            }
                            ));
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(120, "\n                        ");
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentBadge>(121);
                            __builder6.AddComponentParameter(122, "Circular", (object)true);
                            __builder6.AddComponentParameter(123, "Appearance", (object)global::Microsoft.FluentUI.AspNetCore.Components.Appearance.Accent);
                            __builder6.AddComponentParameter(124, "Style", (object)"margin-left: 5px;");
                            __builder6.AddAttribute(125, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                // Like the alarm badge, this shows nothing until eventsComponent
                                // has been captured and this component has rendered again.
                                __builder7.AddContent(126, eventsComponent?.EventCount);
                            }
                            ));
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.AddAttribute(127, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // Captured so DisplayChartAsync can reload the events for the selected
                            // devices and date range.
                            __builder6.OpenComponent<global::BreatheLite.Razor.Components.DeviceEvents>(128);
                            __builder6.AddComponentReferenceCapture(129, (__value) => {
                                eventsComponent = (BreatheLite.Razor.Components.DeviceEvents)__value;
                            }
                            );
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(130, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTab>(131);
                        __builder5.AddComponentParameter(132, "Label", (object?)"Videos");
                        __builder5.AddComponentParameter(133, "Id", (object?)"VideosTab");
                        __builder5.AddComponentParameter(134, "Style", (object)"width: 100%;");
                        __builder5.AddAttribute(135, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(136);
                            __builder6.AddComponentParameter(137, "Typo", (object)global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                            __builder6.AddAttribute(138, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.AddContent(139, "Videos");
                            }
                            ));
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(140, "\n                        ");
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentBadge>(141);
                            __builder6.AddComponentParameter(142, "Circular", (object)true);
                            __builder6.AddComponentParameter(143, "Appearance", (object)global::Microsoft.FluentUI.AspNetCore.Components.Appearance.Accent);
                            __builder6.AddComponentParameter(144, "Style", (object)"margin-left: 5px;");
                            __builder6.AddAttribute(145, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                // The video count is read from the captured library child, so it
                                // is empty until that child exists and this component re-renders.
                                __builder7.AddContent(146, videosComponent?.VideoCount);
                            }
                            ));
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.AddAttribute(147, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // Captured so DisplayChartAsync can list videos for the selected
                            // devices, dates, PM size and units.
                            __builder6.OpenComponent<global::BreatheLite.Razor.Components.DeviceVideoLibrary>(148);
                            __builder6.AddComponentReferenceCapture(149, (__value) => {
                                videosComponent = (BreatheLite.Razor.Components.DeviceVideoLibrary)__value;
                            }
                            );
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.CloseComponent();
                        __builder5.AddMarkupContent(150, "\n                ");
                        __builder5.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentTab>(151);
                        __builder5.AddComponentParameter(152, "Label", (object?)"Shift Summaries");
                        __builder5.AddComponentParameter(153, "Id", (object?)"ShiftSummariesTab");
                        __builder5.AddComponentParameter(154, "Style", (object)"width: 100%;");
                        __builder5.AddAttribute(155, "Header", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(156);
                            __builder6.AddComponentParameter(157, "Typo", (object)global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                            __builder6.AddAttribute(158, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                __builder7.AddContent(159, "Shift Summaries");
                            }
                            ));
                            __builder6.CloseComponent();
                            __builder6.AddMarkupContent(160, "\n                        ");
                            __builder6.OpenComponent<global::Microsoft.FluentUI.AspNetCore.Components.FluentBadge>(161);
                            __builder6.AddComponentParameter(162, "Circular", (object)true);
                            __builder6.AddComponentParameter(163, "Appearance", (object)global::Microsoft.FluentUI.AspNetCore.Components.Appearance.Accent);
                            __builder6.AddComponentParameter(164, "Style", (object)"margin-left: 5px;");
                            __builder6.AddAttribute(165, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder7) => {
                                // The shift-summary count follows the same capture-then-rerender
                                // pattern as the other badges.
                                __builder7.AddContent(166, shiftSummariesComponent?.ShiftSummaryCount);
                            }
                            ));
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.AddAttribute(167, "Content", (Microsoft.AspNetCore.Components.RenderFragment)((__builder6) => {
                            // Captured so DisplayChartAsync can rebuild the shift summaries from
                            // the current selection.
                            __builder6.OpenComponent<global::BreatheLite.Razor.Components.ShiftSummaries>(168);
                            __builder6.AddComponentReferenceCapture(169, (__value) => {
                                shiftSummariesComponent = (BreatheLite.Razor.Components.ShiftSummaries)__value;
                            }
                            );
                            __builder6.CloseComponent();
                        }
                        ));
                        __builder5.CloseComponent();
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Refreshes every tab from one selection. The selected devices are copied into a list once, so
    /// all five children receive the same snapshot and the source is not enumerated again. The
    /// calls are awaited one after another in this order: chart, alarms, events, videos, shift
    /// summaries. If one call throws, the remaining tabs are not updated and the catch block shows
    /// the error, so the tabs can be left mixing old and new data.
    /// </summary>
    private async Task DisplayChartAsync()
    {
        try
        {
            // A null or empty selection takes the else branch and updates nothing. If
            // dataAnalysisOptions has not been captured yet, the first dereference throws and the
            // catch block reports it.
            if (dataAnalysisOptions!.SelectedDevices != null && dataAnalysisOptions!.SelectedDevices.Any())
            {
                var devices = dataAnalysisOptions!.SelectedDevices!.ToList();
                
                // GetValueOrDefault turns a missing start or end date into its type's default
                // value rather than failing, so an unset date still reaches every child.
                await chartComponent!.DisplayChartAsync(
                    devices,
                    dataAnalysisOptions.SelectedPmSize,
                    dataAnalysisOptions!.SelectedUnits,
                    dataAnalysisOptions.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions.EndDate.GetValueOrDefault(),
                    chartSeriesOptions!.Options,
                    chartSeriesOptions.WelReferencePoint);
                
                // Each child method orders its arguments differently. Here the PM size comes
                // before the dates and the units come last, while the shift-summary call puts the
                // units before the PM size. Keep each call matched to its own method's signature
                // when changing it.
                await alarmsComponent!.UpdateAlarmsAsync(
                    devices,
                    dataAnalysisOptions!.SelectedPmSize,
                    dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions.EndDate.GetValueOrDefault(),
                    dataAnalysisOptions!.SelectedUnits);
                
                // Events are filtered only by device and date range; PM size and units are not
                // passed.
                await eventsComponent!.UpdateEventsAsync(
                    devices,
                    dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions.EndDate.GetValueOrDefault());
                
                await videosComponent!.DisplayVideosAsync(
                    devices,
                    dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions.EndDate.GetValueOrDefault(),
                    dataAnalysisOptions!.SelectedPmSize,
                    dataAnalysisOptions!.SelectedUnits);
                
                // This is the last call in the sequence, so a failure anywhere earlier means the
                // shift summaries keep their previous contents.
                await shiftSummariesComponent!.UpdateShiftSummariesAsync(
                    devices,
                    dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions.EndDate.GetValueOrDefault(),
                    dataAnalysisOptions!.SelectedUnits,
                    dataAnalysisOptions!.SelectedPmSize);
                
            }
            else
            {
                // An info toast, not an error, tells the user that a device must be selected
                // first.
                toastService!.ShowInfo("Please select a device...");
            }
        }
        catch (Exception ex)
        {
            // The log entry keeps the full exception under the method's name, while the toast
            // shows only ex.Message to the user.
            logger!.LogError(ex, "DataAnalysis.DisplayChartAsync");
            toastService!.ShowError("An error has occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Runs a separate csvService export for each selected device, awaiting each before starting
    /// the next. If one device fails, the devices after it are skipped and a single error toast is
    /// shown. Unlike the chart handler, it enumerates SelectedDevices directly instead of copying
    /// it to a list first.
    /// </summary>
    private async Task ExportToCsvAsync()
    {
        try
        {
            if (dataAnalysisOptions!.SelectedDevices != null && dataAnalysisOptions!.SelectedDevices.Any())
            {
                // The explicit XdOneDevice loop variable casts each element of SelectedDevices to
                // that type as it is read.
                foreach (XdOneDevice device in dataAnalysisOptions!.SelectedDevices!)
                {
                    // Each device gets the same PM size, units and date range. Missing dates
                    // become their type's default through GetValueOrDefault.
                    await csvService!.ExportAsync(
                        device,
                        dataAnalysisOptions!.SelectedPmSize,
                        dataAnalysisOptions!.SelectedUnits,
                        dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                        dataAnalysisOptions!.EndDate.GetValueOrDefault());
                }
            }
            else
            {
                // With no devices selected, no export call is made.
                toastService!.ShowInfo("Please select a device...");
            }
        }
        catch (Exception ex)
        {
            // Errors are handled the same way as in the other handlers: logged with the method
            // name and shown as an error toast.
            logger!.LogError(ex, "DataAnalysis.ExportToCsvAsync");
            toastService!.ShowError("An error has occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Makes one excelService call for all selected devices instead of one call per device. It
    /// passes the devices, the dates and the units, but not the PM size that the CSV export sends.
    /// </summary>
    private async Task ExportToExcelAsync()
    {
        try
        {
            if (dataAnalysisOptions!.SelectedDevices != null && dataAnalysisOptions!.SelectedDevices.Any())
            {
                // ToList hands the service a list snapshot of the selection.
                await excelService!.ExportAsync(
                    dataAnalysisOptions!.SelectedDevices!.ToList(),
                    dataAnalysisOptions!.StartDate.GetValueOrDefault(),
                    dataAnalysisOptions!.EndDate.GetValueOrDefault(),
                    dataAnalysisOptions!.SelectedUnits);
            }
            else
            {
                toastService!.ShowInfo("Please select a device...");
            }
        }
        catch (Exception ex)
        {
            logger!.LogError(ex, "DataAnalysis.ExportToExcelAsync");
            toastService!.ShowError("An error has occurred: " + ex.Message);
        }
    }
    
    /// <summary>
    /// Passes the download straight to the chart child without checking the device selection. What
    /// happens when no chart has been drawn yet depends entirely on DataAnalysisChart. A null
    /// chartComponent, or anything the chart throws, lands in the catch block.
    /// </summary>
    private async Task DownloadChartAsPngAsync()
    {
        try
        {
            await chartComponent!.DownloadChartAsPngAsync();
        }
        catch (Exception ex)
        {
            logger!.LogError(ex, "DataAnalysis.DownloadChartAsPngAsync");
            toastService!.ShowError("An error has occurred: " + ex.Message);
        }
    }
}

/*
 * Renders a fixed help page about data analysis by writing Blazor render-tree frames directly in
 * C#. BuildRenderTree places six FluentCard panels in a vertical FluentStack. Each card's body is
 * one of the Build...Section methods, and those methods write their content through the shared
 * AddHeader, AddLabel and AddIcon helpers. Each helper takes a starting sequence number and uses a
 * fixed block of numbers after it, so callers hand out increasing, non-overlapping numbers by
 * hand. The only shared value is the Spacing style string, and nothing is read from outside, so
 * every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Size24 = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24;

namespace BreatheLite.Razor.Help;

/// <summary>
/// Derives from ComponentBase and overrides only BuildRenderTree, so the page has no parameters or
/// injected services, and its output depends on nothing but the literals below.
/// </summary>
public class HelpDataAnalysis : ComponentBase
{
    /// <summary>
    /// Inline style used by most labels and by the header titles, giving 10px of space below each
    /// one. Passing null to AddLabel instead leaves the Style parameter out entirely.
    /// </summary>
    private const string Spacing = "margin-bottom: 10px;";

    /// <summary>
    /// Blazor's diff uses sequence numbers to match frames between renders, so each call site keeps
    /// a fixed number and the numbers rise through the method. The outer stack uses 0-2, and the
    /// cards use 3-80, 82-154, 156-247, 249-332, 334-417 and 419-453.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<FluentStack>(0);
        // Vertical orientation stacks the cards top to bottom in the order they are added below.
        __builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        // The cast makes the lambda a RenderFragment, the delegate type a ChildContent parameter
        // holds. The fragment runs when FluentStack renders its child content, not during this
        // call.
        __builder.AddAttribute(2, "ChildContent", (RenderFragment)(cards =>
        {
            // Cards appear in call order. The single number between one card's range and the next
            // AddCard start is taken by the whitespace markup between them.
            AddCard(cards, 3, BuildDataAnalysisSection);
            // Whitespace-only text nodes between cards. They show nothing, but they hold their own
            // sequence numbers, so removing one leaves a gap rather than shifting any other
            // number.
            cards.AddMarkupContent(81, "\n\n    ");
            AddCard(cards, 82, BuildAdvancedModeSection);
            cards.AddMarkupContent(155, "\n\n    ");
            AddCard(cards, 156, BuildChartOptionsSection);
            cards.AddMarkupContent(248, "\n\n    ");
            AddCard(cards, 249, BuildDelimitedExportSection);
            cards.AddMarkupContent(333, "\n\n    ");
            AddCard(cards, 334, BuildExcelExportSection);
            cards.AddMarkupContent(418, "\n\n    ");
            AddCard(cards, 419, BuildVideoSection);
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Writes the single-device walkthrough: a header, numbered steps as labels, and screenshots
    /// inserted as raw markup. Its numbers run from 6 to 80, straight after AddCard's own block at
    /// 3-5.
    /// </summary>
    private static void BuildDataAnalysisSection(RenderTreeBuilder builder)
    {
        // AddHeader uses a 16-number block, here 6-21, which is why the next frame starts at 22.
        AddHeader(builder, 6, new Size24.DataHistogram(), "Data Analysis");
        builder.AddMarkupContent(22, "\n        ");
        // AddLabel reserves 23-25 for the label itself, and the content fragment here starts at
        // 26, three past the label's number.
        AddLabel(builder, 23, Spacing, b => b.AddContent(26, "After data has been downloaded from a device, the data can then be analysed by following the steps below:"));
        builder.AddMarkupContent(27, "\n        ");
        AddLabel(builder, 28, Spacing, b =>
        {
            // AddContent HTML-encodes its text, while AddMarkupContent inserts its string as raw
            // HTML. That is why bold words go through AddMarkupContent and plain sentences through
            // AddContent.
            b.AddContent(31, "1. Navigate to the ");
            b.AddMarkupContent(32, "<b>Data Analysis</b> tab as shown below:");
        });
        // Screenshots are raw markup. The _content/BreatheLite.Razor/ prefix is the path under
        // which ASP.NET Core serves static files from a Razor class library's wwwroot folder.
        builder.AddMarkupContent(33, "\n        <img src=\"_content/BreatheLite.Razor/img/DataAnalysisEmpty.png\" alt=\"Data Analysis Empty\" style=\"max-width:700px; margin-bottom:10px;\">\n        ");
        AddLabel(builder, 34, Spacing, b =>
        {
            b.AddContent(37, "2. Next from the ");
            b.AddMarkupContent(38, "<b>Devices</b> drop down menu, select the device that you wish to view data for.");
        });
        builder.AddMarkupContent(39, "\n        ");
        AddLabel(builder, 40, Spacing, b =>
        {
            b.AddContent(43, "3. Once the device has been selected, the next step is to choose date. To do this, click on the ");
            b.AddMarkupContent(44, "<b>Date</b> drop down menu and select the desired date. Note: the calendar only displays dates for which data is available as shown below:");
        });
        builder.AddMarkupContent(45, "\n        <img src=\"_content/BreatheLite.Razor/img/DataAnalysisCalendar.png\" alt=\"Data Analysis Select Date\" style=\"max-width:700px; margin-bottom:10px;\">\n        ");
        AddLabel(builder, 46, Spacing, b =>
        {
            b.AddContent(49, "4. The next option is to choose which particles size, you wish to view: ");
            b.AddMarkupContent(50, "<b>PM1.0</b>, ");
            b.AddMarkupContent(51, "<b>PM2.5</b>, ");
            b.AddMarkupContent(52, "<b>PM4.25</b> or ");
            b.AddMarkupContent(53, "<b>PM10.0</b>.");
        });
        builder.AddMarkupContent(54, "\n        ");
        AddLabel(builder, 55, Spacing, b =>
        {
            b.AddContent(58, "5. Next, choose whether to view the data in ug/m3 or mg/m3 by selecting the relevant option in the ");
            b.AddMarkupContent(59, "<b>Units</b> drop down box.");
        });
        builder.AddMarkupContent(60, "\n        ");
        AddLabel(builder, 61, Spacing, b => b.AddContent(64, "6. Next, choose which chart options you wish to view. Below is a list of available chart options and explanations:"));
        builder.AddMarkupContent(65, "\n        ");
        // The whole chart-option list is a single markup frame, so the diff treats it as one
        // string. Changing any item means editing this literal.
        builder.AddMarkupContent(66, "<ul><li><b>Live</b> The Live Particulate Concentration is the real-time measurement of particulate levels, recorded every 10 seconds.</li>\n            <li><b>STEL</b> The STEL represents the average particulate concentration over the most recent 15-minute period, calculated from the Live readings at each point in time.</li>\n            <li><b>TWA</b> The TWA is the average particulate concentration over the monitoring period, adjusted to an 8-hour reference. If the monitoring period is shorter than 8 hours, the remaining time is assumed to have zero exposure.</li>\n            <li><b>Measured Average</b> The Measured Average is the cumulative average of all Live particulate concentrations from the start of the monitoring session up to the current point in time.</li>\n            <li><b>Monitoring Period Average</b> The Monitoring Period Average is a fixed calculation of the average particulate concentration across the entire monitoring period, once the session has ended.</li>\n            <li><b>WEL Reference Point</b> Draws a line at the reference value entered for it.</li></ul>\n        ");
        AddLabel(builder, 67, Spacing, b =>
        {
            b.AddContent(70, "7. To view the chart click on the ");
            b.AddMarkupContent(71, "<b>Actions</b> button and select ");
            // AddIcon takes two numbers (72-73), so the text after the icon resumes at 74.
            AddIcon(b, 72, new Size24.DataHistogram());
            b.AddContent(74, " ");
            b.AddMarkupContent(75, "<b>View Chart</b>. The chart will then be displayed as shown below:");
        });
        builder.AddMarkupContent(76, "\n        <img src=\"_content/BreatheLite.Razor/img/DataAnalysisGraph.png\" alt=\"Data Analysis Graph\" style=\"max-width:700px; margin-bottom:10px;\">\n        ");
        // A null style skips the Style parameter, so 78 is never emitted and this label keeps
        // FluentLabel's default styling.
        AddLabel(builder, 77, null, b =>
        {
            b.AddContent(79, "Note: Once the chart has been displayed, there are some option buttons that are displayed in the top right-hand corner of the chart for additional functionality. These are explained in the ");
            b.AddMarkupContent(80, "<b>Chart Options</b> section further down.");
        });
    }

    /// <summary>
    /// Same step layout as the single-device card, within 85-154. Its step 5 points back to the
    /// chart-option list above rather than repeating it.
    /// </summary>
    private static void BuildAdvancedModeSection(RenderTreeBuilder builder)
    {
        // Header block 85-100, so the card's text starts at 101.
        AddHeader(builder, 85, new Size24.DataUsageSparkle(), "Advanced Data Analysis Mode");
        builder.AddMarkupContent(101, "\n        ");
        AddLabel(builder, 102, Spacing, b =>
        {
            b.AddContent(105, "If the normal data analysis view does not fit your needs, you can enable the ");
            b.AddMarkupContent(106, "<b>Advanced Data Analysis Mode</b> feature, in the app settings. Once enabled, the following screen will be displayed:");
        });
        builder.AddMarkupContent(107, "\n        <img src=\"_content/BreatheLite.Razor/img/AdvancedDataAnalysis.png\" alt=\"Advanced Data Analysis\" style=\"max-width:700px; margin-bottom:10px;\">\n        ");
        AddLabel(builder, 108, Spacing, b => b.AddContent(111, "In this mode, you can select multiple devices and a view data over a range of dates. To view the chart, please follow the steps below:"));
        builder.AddMarkupContent(112, "\n        ");
        AddLabel(builder, 113, Spacing, b =>
        {
            b.AddContent(116, "1. Select a device or multiple devices from the ");
            b.AddMarkupContent(117, "<b>Devices</b> drop down menu.");
        });
        builder.AddMarkupContent(118, "\n        ");
        AddLabel(builder, 119, Spacing, b =>
        {
            b.AddContent(122, "2. Next select the ");
            b.AddMarkupContent(123, "<b>Start Date</b> and ");
            b.AddMarkupContent(124, "<b>End Date</b> for the time period you wish to view. Note: the calendar does not prevent you from selecting a date range that the device does not have data for.");
        });
        builder.AddMarkupContent(125, "\n        ");
        AddLabel(builder, 126, Spacing, b =>
        {
            b.AddContent(129, "3. The next option is to choose which particle size, you wish to view: ");
            b.AddMarkupContent(130, "<b>PM1.0</b>, ");
            b.AddMarkupContent(131, "<b>PM2.5</b>, ");
            b.AddMarkupContent(132, "<b>PM4.25</b> or ");
            b.AddMarkupContent(133, "<b>PM10.0</b>.");
        });
        builder.AddMarkupContent(134, "\n        ");
        AddLabel(builder, 135, Spacing, b =>
        {
            b.AddContent(138, "4. Next, choose whether to view the data in ug/m3 or mg/m3 by selecting the relevant option in the ");
            b.AddMarkupContent(139, "<b>Units</b> drop down box.");
        });
        builder.AddMarkupContent(140, "\n        ");
        AddLabel(builder, 141, Spacing, b => b.AddContent(144, "5. Next, choose which chart options you wish to view. Please see the above section for the list of available chart options and explanations:"));
        builder.AddMarkupContent(145, "\n        ");
        AddLabel(builder, 146, Spacing, b =>
        {
            b.AddContent(149, "6. To view the chart click on the ");
            b.AddMarkupContent(150, "<b>Actions</b> button and select ");
            // Same Actions-button step as the single-device card, with the icon at 151-152 and the
            // text resuming at 153.
            AddIcon(b, 151, new Size24.DataHistogram());
            b.AddContent(153, " ");
            b.AddMarkupContent(154, "<b>View Chart</b>. The chart will then be displayed.");
        });
    }

    /// <summary>
    /// Lists the chart toolbar icons from left to right. Each row is a label holding an icon and
    /// its description, and each row plus the whitespace after it spans seven numbers; for example,
    /// the camera row uses 186-192.
    /// </summary>
    private static void BuildChartOptionsSection(RenderTreeBuilder builder)
    {
        AddHeader(builder, 159, new Size24.Options(), "Chart Options");
        builder.AddMarkupContent(175, "\n        ");
        AddLabel(builder, 176, Spacing, b => b.AddContent(179, "Once a chart has been displayed on the screen, there is a list of icons that are displayed in the top right-hand corner as shown below:"));
        builder.AddMarkupContent(180, "\n        <img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/PlotlyChartOptions.png\">\n        ");
        AddLabel(builder, 181, Spacing, b => b.AddContent(184, "Below is a explanation of each icon's functionality from left to right."));
        builder.AddMarkupContent(185, "\n        ");
        AddLabel(builder, 186, Spacing, b =>
        {
            // The icon shown here only illustrates the toolbar button; it is a FluentIcon and is
            // not linked to the chart.
            AddIcon(b, 189, new Size24.Camera());
            b.AddContent(191, " - Saves the current chart as a png file.");
        });
        builder.AddMarkupContent(192, "\n        ");
        AddLabel(builder, 193, Spacing, b =>
        {
            AddIcon(b, 196, new Size24.SearchSquare());
            b.AddContent(198, " - Allows you to zoom the chart, click and hold the left mouse button to zoom in on the chart.");
        });
        builder.AddMarkupContent(199, "\n        ");
        AddLabel(builder, 200, Spacing, b =>
        {
            AddIcon(b, 203, new Size24.ArrowMove());
            b.AddContent(205, "  - Allows you to pan around the chart, click and hold the left mouse button to pan.");
        });
        builder.AddMarkupContent(206, "\n        ");
        AddLabel(builder, 207, Spacing, b =>
        {
            AddIcon(b, 210, new Size24.SelectObject());
            b.AddContent(212, "  - Allows you to draw a box on the chart.");
        });
        builder.AddMarkupContent(213, "\n        ");
        AddLabel(builder, 214, Spacing, b =>
        {
            AddIcon(b, 217, new Size24.Lasso());
            b.AddContent(219, " - Allows you to draw a lasso on the chart.");
        });
        builder.AddMarkupContent(220, "\n        ");
        AddLabel(builder, 221, Spacing, b =>
        {
            AddIcon(b, 224, new Size24.AddSquare());
            b.AddContent(226, "  - When clicked, the chart will zoom in.");
        });
        builder.AddMarkupContent(227, "\n        ");
        AddLabel(builder, 228, Spacing, b =>
        {
            AddIcon(b, 231, new Size24.SubtractSquare());
            b.AddContent(233, " - When clicked, the chart will zoom out.");
        });
        builder.AddMarkupContent(234, "\n        ");
        AddLabel(builder, 235, Spacing, b =>
        {
            AddIcon(b, 238, new Size24.ArrowExpand());
            b.AddContent(240, " - Autoscale's the chart.");
        });
        builder.AddMarkupContent(241, "\n        ");
        AddLabel(builder, 242, Spacing, b =>
        {
            AddIcon(b, 245, new Size24.Home());
            b.AddContent(247, " - Resets the chart axes.");
        });
    }

    /// <summary>
    /// Delimited-file export steps within 252-332. They repeat the single-device selection steps
    /// and end with the export action and the output folders.
    /// </summary>
    private static void BuildDelimitedExportSection(RenderTreeBuilder builder)
    {
        AddHeader(builder, 252, new Size24.Notepad(), "Export Data to a Delimited File");
        builder.AddMarkupContent(268, "\n        ");
        AddLabel(builder, 269, Spacing, b => b.AddContent(272, "To export the data from BreatheLITE into a delimited file format for use with apps such as Excel, please follow the steps below:"));
        builder.AddMarkupContent(273, "\n        ");
        AddLabel(builder, 274, Spacing, b =>
        {
            b.AddContent(277, "1. Navigate to the ");
            b.AddMarkupContent(278, "<b>Data Analysis</b> tab.");
        });
        builder.AddMarkupContent(279, "\n        ");
        AddLabel(builder, 280, Spacing, b =>
        {
            b.AddContent(283, "2. Next from the ");
            b.AddMarkupContent(284, "<b>Devices</b> drop down menu, select the device that you wish to export data for.");
        });
        builder.AddMarkupContent(285, "\n        ");
        AddLabel(builder, 286, Spacing, b =>
        {
            b.AddContent(289, "3. Once the device has been selected, the next step is to choose date. To do this, click on the ");
            b.AddMarkupContent(290, "<b>Date</b> drop down menu and select the desired date. Note: the calendar only displays dates for which data is available.");
        });
        builder.AddMarkupContent(291, "\n        ");
        AddLabel(builder, 292, Spacing, b =>
        {
            b.AddContent(295, "4. The next option is to choose which particle size, you wish to view: ");
            b.AddMarkupContent(296, "<b>PM1.0</b>, ");
            b.AddMarkupContent(297, "<b>PM2.5</b>, ");
            b.AddMarkupContent(298, "<b>PM4.25</b> or ");
            b.AddMarkupContent(299, "<b>PM10.0</b>.");
        });
        builder.AddMarkupContent(300, "\n        ");
        AddLabel(builder, 301, Spacing, b =>
        {
            b.AddContent(304, "5. Next, choose whether to view the data in ug/m3 or mg/m3 by selecting the relevant option in the ");
            b.AddMarkupContent(305, "<b>Units</b> drop down box.");
        });
        builder.AddMarkupContent(306, "\n        ");
        AddLabel(builder, 307, Spacing, b =>
        {
            b.AddContent(310, "6. To finish exporting the data click on the ");
            b.AddMarkupContent(311, "<b>Actions</b> button and select ");
            AddIcon(b, 312, new Size24.DocumentTable());
            b.AddContent(314, " ");
            b.AddMarkupContent(315, "<b>Export to Delimited File</b> button as shown below:");
        });
        builder.AddMarkupContent(316, "\n        ");
        AddLabel(builder, 317, Spacing, b => b.AddContent(320, "The data will then be exported into the following directories and the file will also be displayed on the screen."));
        builder.AddMarkupContent(321, "\n        ");
        // Each folder path goes through AddMarkupContent so the platform name renders in bold. The
        // doubled backslashes are C# escapes, so each path shows single backslashes.
        AddLabel(builder, 322, Spacing, b =>
        {
            b.AddContent(325, "- ");
            b.AddMarkupContent(326, "<b>Windows</b> - C:\\ProgramData\\BreatheLite\\Data");
        });
        builder.AddMarkupContent(327, "\n        ");
        AddLabel(builder, 328, Spacing, b =>
        {
            b.AddContent(331, "- ");
            b.AddMarkupContent(332, "<b>Mac</b> - $UserDirectory\\.BreatheLite\\Data");
        });
    }

    /// <summary>
    /// Follows the delimited export section step for step within 337-417, with different header and
    /// introduction text.
    /// </summary>
    private static void BuildExcelExportSection(RenderTreeBuilder builder)
    {
        // The header uses the same DocumentTable icon that the delimited section uses in its
        // Actions step.
        AddHeader(builder, 337, new Size24.DocumentTable(), "Export Data to Excel");
        builder.AddMarkupContent(353, "\n        ");
        AddLabel(builder, 354, Spacing, b => b.AddContent(357, "To export the data from BreatheLITE into a Microsoft Excel file, please follow the steps below:"));
        builder.AddMarkupContent(358, "\n        ");
        AddLabel(builder, 359, Spacing, b =>
        {
            b.AddContent(362, "1. Navigate to the ");
            b.AddMarkupContent(363, "<b>Data Analysis</b> tab.");
        });
        builder.AddMarkupContent(364, "\n        ");
        AddLabel(builder, 365, Spacing, b =>
        {
            b.AddContent(368, "2. Next from the ");
            b.AddMarkupContent(369, "<b>Devices</b> drop down menu, select the device that you wish to export data for.");
        });
        builder.AddMarkupContent(370, "\n        ");
        AddLabel(builder, 371, Spacing, b =>
        {
            b.AddContent(374, "3. Once the device has been selected, the next step is to choose date. To do this, click on the ");
            b.AddMarkupContent(375, "<b>Date</b> drop down menu and select the desired date. Note: the calendar only displays dates for which data is available.");
        });
        builder.AddMarkupContent(376, "\n        ");
        AddLabel(builder, 377, Spacing, b =>
        {
            b.AddContent(380, "4. The next option is to choose which particle size, you wish to view: ");
            b.AddMarkupContent(381, "<b>PM1.0</b>, ");
            b.AddMarkupContent(382, "<b>PM2.5</b>, ");
            b.AddMarkupContent(383, "<b>PM4.25</b> or ");
            b.AddMarkupContent(384, "<b>PM10.0</b>.");
        });
        builder.AddMarkupContent(385, "\n        ");
        AddLabel(builder, 386, Spacing, b =>
        {
            b.AddContent(389, "5. Next, choose whether to view the data in ug/m3 or mg/m3 by selecting the relevant option in the ");
            b.AddMarkupContent(390, "<b>Units</b> drop down box.");
        });
        builder.AddMarkupContent(391, "\n        ");
        AddLabel(builder, 392, Spacing, b =>
        {
            b.AddContent(395, "6. To finish exporting the data click on the ");
            b.AddMarkupContent(396, "<b>Actions</b> button and select ");
            AddIcon(b, 397, new Size24.DocumentTable());
            b.AddContent(399, " ");
            b.AddMarkupContent(400, "<b>Export to Delimited File</b> button as shown below:");
        });
        builder.AddMarkupContent(401, "\n        ");
        AddLabel(builder, 402, Spacing, b => b.AddContent(405, "The data will then be exported into the following directories and the file will also be displayed on the screen."));
        builder.AddMarkupContent(406, "\n        ");
        AddLabel(builder, 407, Spacing, b =>
        {
            b.AddContent(410, "- ");
            b.AddMarkupContent(411, "<b>Windows</b> - C:\\ProgramData\\BreatheLite\\Data");
        });
        builder.AddMarkupContent(412, "\n        ");
        AddLabel(builder, 413, Spacing, b =>
        {
            b.AddContent(416, "- ");
            b.AddMarkupContent(417, "<b>Mac</b> - $UserDirectory\\.BreatheLite\\Data");
        });
    }

    /// <summary>
    /// Ends the page with two screenshots. Its block runs from 422 to 453, the highest number in
    /// the tree. The final markup has no trailing whitespace because nothing follows it in the
    /// card.
    /// </summary>
    private static void BuildVideoSection(RenderTreeBuilder builder)
    {
        AddHeader(builder, 422, new Size24.VideoPlayPause(), "Viewing a Video");
        builder.AddMarkupContent(438, "\n        ");
        AddLabel(builder, 439, Spacing, b => b.AddContent(442, "To view a video using the Data Analysis component, please select a device and view the data as described in the sections above."));
        builder.AddMarkupContent(443, "\n        ");
        AddLabel(builder, 444, Spacing, b => b.AddContent(447, "Once the chart has been displayed, if a video is found, a green play icon will appear on the chart as shown below:"));
        builder.AddMarkupContent(448, "\n        <img src=\"_content/BreatheLite.Razor/img/DataAnalysisGraph.png\" alt=\"Data Analysis Graph with Video\" style=\"margin-top:10px; max-width: 700px;\">\n        ");
        // The style is a literal that differs from Spacing only by a space, so it gives the same
        // 10px bottom margin.
        AddLabel(builder, 449, "margin-bottom:10px;", b => b.AddContent(452, "To view the video, click on the green play icon and the video will be displayed as shown below:"));
        builder.AddMarkupContent(453, "\n        <img src=\"_content/BreatheLite.Razor/img/PlayingVideo.png\" alt=\"Playing Video\" style=\"margin-top:10px; max-width: 700px;\">");
    }

    /// <summary>
    /// Wraps one section in a FluentCard with 20px below it, using sequence through sequence+2. The
    /// content delegate becomes the card's ChildContent, so the section method runs when the card
    /// renders its body, against the card's builder rather than this one.
    /// </summary>
    private static void AddCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenComponent<FluentCard>(sequence);
        builder.AddComponentParameter(sequence + 1, "Style", "margin-bottom:20px;");
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Builds a horizontal row with an icon and a bold title, then adds a full-width divider as a
    /// sibling after the row, not inside it. It uses sequence through sequence+15, so callers
    /// resume at sequence+16.
    /// </summary>
    private static void AddHeader<TIcon>(RenderTreeBuilder builder, int sequence, TIcon icon, string title) where TIcon : Icon, new()
    {
        builder.OpenComponent<FluentStack>(sequence);
        builder.AddComponentParameter(sequence + 1, "Orientation", Orientation.Horizontal);
        // The lambda captures sequence, icon and title and reads them when FluentStack renders the
        // row, after AddHeader has returned. AddIcon uses sequence+3 and +4, so the row resumes at
        // +5.
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(row =>
        {
            AddIcon(row, sequence + 3, icon);
            row.AddMarkupContent(sequence + 5, "\n            ");
            row.OpenComponent<FluentLabel>(sequence + 6);
            row.AddComponentParameter(sequence + 7, "Style", Spacing);
            row.AddComponentParameter(sequence + 8, "Typo", Typography.Subject);
            row.AddComponentParameter(sequence + 9, "Weight", FontWeight.Bold);
            // The title goes through AddContent, so any markup characters in it are shown as text
            // rather than parsed.
            row.AddAttribute(sequence + 10, "ChildContent", (RenderFragment)(text => text.AddContent(sequence + 11, title)));
            row.CloseComponent();
        }));
        builder.CloseComponent();
        // This whitespace and the divider are emitted in the caller's builder after the stack
        // closes, which is why they follow the numbers used inside the row lambda.
        builder.AddMarkupContent(sequence + 12, "\n        ");
        builder.OpenComponent<FluentDivider>(sequence + 13);
        builder.AddComponentParameter(sequence + 14, "Style", "width: 100%; margin-bottom: 10px;");
        // The presentation role marks the divider as decorative for assistive technology.
        builder.AddComponentParameter(sequence + 15, "Role", (DividerRole?)DividerRole.Presentation);
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens a FluentLabel whose body is the given fragment, reserving sequence through sequence+2
    /// whether or not a style is passed. With a null style, sequence+1 is simply never emitted.
    /// </summary>
    private static void AddLabel(RenderTreeBuilder builder, int sequence, string? style, RenderFragment content)
    {
        builder.OpenComponent<FluentLabel>(sequence);
        if (style != null)
        {
            // Only a non-null style is set, so FluentLabel's default Style applies otherwise
            // rather than being overwritten with null.
            builder.AddComponentParameter(sequence + 1, "Style", style);
        }
        builder.AddAttribute(sequence + 2, "ChildContent", content);
        builder.CloseComponent();
    }

    /// <summary>
    /// Opens FluentIcon closed over the concrete icon type and passes the given instance as its
    /// Value. It uses sequence and sequence+1, so callers continue at sequence+2.
    /// </summary>
    private static void AddIcon<TIcon>(RenderTreeBuilder builder, int sequence, TIcon icon) where TIcon : Icon, new()
    {
        builder.OpenComponent<FluentIcon<TIcon>>(sequence);
        builder.AddComponentParameter(sequence + 1, "Value", icon);
        builder.CloseComponent();
    }
}

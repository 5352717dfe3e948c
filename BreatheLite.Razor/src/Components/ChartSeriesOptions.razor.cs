/*
 * Renders a panel of labelled checkboxes, each with an info icon and tooltip, that picks which
 * chart series to show, plus a number field for a reference value while the WEL option is on. A
 * checkbox change goes through OnCheckboxChanged into one of six private flags, and UpdateOptions
 * then rebuilds the public Options list from all six flags. OnInitialized turns on Live, STEL and
 * TWA before the first render, so Options starts with those three entries. The render tree is
 * built by hand, with each option row placed in its own region.
 */
using BreatheLite.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using InfoIcon = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size16.Info;

namespace BreatheLite.Razor.Components
{
    public class ChartSeriesOptions : ComponentBase
    {
        private const string RowStyle = "width: 100%; margin-bottom: 20px;";

        /// <summary>
        /// The list is cleared and refilled in place, so a caller holding this reference sees each
        /// change. Its order follows the flag checks in UpdateOptions, not the order of the clicks.
        /// </summary>
        public List<ChartOptions> Options { get; private set; } = new();

        private bool live;
        private bool stel;
        private bool twa;
        private bool measuredAverage;
        private bool monitoringPeriodAverage;
        private bool wel;

        /// <summary>
        /// Written only by the number field's ValueChanged callback. Unchecking WEL just drops the
        /// field from the tree, so the last value entered is kept.
        /// </summary>
        public float WelReferencePoint { get; private set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentLabel>(0);
            builder.AddComponentParameter(1, "Typo", Typography.Body);
            builder.AddComponentParameter(2, "Style", "margin-bottom: 20px;");
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Display Options")));
            builder.CloseComponent();

            // Each row gets its own sequence number (4 to 9) as a region, so BuildOptionRow can
            // restart its numbering at 0 for every row without the rows clashing.
            BuildOptionRow(builder, 4, "live", "Live", live, ChartOptions.Live,
                "<b>Live</b><br>The Live Particulate Concentration is the real-time measurement of particulate levels, recorded every 10 seconds.");
            BuildOptionRow(builder, 5, "stel", "STEL", stel, ChartOptions.Stel,
                "<b>STEL (Short-Term Exposure Level)</b><br>The STEL represents the average particulate concentration over the most recent 15-minute period, calculated from the Live readings at each point in time.");
            BuildOptionRow(builder, 6, "twa", "TWA", twa, ChartOptions.Twa,
                "<b>TWA (Time-Weighted Average)</b><br>The TWA is the average particulate concentration over the monitoring period, adjusted to an 8-hour reference. If the monitoring period is shorter than 8 hours, the remaining time is assumed to have zero exposure.");
            BuildOptionRow(builder, 7, "measuredAverage", "Measured Average", measuredAverage, ChartOptions.MeasuredAverage,
                "<b>Measured Average</b><br>The Measured Average is the cumulative average of all Live particulate concentrations from the start of the monitoring session up to the current point in time.");
            BuildOptionRow(builder, 8, "monitoringPeriodAverage", "Monitoring Period Average", monitoringPeriodAverage, ChartOptions.MonitoringPeriodAverage,
                "<b>Monitoring Period Average</b><br>The Monitoring Period Average is a fixed calculation of the average particulate concentration across the entire monitoring period, once the session has ended.");
            BuildOptionRow(builder, 9, "wel", "WEL Reference Point", wel, ChartOptions.Wel,
                "WEL Reference Point");

            // Toggling WEL re-renders the panel because callbacks created with this component as
            // receiver trigger StateHasChanged after they run, which adds or removes this field.
            if (wel)
            {
                builder.OpenComponent<FluentNumberField<float>>(10);
                builder.AddComponentParameter(11, "Min", "0");
                builder.AddComponentParameter(12, "Style", RowStyle);
                builder.AddComponentParameter(13, "Value", WelReferencePoint);
                // Two-way binding written by hand: ValueChanged stores the new value, and
                // ValueExpression gives the field an expression that points at the same property.
                builder.AddComponentParameter(14, "ValueChanged", EventCallback.Factory.Create<float>(this, (Action<float>)(value => WelReferencePoint = value)));
                builder.AddComponentParameter(15, "ValueExpression", (Expression<Func<float>>)(() => WelReferencePoint));
                builder.CloseComponent();
            }
        }

        private void BuildOptionRow(RenderTreeBuilder builder, int region, string name, string label, bool isChecked, ChartOptions option, string tooltip)
        {
            // The tooltip's Anchor matches the icon's Id, so name must differ between rows or two
            // tooltips would attach to the same icon.
            var iconId = $"{name}InfoIcon";

            builder.OpenRegion(region);

            builder.OpenComponent<FluentStack>(0);
            builder.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            // The lambda captures isChecked, label and option from the current render, so each
            // render passes fresh values.
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<FluentCheckbox>(0);
                row.AddComponentParameter(1, "Id", $"{name}Checkbox");
                row.AddComponentParameter(2, "Style", RowStyle);
                row.AddComponentParameter(3, "Label", label);
                row.AddComponentParameter(4, "Value", isChecked);
                // Ticking the STEL box, for example, calls OnCheckboxChanged(true,
                // ChartOptions.Stel).
                row.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, (Action<bool>)(value => OnCheckboxChanged(value, option))));
                row.CloseComponent();

                row.OpenComponent<FluentIcon<InfoIcon>>(6);
                row.AddComponentParameter(7, "Id", iconId);
                row.AddComponentParameter(8, "Value", new InfoIcon());
                row.AddComponentParameter(9, "Color", (Color?)Color.FillInverse);
                row.CloseComponent();

                row.OpenComponent<FluentTooltip>(10);
                row.AddComponentParameter(11, "MaxWidth", "300px");
                row.AddComponentParameter(12, "Anchor", iconId);
                row.AddComponentParameter(13, "HideTooltipOnCursorLeave", (bool?)true);
                row.AddComponentParameter(14, "Position", (TooltipPosition?)TooltipPosition.End);
                // AddMarkupContent renders the string as HTML, which is why the tooltips' bold and
                // line-break tags take effect.
                row.AddComponentParameter(15, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, tooltip)));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.CloseRegion();
        }

        /// <summary>
        /// Only the three flags change here. UpdateOptions must still run so that Options matches
        /// them before the first render.
        /// </summary>
        protected override void OnInitialized()
        {
            live = true;
            stel = true;
            twa = true;
            UpdateOptions();
        }

        /// <summary>
        /// An option value with no matching case changes no flag, but Options is still rebuilt.
        /// </summary>
        private void OnCheckboxChanged(bool isChecked, ChartOptions option)
        {
            switch (option)
            {
                case ChartOptions.Live:
                    live = isChecked;
                    break;
                case ChartOptions.Stel:
                    stel = isChecked;
                    break;
                case ChartOptions.Twa:
                    twa = isChecked;
                    break;
                case ChartOptions.MeasuredAverage:
                    measuredAverage = isChecked;
                    break;
                case ChartOptions.MonitoringPeriodAverage:
                    monitoringPeriodAverage = isChecked;
                    break;
                case ChartOptions.Wel:
                    wel = isChecked;
                    break;            }

            UpdateOptions();
        }

        /// <summary>
        /// Example: with only live and wel set, Options becomes [Live, Wel], even if WEL was ticked
        /// first.
        /// </summary>
        private void UpdateOptions()
        {
            Options.Clear();

            if (live) { Options.Add(ChartOptions.Live); }
            if (stel) { Options.Add(ChartOptions.Stel); }
            if (twa) { Options.Add(ChartOptions.Twa); }
            if (measuredAverage) { Options.Add(ChartOptions.MeasuredAverage); }
            if (monitoringPeriodAverage) { Options.Add(ChartOptions.MonitoringPeriodAverage); }
            if (wel) { Options.Add(ChartOptions.Wel); }

            // Debug.WriteLine only runs in builds that define DEBUG, so this loop writes nothing
            // in other builds.
            foreach (var option in Options)
            {
                System.Diagnostics.Debug.WriteLine($"Option selected: {option}");
            }
        }
    }
}

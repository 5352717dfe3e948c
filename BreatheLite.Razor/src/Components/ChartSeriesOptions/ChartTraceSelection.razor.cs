using BreatheLite.Core;
using Microsoft.AspNetCore.Components;
using Plotly.Blazor.Traces;
using BreatheLite.Razor.Services;

namespace BreatheLite.Razor.Components.ChartSeriesOptions;

/// <summary>
/// Selects which series are displayed on the main chart
/// viewing area.
/// 
/// Toggle the visibility of individual series from the ChartTraceService
/// which by default, enables "Main_P1" and disables the rest based upon
/// the cutpoints and index named values. 
///
/// The register is filled by default from the ChartTraceService
/// 
/// To change the System.Drawing.Color of series, place the reference code in the .css file.
/// </summary>
public partial class ChartTraceSelection
{
    /// <summary>
    /// Gets or a sets the ChartTraceService instance.
    /// </summary>
    [Inject]
    public ChartTraceService service { get; set; } = default!;

    /// <summary>
    /// Gets or sets the active trace register.
    /// </summary>
    private IReadOnlyList<ActiveTrace> Register = new List<ActiveTrace>();

    /// <summary>
    /// Loads the active trace register from the service.
    /// </summary>
    protected override void OnInitialized()
    {
        // Assigned only here, so a register the service hands out after initialization is not seen
        // by this component.
        Register = service.GetActiveTraceRegister();
    }
}

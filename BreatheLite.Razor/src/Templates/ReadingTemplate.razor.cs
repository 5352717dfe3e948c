/*
 * Component parameters for showing one labelled reading with an optional icon and a display
 * colour.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Templates;

public partial class ReadingTemplate : ComponentBase
{
    [Parameter] public Icon? Icon { get; set; }

    [Parameter] public string Header { get; set; } = string.Empty;

    [Parameter] public string Reading { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to black when no colour is passed.
    /// </summary>
    [Parameter] public string Colour { get; set; } = "#000000";
}

/*
 * Blazor component that wraps a Fluent UI icon, with its CSS class, color and click callback
 * supplied by the parent as parameters.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Components.FluentIcons;

public partial class FluentIcon : ComponentBase
{
    [Parameter]
    public bool Display { get; set; }

    [Parameter]
    public string? CssClass { get; set; }

    [Parameter]
    public Icon? Icon {  get; set; }

    [Parameter]
    public Color? Color { get; set; }

    [Parameter]
    public EventCallback<FluentIcon> OnClick { get; set; }

    protected override void OnInitialized()
    {
        if (Display is false)
        {
            // With a null CssClass this yields " hidden", because string concatenation treats null
            // as empty.
            CssClass = CssClass + " " + "hidden";
        }
        base.OnInitialized();
    }
}

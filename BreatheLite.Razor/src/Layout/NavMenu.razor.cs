/*
 * Code-behind for the navigation menu, holding an expanded flag that starts false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace BreatheLite.Razor.Layout
{
    public partial class NavMenu : ComponentBase
    {
        private bool expanded = false;
    }
}

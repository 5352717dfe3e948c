using Microsoft.AspNetCore.Components;

namespace BreatheLite.Razor.Help
{
    public partial class HelpTroubleshooting : ComponentBase
    {
    }
}

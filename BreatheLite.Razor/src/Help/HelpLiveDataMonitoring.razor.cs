using Microsoft.AspNetCore.Components;

namespace BreatheLite.Razor.Help
{
    public partial class HelpLiveDataMonitoring : ComponentBase
    {
    }
}

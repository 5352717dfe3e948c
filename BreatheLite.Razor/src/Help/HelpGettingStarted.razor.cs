/*
 * Help component whose two private handlers change the shown help topic by passing a topic key to
 * a delegate supplied by an enclosing component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace BreatheLite.Razor.Help
{
    public partial class HelpGettingStarted : ComponentBase
    {
        /// <summary>
        /// Stays null when no ancestor cascades a matching delegate, and the handlers then do
        /// nothing.
        /// </summary>
        [CascadingParameter] public Func<string, Task>? SelectHelpTopic { get; set; }

        private void GoToComplianceCheck()
        {
            SelectHelpTopic?.Invoke("deviceMaintenance");
        }

        private void GoToDeviceManagement()
        {
            SelectHelpTopic?.Invoke("deviceManagement");
        }
    }
}

/*
 * Settings dialog component that receives the enclosing MainLayout through a cascading parameter.
 */
using Microsoft.AspNetCore.Components;
using BreatheLite.Razor.Layout;

namespace BreatheLite.Razor.Components.SettingsDialogs;
public partial class MQTTBrokerConnectionSettings : ComponentBase
{
    [CascadingParameter]
    protected MainLayout? MainLayout { get; set; }
}

using Microsoft.AspNetCore.Components;

namespace BreatheLite.Razor.Templates;

public partial class EmptyDeviceTemplate : ComponentBase;

/*
 * Declares the ReportGenerator component type, which derives from ComponentBase with an empty
 * body, so its behaviour here is only what ComponentBase provides; the CA1515 suppression lets it
 * stay public.
 */
using Microsoft.AspNetCore.Components;
using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using BreatheLite.Razor.ViewModels;
using BreatheLite.Core.Services;
using BreatheLite.Razor.Helpers;
using Jalmebex.Particulates.Extensions;
using Easy.MessageHub;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Components;

#pragma warning disable CA1515 // Consider making public types internal
public class ReportGenerator : ComponentBase
{
}
#pragma warning restore CA1515 // Consider making public types internal

/*
 * Shows devices due for compliance in a dialog: on initialization it loads them from the injected
 * device service, sorts and counts them, and pages them six at a time. Closing goes through the
 * cascaded dialog.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Dialogs;

public partial class ComplianceScheduleDialog : ComponentBase, IDialogContentComponent<string>
{
    [Parameter] public string? Content { get; set; }

    [CascadingParameter] public FluentDialog? Dialog { get; set; }

    private IQueryable<XdOneDevice> dueDevices = Enumerable.Empty<XdOneDevice>().AsQueryable();
    private int dueCount = 0;
    private PaginationState pagination = new() { ItemsPerPage = 6 };

    [Inject] private IDeviceService deviceService { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        // Ascending order lists devices with the smallest compliance countdown first.
        dueDevices = deviceService.DueDevices.OrderBy(d => d.GetComplianceCountdown()).AsQueryable();
        dueCount = dueDevices.Count();
    }

    private async Task CloseDialogAsync()
    {
        // Requires a cascaded Dialog from the dialog host.
        await Dialog!.CloseAsync();
    }
}

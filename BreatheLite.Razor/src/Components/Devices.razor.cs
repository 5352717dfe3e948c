/*
 * Connects the devices component to the message hub when it initializes. Error messages that carry
 * a list of strings become one error toast per string, and each plain message triggers a
 * re-render. The subscription tokens returned by the hub are kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Easy.MessageHub;
using BreatheLite.Core.Services;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using Microsoft.FluentUI.AspNetCore.Components;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Razor.Components;

public partial class Devices
{
    private Guid _messageHubErrorsSubscription;
    private Guid _messageHubRefreshSubscription;
    private FluentHorizontalScroll? _horizontalScroll;

    [Inject]
    private ILogger<Devices> logger { get; set; } = null!;

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private IToastService toastService { get; set; } = null!;

    [Inject]
    private IDialogService dialogService { get; set; } = null!;

    [Inject]
    private IFirmwareUpdateService firmwareUpdateService { get; set; } = null!;

    [Inject]
    private IAppSettingsService appSettingsService { get; set; } = null!;

    [Inject]
    private IDeviceService deviceService { get; set; } = null!;
    [Inject]
    private IDeviceService deviceEventService { get; set; } = null!;

    protected override void OnInitialized()
    {
        // The hub delivers by message type, so only publications of Message<IReadOnlyList<string>>
        // reach DisplayErrors.
        _messageHubErrorsSubscription = messageHub.Subscribe<Message<IReadOnlyList<string>>>(p => DisplayErrors(p));
        _messageHubRefreshSubscription = messageHub.Subscribe<BreatheLite.Core.Models.Message>(async p => await RefreshAsync());
    }

    private async Task RefreshAsync()
    {
        // Routes StateHasChanged through InvokeAsync because hub callbacks can arrive outside the
        // renderer's context.
        await InvokeAsync(StateHasChanged);
    }

    private void DisplayErrors(Message<IReadOnlyList<string>> message)
    {
        try
        {
            // Messages of any other type are ignored. A null Data list throws here and is handled
            // by the catch below.
            if (message.MessageType == MessageType.Error)
            {
                foreach (var error in message.Data)
                {
                    toastService.ShowError(error);
                }
            }
        }
        catch (Exception ex)
        {
            // A failure is logged and also shown to the user as a single toast with the exception
            // message.
            logger.LogError(ex, "Index.DisplayErrors");
            toastService.ShowError($"An error has occurred: {ex.Message}");
        }
    }
}

/*
 * Sets up the app shell. On initialization it subscribes to the message hub and removes old
 * notifications, and it re-renders whenever a Notifications message arrives. Settings and
 * notifications open as right-aligned panels through the dialog service, and both get the same
 * AppSettings instance as content. Confirming the notifications panel clears all notifications and
 * publishes a Notifications message, which also reaches this layout's own handler. Dispose drops
 * the hub subscription taken at startup.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Services;
using BreatheLite.Razor.Dialogs;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Razor.Layout;

public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject]
    private EmbeddedHttpServer embeddedHttpServer { get; set; } = null!;

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    /// <summary>
    /// A single AppSettings instance, created with the layout and passed as content to both panels.
    /// </summary>
    private readonly AppSettings appSettings = new();

    /// <summary>
    /// Holds the most recently opened panel, and each open call overwrites it.
    /// </summary>
    private IDialogReference? _dialog;
    /// <summary>
    /// Token returned by Subscribe, which Dispose needs to remove the handler.
    /// </summary>
    private Guid messageHubSubscription;

    protected override async Task OnInitializedAsync()
    {
        messageHubSubscription = messageHub.Subscribe<Message>(async (p) => await HandleMessage(p));

        await appNotificationService.RemoveOldNotificationsAsync();
    }

    private async Task OpenAppSettingsAsync()
    {
        DialogParameters<AppSettings> dialogParameters = new DialogParameters<AppSettings>();
        dialogParameters.Content = this.appSettings;
        dialogParameters.Alignment = HorizontalAlignment.Right;
        dialogParameters.Title = "Settings";
        dialogParameters.PrimaryAction = string.Empty;
        dialogParameters.SecondaryAction = string.Empty;
        _dialog = await DialogService.ShowPanelAsync<AppSettingsDialog>(this.appSettings, dialogParameters);
        DialogResult result = await _dialog.Result;
        CloseSettingsPanel(result);
    }
    private async Task OpenNotificationsAsync()
    {
        DialogParameters<AppSettings> dialogParameters = new DialogParameters<AppSettings>();
        dialogParameters.Content = this.appSettings;
        dialogParameters.Alignment = HorizontalAlignment.Right;
        dialogParameters.Title = "Notifications";
        // Only the primary action has a label, and confirming it with a result that is not
        // cancelled triggers the clear below.
        dialogParameters.PrimaryAction = "Clear All";
        dialogParameters.SecondaryAction = string.Empty;
        _dialog = await DialogService.ShowPanelAsync<NotificationDialog>(this.appSettings, dialogParameters);
        DialogResult result = await _dialog.Result;

        if (!result.Cancelled)
        {
            await CleanAllNotificationsAsync();
        }
        CloseSettingsPanel(result);
    }
    private static void CloseSettingsPanel(DialogResult result)
    {
        if (result.Cancelled)
        {
        }
        else if (result.Data != null)
        {
        }
    }

    private async Task HandleMessage(Message message)
    {
        if (message.MessageType == MessageType.Notifications)
        {
            // The hub may invoke this off the renderer's context, so InvokeAsync runs
            // StateHasChanged on the component's dispatcher.
            await InvokeAsync(() => StateHasChanged());
        }
    }

    private async Task CleanAllNotificationsAsync()
    {
        await appNotificationService.ClearAllNotificationsAsync();

        messageHub.Publish(new Message(MessageType.Notifications));
    }

    public void Dispose()
    {
        // Removes the handler registered in OnInitializedAsync, so the hub stops calling into this
        // disposed component.
        messageHub.Unsubscribe(messageHubSubscription);
    }
}

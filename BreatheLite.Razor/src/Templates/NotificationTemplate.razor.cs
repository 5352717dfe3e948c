/*
 * Code-behind for one notification entry. It maps the notification's type to a Fluent UI colour
 * and icon. When clicked, it marks the notification as read through the injected notification
 * service and then publishes a Notifications message on the injected message hub.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using ColorIcons = Microsoft.FluentUI.AspNetCore.Components.Icons.Color;
using RegularIcons = Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace BreatheLite.Razor.Templates;

public partial class NotificationTemplate
{
    [Parameter]
    public AppNotification Notification { get; set; } = null!;

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = null!;

    private Color GetNotificationColor(NotificationType type)
    {
        // Any type not listed falls back to the Warning colour.
        return type switch
        {
            NotificationType.Info => Color.Info,
            NotificationType.Success => Color.Success,
            NotificationType.Warning => Color.Warning,
            NotificationType.Error => Color.Error,
            _ => Color.Warning
        };
    }

    private Icon GetNotificationIcon(NotificationType type)
    {
        // Success, Warning and Error use coloured icons, while Info uses a regular one. Any type
        // not listed gets the regular Info icon.
        return type switch
        {
            NotificationType.Info => new RegularIcons.Size20.Info(),
            NotificationType.Success => new ColorIcons.Size20.CheckmarkCircle(),
            NotificationType.Warning => new ColorIcons.Size20.Warning(),
            NotificationType.Error => new ColorIcons.Size20.DismissCircle(),
            _ => new RegularIcons.Size20.Info()
        };
    }

    private async Task HandleNotificationClick()
    {
        // This is awaited before publishing, so the message goes out only after marking as read
        // completes. If marking throws, nothing is published.
        await appNotificationService.MarkAsReadAsync(Notification);

        messageHub.Publish(new Message(MessageType.Notifications));
    }
}

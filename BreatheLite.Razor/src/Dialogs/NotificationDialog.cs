/*
 * Shows the app's cached notifications in a dialog body, newest first, or a placeholder label when
 * the cache is null or empty. When initialized, the component subscribes to a message hub. A
 * Notifications message triggers a re-render, so the list is rebuilt from the service's current
 * cache. Dispose uses the stored token to remove the subscription.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Razor.Dialogs;

public class NotificationDialog : ComponentBase, IDialogContentComponent<AppSettings>, IDisposable
{
    /// <summary>
    /// Token returned by Subscribe in OnInitialized; Dispose passes it back so the hub stops
    /// calling into this component.
    /// </summary>
    private Guid messageHubSubscription;

    [Parameter]
    public AppSettings Content { get; set; } = default!;

    [Inject]
    private IMessageHub messageHub { get; set; } = default!;

    [Inject]
    private IAppNotificationService appNotificationService { get; set; } = default!;

    [Inject]
    private IToastService toastService { get; set; } = default!;

    [Inject]
    private ILogger<NotificationDialog> logger { get; set; } = default!;
    
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogBody>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenComponent<FluentStack>(2);
            body.AddComponentParameter(3, "Orientation", Orientation.Vertical);
            body.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                // The null-conditional makes a null cache compare as false, so null takes the
                // placeholder branch just like an empty cache.
                if (appNotificationService.NotificationCache?.Count > 0)
                {
                    foreach (var notification in appNotificationService.NotificationCache.OrderByDescending(n => n.Timestamp))
                    {
                        // Every loop item reuses sequence numbers 5 and 6, which the render tree
                        // builder allows for repeated content.
                        stack.OpenComponent<BreatheLite.Razor.Templates.NotificationTemplate>(5);
                        stack.AddComponentParameter(6, "Notification", notification);
                        stack.CloseComponent();
                    }
                }
                else
                {
                    stack.OpenComponent<FluentLabel>(7);
                    stack.AddAttribute(8, "ChildContent", (RenderFragment)(label => label.AddContent(9, "No notifications available.")));
                    stack.CloseComponent();
                }
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The handler can run outside the renderer's context, which is why HandleMessage
        // re-renders through InvokeAsync.
        messageHubSubscription = messageHub.Subscribe<Message>(async p =>
            await HandleMessage(p));
    }

    private MessageIntent ConvertNotificationTypeToIntent(NotificationType type)
    {
        // Maps by underlying numeric value, not by member name.
        return (MessageIntent)type;
    }

    private async Task HandleNotificationClick(AppNotification notification)
    {
        // The item is marked read before the re-render, so the redrawn list reflects it.
        await appNotificationService.MarkAsReadAsync(notification);
        await InvokeAsync(StateHasChanged);
    }

    private async Task HandleMessage(Message message)
    {
        switch (message.MessageType)
        {
            case MessageType.Notifications:
                await InvokeAsync(StateHasChanged);
                break;
            // Any other message type is ignored and causes no re-render.
            default:
                break;
        }
    }

    public void Dispose()
    {
        messageHub.Unsubscribe(messageHubSubscription);
    }
}

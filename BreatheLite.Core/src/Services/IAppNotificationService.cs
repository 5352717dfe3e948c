using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Keeps the app's notifications, stored and cached for the notifications panel.
/// </summary>
public interface IAppNotificationService
{
    List<AppNotification> NotificationCache { get; }

    Task<bool> AddAsync(AppNotification notification);

    Task<bool> MarkAsReadAsync(AppNotification notification);

    Task<bool> ClearAllNotificationsAsync();

    Task<bool> RemoveOldNotificationsAsync();
}

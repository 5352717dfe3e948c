/*
 * Keeps an in-memory list of unread notifications alongside the SQLite notification table. The
 * constructor fills the list synchronously with unread rows, oldest first. AddAsync puts a
 * notification in both the list and the database, then publishes a Notifications message.
 * MarkAsReadAsync and ClearAllNotificationsAsync flag rows as read and drop them from the list.
 * RemoveOldNotificationsAsync deletes only read rows. Each public method catches its own
 * exceptions, logs them and returns false instead of throwing.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Infrastructure.Services;

public class AppNotificationService : IAppNotificationService
{
    /// <summary>
    /// After a load this holds unread notifications ordered by Timestamp; UpdateNotificationsCache
    /// assigns a new list instance rather than refilling this one.
    /// </summary>
    public List<AppNotification> NotificationCache { get; private set; } = new();

    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    private readonly ILogger<AppNotificationService> _logger;
    private readonly IMessageHub _messageHub;

    public AppNotificationService(IDbContextFactory<SqliteDbContext> contextFactory,
        ILogger<AppNotificationService> logger, IMessageHub messageHub)
    {
        _contextFactory = contextFactory;
        _logger = logger;
        _messageHub = messageHub;
        // Construction waits for the first load; if it fails, the error is logged and the cache
        // stays the empty list from its initializer.
        UpdateNotificationsCache().GetAwaiter().GetResult();
    }

    public async Task<bool> AddAsync(AppNotification notification)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(notification);

            // Contains relies on AppNotification's equality; an item already cached is neither
            // saved nor published again, and the call still reports true.
            if (!NotificationCache.Contains(notification))
            {
                // The cache changes before the save, so if SaveChangesAsync throws, the item stays
                // cached while the method returns false.
                NotificationCache.Add(notification);
                // Every operation creates its own short-lived context and disposes it at the end
                // of the scope, so no tracked entities carry over between calls.
                using var context = _contextFactory.CreateDbContext();
                context.AppNotifications.Add(notification);
                var saved = (await context.SaveChangesAsync()) > 0;
                // The bell's badge and the open panel re-render on this message.
                _messageHub.Publish(new Message(MessageType.Notifications));
                return saved;
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "AddAsync");
            return false;
        }
    }

    public async Task<bool> MarkAsReadAsync(AppNotification notification)
    {
        try
        {
            // The flag is set on the caller's object first, so it stays true even when no row is
            // saved.
            notification.IsRead = true;
            using var context = _contextFactory.CreateDbContext();
            // Update attaches the detached instance and marks it modified, which lets instances
            // loaded without tracking be saved here.
            context.AppNotifications.Update(notification);
            if ((await context.SaveChangesAsync()) > 0)
            {
                // Removed from the cache only after at least one row was written.
                NotificationCache.Remove(notification);
                return true;
            }

            return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "MarkAsReadAsync");
            return false;
        }
    }

    public async Task<bool> ClearAllNotificationsAsync()
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            // A single UPDATE runs in the database without loading entities; when no row is unread
            // it affects nothing and the method still returns true.
            await context.AppNotifications
                .Where(n => !n.IsRead)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(n => n.IsRead, true));
            NotificationCache.Clear();
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "ClearAllNotificationsAsync");
            return false;
        }
    }

    private async Task<bool> UpdateNotificationsCache()
    {
        try
        {
            using var context = _contextFactory.CreateDbContext();
            var query = context.AppNotifications
                .Where(s => s.IsRead == false)
                .OrderBy(o => o.Timestamp)
                .AsNoTracking();
            NotificationCache = await query.ToListAsync();
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "UpdateNotificationsCache");
            return false;
        }
    }

    public async Task<bool> RemoveOldNotificationsAsync()
    {
        try
        {
            // Only read notifications older than 30 days are deleted; unread ones are kept
            // regardless of age.
            // Timestamps are stored in local time (AppNotification sets DateTime.Now).
            var cutoff = DateTime.Now.AddDays(-30);

            using var context = _contextFactory.CreateDbContext();
            var deletedCount = await context.AppNotifications
                .Where(n => n.IsRead && n.Timestamp < cutoff)
                .ExecuteDeleteAsync();

            // False means either that nothing was old enough or that an error was logged.
            return deletedCount > 0;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "RemoveOldNotificationsAsync");
            return false;
        }
    }
}

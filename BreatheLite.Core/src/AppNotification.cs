using BreatheLite.Core.Enums;

namespace BreatheLite.Core.Models;

/// <summary>
/// Represents an application notification with a title, content, and timestamp.
/// </summary>
public class AppNotification
{
    /// <summary>
    /// Creates a new instance of <see cref="AppNotification"/> with the specified serial, type, title, and message.
    /// </summary>
    /// <param name="serial">The notification serial number</param>
    /// <param name="notificationType">The notification Type</param>
    /// <param name="title">The notification title.</param>
    /// <param name="message">The notification message.</param>
    public AppNotification(string serial, NotificationType notificationType, string title, string message)
    {
        Id = Guid.CreateVersion7();
        Serial = serial;
        NotificationType = notificationType;
        Title = title;
        Message = message;
        Timestamp = DateTime.Now;
        IsRead = false;
    }

    /// <summary>
    /// Gets the unique identifier for this instance.
    /// </summary>
    public Guid Id { get; init; }

    /// <summary>
    /// Gets the notification serial number
    /// </summary>
    public string Serial { get; private set; }

    /// <summary>
    /// Gets the notification type
    /// </summary>
    public NotificationType NotificationType { get; private set; }

    /// <summary>
    /// Gets the title of the notification.
    /// </summary>
    public string Title { get; private set; }

    /// <summary>
    /// Gets the message of the notification.
    /// </summary>
    public string Message { get; private set; }

    /// <summary>
    /// Gets the timestamp of when the notification was created.
    /// </summary>
    public DateTime Timestamp { get; private set; }

    /// <summary>
    /// Gets a value indicating whether the notification has been read.
    /// </summary>
    public bool IsRead { get; set; }
}

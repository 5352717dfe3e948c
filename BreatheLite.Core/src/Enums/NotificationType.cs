namespace BreatheLite.Core.Enums;

/// <summary>
/// The kind of an app notification. The first four keep the numeric values of FluentUI's
/// MessageIntent (Info, Warning, Error, Success), which NotificationDialog casts to.
/// </summary>
public enum NotificationType
{
    Info,
    Warning,
    Error,
    Success,
    Debug,
    Device,
    Download,
    DownloadError,
}

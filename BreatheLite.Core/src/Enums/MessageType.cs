namespace BreatheLite.Core.Enums;

/// <summary>
/// The purpose of a <see cref="Models.Message"/> published on the message hub.
/// </summary>
public enum MessageType
{
    Refresh,
    RefreshSettings,
    Device,
    ConnectedDevicesChanged,
    DataReceived,
    ComplianceCheck,
    File_Imported,
    Notifications,
    Error,
}

namespace BreatheLite.Core.Enums;

/// <summary>
/// The purpose of a <see cref="Models.Message"/> published on the message hub.
/// </summary>
public enum MessageType
{
    Refresh,
    RefreshSettings,
    RefreshUI,
    Device,
    ConnectedDevicesChanged,
    DeviceCollectionChanged,
    DevicesChanged,
    CommunicationStatus,
    DataReceived,
    ComplianceCheck,
    File_Imported,
    Notifications,
    Telem,
    Error,
}

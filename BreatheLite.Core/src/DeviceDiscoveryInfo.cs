using XdOnePlusComms.Models;

namespace BreatheLite.Core.Models;

/// <summary>
/// Provides information about a discovered USB (serial port) devices
/// </summary>
public class DeviceDiscoveryInfo
{
    /// <summary>
    /// Creates a default Discovery object
    /// </summary>
    /// <param name="comPort">The com port</param>
    public DeviceDiscoveryInfo(string comPort)
    {
        PingResult = new XdOnePlusPingResult(string.Empty, 0, comPort, false);
        Name = string.Empty;
        FirmwareVersion = string.Empty;
        ComplianceDueDate = DateTime.Now;
        BatteryLevel = 0;
    }

    /// <summary>
    /// Creates a Discovery object with the provided information
    /// </summary>
    /// <param name="pingResult">1Plus Comms ping result</param>
    /// <param name="name">Device name</param>
    /// <param name="firmwareVersion">Firmware version</param>
    /// <param name="complianceDueDate">Compliance Due Date</param>
    /// <param name="batteryLevel">Battery level</param>
    public DeviceDiscoveryInfo(XdOnePlusPingResult pingResult, string name, string firmwareVersion, DateTime complianceDueDate, byte batteryLevel)
    {
        PingResult = pingResult;
        Name = name;
        FirmwareVersion = firmwareVersion;
        ComplianceDueDate = complianceDueDate;
        BatteryLevel = batteryLevel;
    }

    /// <summary>
    /// Gets or sets the XD-One+ comms ping result.
    /// </summary>
    public XdOnePlusPingResult PingResult { get; set; }

    /// <summary>
    /// Gets or sets the user defined device name held in the device's flash memory.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the firmware version held in the device's flash memory.
    /// </summary>
    public string FirmwareVersion { get; set; }

    /// <summary>
    /// Gets or sets the compliance check deadline.
    /// </summary>
    public DateTime ComplianceDueDate { get; set; }

    /// <summary>
    /// Gets a value indicating whether the compliance check deadline is still in the future.
    /// </summary>
    public bool IsCompliant => ComplianceDueDate > DateTime.UtcNow;

    /// <summary>
    /// Gets or sets the battery level of the device.
    /// </summary>
    public byte BatteryLevel { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        return $"Serial Number: {PingResult.SerialNumber}, Name: {Name}, Model: {PingResult.Model}, ComPort: {PingResult.ComPort}, Firmware Version: {FirmwareVersion}, Compliance Due Date: {ComplianceDueDate}, Battery Level: {BatteryLevel}%";
    }
}

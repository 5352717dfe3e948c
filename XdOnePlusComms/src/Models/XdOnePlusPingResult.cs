using XdOnePlusComms.Enums;

namespace XdOnePlusComms.Models;

/// <summary>
/// Ping outcome built through a primary constructor whose parameters seed settable properties, so
/// any field can still be changed after creation. ToString writes all four values on one line,
/// which suits logging a scan result.
/// </summary>
public sealed class XdOnePlusPingResult(string serialNumber, XdOneModels model, string comPort, bool bootloaderMode)
{
    public string SerialNumber { get; set; } = serialNumber;
    public XdOneModels Model { get; set; } = model;
    public string ComPort { get; set; } = comPort;
    public bool BootloaderMode { get; set; } = bootloaderMode;

    public override string ToString()
    {
        return $"Serial Number: {SerialNumber}, Model: {Model}, ComPort: {ComPort}, BootloaderMode: {BootloaderMode}";
    }
}

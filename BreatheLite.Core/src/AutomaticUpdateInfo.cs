using System.Xml.Serialization;
using XdOnePlusComms.Enums;

namespace BreatheLite.Core.Models;

[XmlRoot("AllFirmware")]
public class AutomaticUpdateInfo
{
    public AutomaticUpdateInfo()
    {
        FirmwareList = [];
    }

    public AutomaticUpdateInfo(XdOneModels model, string url)
    {
        Model = model;
        UpdateFileUrl = url;
        UpdateFilePath = $"{MultiPlatform.FirmwarePath}{model}.xml";
        FirmwareList = [];
    }

    /// <summary>
    /// The instrument model
    /// </summary>
    public XdOneModels Model { get; set; }

    [XmlElement("FirmwareInfo")]
    public List<FirmwareInfo> FirmwareList { get; set; }

    /// <summary>
    /// The URL pointing to the latest software update catalogue
    /// </summary>
    public string UpdateFileUrl { get; set; } = string.Empty;

    /// <summary>
    /// The folder where the software update catalogue XML is downloaded and stored
    /// </summary>
    public string UpdateFilePath { get; set; } = string.Empty;

}

using System.Text;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Services;

/// <summary>
/// Get methods read a whole reply frame (AA, length, cookie, command, payload from offset 4, then
/// two checksum bytes); Set methods return only the payload, the command service adds header and
/// checksum. All numbers are little-endian. Log rate is one byte on the XD ONE and a ushort on the
/// XD1+; the minimum shift time exists only on the XD1+ (ushort seconds).
/// </summary>
internal sealed class XdOnePlusSettingsService(IXdOnePlusDateTimeService dateTimeService, ILogger<XdOnePlusSettingsService> logger) : IXdOnePlusSettingsService
{
    private const int PayloadPosition = 4;
    private const int HeaderAndChecksumSize = 6;
    private const int XdOnePingPayloadSize = 10;
    private const int XdOnePlusPingPayloadSize = 12;
    private const string BootloaderPingReply = "BLD";
    private const int DeviceNameSize = 30;
    private const int SerialNumberSize = 10;

    private readonly IXdOnePlusDateTimeService _dateTimeService = dateTimeService ?? throw new ArgumentNullException(nameof(dateTimeService));
    private readonly ILogger<XdOnePlusSettingsService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    /// <summary>
    /// Reads the ASCII payload [4..len-2]: "BLD" is a bootloader, 10 bytes an XD ONE, 12 bytes an XD1+;
    /// the serial ends at the first NUL. Any other length gives an empty serial.
    /// </summary>
    public XdOnePlusPingResult GetPingResult(byte[] data, string comPort)
    {
        try
        {
            var payload = GetPayload(data);
            if (Encoding.ASCII.GetString(payload) == BootloaderPingReply)
            {
                return new XdOnePlusPingResult(string.Empty, XdOneModels.XdOne, comPort, true);
            }

            return payload.Length switch
            {
                XdOnePingPayloadSize => new XdOnePlusPingResult(GetAsciiString(data), XdOneModels.XdOne, comPort, false),
                XdOnePlusPingPayloadSize => new XdOnePlusPingResult(GetAsciiString(data), XdOneModels.XdOnePlus, comPort, false),
                _ => new XdOnePlusPingResult(string.Empty, XdOneModels.XdOne, comPort, false)
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"XdOnePlusSettingsService.{nameof(GetPingResult)}");
            throw;
        }
    }

    /// <summary>Reads the ASCII payload from [4], up to the first NUL.</summary>
    public string GetSerialNumber(byte[] data) => Read(data, GetAsciiString, nameof(GetSerialNumber));

    /// <summary>Reads a float at [4].</summary>
    public float GetBatteryCycleCount(byte[] data) => Read(data, d => BitConverter.ToSingle(d, PayloadPosition), nameof(GetBatteryCycleCount));

    /// <summary>Reads one byte (percent) at [4].</summary>
    public byte GetBatteryLevel(byte[] data) => Read(data, d => d[PayloadPosition], nameof(GetBatteryLevel));

    /// <summary>Reads [4..9] day, month, year, hour, minute, second and the offset from [10] through the date-time service.</summary>
    public DateTimeOffset GetDateTime(XdOneModels model, byte[] data) => Read(data, d => _dateTimeService.GetDateTime(model, d), nameof(GetDateTime));

    /// <summary>Reads the ASCII payload from [4] (30 bytes, NUL padded), up to the first NUL.</summary>
    public string GetDeviceName(byte[] data) => Read(data, GetAsciiString, nameof(GetDeviceName));

    /// <summary>Reads the ASCII payload from [4], such as "1.2.3", up to the first NUL.</summary>
    public string GetFirmwareVersion(byte[] data) => Read(data, GetAsciiString, nameof(GetFirmwareVersion));

    /// <summary>XD1+: reads a ushort (seconds) at [4]; the XD ONE has no minimum shift time and gives 0.</summary>
    public ushort GetMinimumShiftTime(XdOneModels model, byte[] data) =>
        Read(data, d => model == XdOneModels.XdOnePlus ? BitConverter.ToUInt16(d, PayloadPosition) : (ushort)0, nameof(GetMinimumShiftTime));

    /// <summary>XD ONE: reads one byte (seconds) at [4]; XD1+: reads a ushort (seconds) at [4].</summary>
    public ushort GetLogRate(XdOneModels model, byte[] data) =>
        Read(data, d => model == XdOneModels.XdOnePlus ? BitConverter.ToUInt16(d, PayloadPosition) : d[PayloadPosition], nameof(GetLogRate));

    /// <summary>Reads the ASCII payload from [4], up to the first NUL.</summary>
    public string GetOpcSerial(byte[] data) => Read(data, GetAsciiString, nameof(GetOpcSerial));

    /// <summary>Reads one byte at [4].</summary>
    public OperatingMode GetOperatingMode(byte[] data) => Read(data, d => (OperatingMode)d[PayloadPosition], nameof(GetOperatingMode));

    /// <summary>Reads a float (g/cm3) at [4].</summary>
    public float GetParticleDensity(byte[] data) => Read(data, d => BitConverter.ToSingle(d, PayloadPosition), nameof(GetParticleDensity));

    /// <summary>Reads one byte at [4].</summary>
    public PmSizes GetPmSize(byte[] data) => Read(data, d => (PmSizes)d[PayloadPosition], nameof(GetPmSize));

    /// <summary>Reads four floats at [4], [8], [12] and [16].</summary>
    public XdOnePlusCalibrationMultiplier GetCalibrationMultiplier(byte[] data) =>
        Read(data, d => new XdOnePlusCalibrationMultiplier(
            BitConverter.ToSingle(d, PayloadPosition),
            BitConverter.ToSingle(d, PayloadPosition + 4),
            BitConverter.ToSingle(d, PayloadPosition + 8),
            BitConverter.ToSingle(d, PayloadPosition + 12)), nameof(GetCalibrationMultiplier));

    public List<byte> SetDateTime(XdOneModels model) => Write(() => _dateTimeService.SetDateTime(model), nameof(SetDateTime));

    /// <summary>
    /// 30 ASCII bytes, zero padded; a longer name is cut to 30.
    /// </summary>
    public List<byte> SetDeviceName(string name) => Write(() => [.. GetAsciiBytes(name, DeviceNameSize)], nameof(SetDeviceName));

    public List<byte> SetOperatingMode(OperatingMode operatingMode) => Write(() => [(byte)operatingMode], nameof(SetOperatingMode));

    public List<byte> SetPmSize(PmSizes pmSize) => Write(() => [(byte)pmSize], nameof(SetPmSize));

    public List<byte> SetParticleDensity(float particleDensity) => Write(() => [.. BitConverter.GetBytes(particleDensity)], nameof(SetParticleDensity));

    /// <summary>
    /// 10 ASCII bytes: a 7-character serial is followed by three zero bytes.
    /// </summary>
    public List<byte> SetSerialNumber(string serialNumber) => Write(() => [.. GetAsciiBytes(serialNumber, SerialNumberSize)], nameof(SetSerialNumber));

    public List<byte> SetLogRate(XdOneModels model, ushort logRate) =>
        Write(() => model == XdOneModels.XdOnePlus ? [.. BitConverter.GetBytes(logRate)] : [Convert.ToByte(logRate)], nameof(SetLogRate));

    /// <summary>
    /// The XD ONE holds no minimum shift time, so its payload is empty.
    /// </summary>
    public List<byte> SetMinimumShiftTime(XdOneModels model, ushort time) =>
        Write(() => model == XdOneModels.XdOnePlus ? [.. BitConverter.GetBytes(time)] : [], nameof(SetMinimumShiftTime));

    public List<byte> SetCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusUserCalibrationMultiplier) =>
        Write(() =>
        [
            .. BitConverter.GetBytes(xdOnePlusUserCalibrationMultiplier.CalibrationOne),
            .. BitConverter.GetBytes(xdOnePlusUserCalibrationMultiplier.CalibrationTwo),
            .. BitConverter.GetBytes(xdOnePlusUserCalibrationMultiplier.CalibrationThree),
            .. BitConverter.GetBytes(xdOnePlusUserCalibrationMultiplier.CalibrationFour)
        ], nameof(SetCalibrationMultiplier));

    /// <summary>
    /// 22 bytes in declaration order: three ushorts, then four floats.
    /// </summary>
    public List<byte> SetBatteryParameters(XdOnePlusBatteryParameters xdOnePlusBatteryParameters) =>
        Write(() =>
        [
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.ChargeCurrent),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.ChargerCurrentLimit),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.TopOffCurrent),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.ChargeVoltage),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.DesignCap),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.VEmpty),
            .. BitConverter.GetBytes(xdOnePlusBatteryParameters.RecoveryVoltage)
        ], nameof(SetBatteryParameters));

    public List<byte> ClearMemory(MemoryType memoryType) => Write(() => [(byte)memoryType], nameof(ClearMemory));

    /// <summary>
    /// Lock sends [0x00]; unlock sends the two-byte key [0x18, 0xF2].
    /// </summary>
    public List<byte> DeviceLock(bool deviceLock) => Write(() => deviceLock ? [0x00] : [0x18, 0xF2], nameof(DeviceLock));

    #region Private Methods

    private T Read<T>(byte[] data, Func<byte[], T> read, string name)
    {
        try
        {
            return read(data);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"XdOnePlusSettingsService.{name}");
            throw;
        }
    }

    private List<byte> Write(Func<List<byte>> write, string name)
    {
        try
        {
            return write();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"XdOnePlusSettingsService.{name}");
            throw;
        }
    }

    /// <summary>
    /// The payload is everything between the four header bytes and the two checksum bytes.
    /// </summary>
    private static byte[] GetPayload(byte[] data) =>
        data.Length < HeaderAndChecksumSize ? [] : data[PayloadPosition..^2];

    private static string GetAsciiString(byte[] data)
    {
        var payload = GetPayload(data);
        var end = Array.IndexOf(payload, (byte)0);
        return Encoding.ASCII.GetString(payload, 0, end < 0 ? payload.Length : end);
    }

    private static byte[] GetAsciiBytes(string value, int size)
    {
        var bytes = new byte[size];
        Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, size), bytes, 0);
        return bytes;
    }

    #endregion
}

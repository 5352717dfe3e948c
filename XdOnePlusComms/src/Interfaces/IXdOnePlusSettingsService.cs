using System.Collections.Generic;
using System.IO.Ports;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces
{
    /// <summary>
    /// Turns raw device replies into typed values, and builds the byte commands that change device
    /// settings. Get methods only parse data that has already been read, and Set methods only
    /// return bytes, so the caller still has to do the serial writes and reads.
    /// </summary>
    public interface IXdOnePlusSettingsService
    {
        /// <summary>
        /// Retreives and parses the PING response.
        /// </summary>
        /// <param name="data"></param>
        /// <param name="comPort"></param>
        /// <returns> A XdOnePlusPingResult.</returns>
        XdOnePlusPingResult GetPingResult(byte[] data, string comPort);

        /// <summary>
        /// Retreives and parses the serial number response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A string containing the device serial number.</returns>
        string GetSerialNumber(byte[] data);

        /// <summary>
        /// Parses the battery cycle count reply. The count comes back as a float rather than an
        /// integer.
        /// </summary>
        float GetBatteryCycleCount(byte[] data);

        /// <summary>
        /// Parses the battery level reply into a single byte.
        /// </summary>
        byte GetBatteryLevel(byte[] data);

    /// <summary>
    /// Parses the device date and time reply. The model is passed in because the layout of the
    /// reply can differ between models.
    /// </summary>
    System.DateTimeOffset GetDateTime(XdOneModels model, byte[] data);

        /// <summary>
        /// Retreives and parses the device name response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A string containing the name of the device.</returns>
        string GetDeviceName(byte[] data);

        /// <summary>
        /// Retreives and parses the firmware version response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A string containing the firmware version.</returns>
        string GetFirmwareVersion(byte[] data);

        /// <summary>
        /// Retreives and parses the minimum shift time in seconds response.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="data"></param>
        /// <returns>An ushort with the minimum shift time in seconds.</returns>
        ushort GetMinimumShiftTime(XdOneModels model, byte[] data);

        /// <summary>
        /// Retreives and parses the log rate in seconds response.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="data"></param>
        /// <returns>An ushort containing the device log rate in seconds.</returns>
        ushort GetLogRate(XdOneModels model, byte[] data);

        /// <summary>
        /// Retreives and parses the OPC serial response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A string containing the serial number of the built in OPC sensor.</returns>
        string GetOpcSerial(byte[] data);

        /// <summary>
        /// Retreives and parses the operating mode response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>An enumerate type containing the device operating mode.</returns>
        OperatingMode GetOperatingMode(byte[] data);

        /// <summary>
        /// Retreives and parses the particle density response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A float containing the particle density.</returns>
        float GetParticleDensity(byte[] data);

        /// <summary>
        /// Retreives and parses the PM size response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>An enumerate type containing the PM size.</returns>
        PmSizes GetPmSize(byte[] data);

        /// <summary>
        /// Set's the device date time to that of the PC date time.
        /// </summary>
        /// <param name="model"></param>
        /// <returns>.NET byte list containing the instruction to set the device date time.</returns>
        List<byte> SetDateTime(XdOneModels model);

        /// <summary>
        /// Builds the command that sets the device name. The caller sends the returned bytes to the
        /// device.
        /// </summary>
        List<byte> SetDeviceName(string name);

        /// <summary>
        /// Set's the device operating mode.
        /// </summary>
        /// <param name="operatingMode"></param>
        /// <returns>.NET byte list containing the instruction to set the device operating mode.></returns>
        List<byte> SetOperatingMode(OperatingMode operatingMode);

        /// <summary>
        /// Set's the PM size.
        /// </summary>
        /// <param name="pmSize"></param>
        /// <returns>.NET byte list containing the instruction to set the device PM size.</returns>
        List<byte> SetPmSize(PmSizes pmSize);

        /// <summary>
        /// Set's the particle density.
        /// </summary>
        /// <param name="particleDensity"></param>
        /// <returns>.NET byte list containing the instruction to set the device particle density.</returns>
        List<byte> SetParticleDensity(float particleDensity);

        /// <summary>
        /// Set's the serial number.
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns>.NET byte list containing the instruction to set the device serial number.</returns>
        List<byte> SetSerialNumber(string serialNumber);

        /// <summary>
        /// Set's the log rate.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="logRate"></param>
        /// <returns>.NET byte list containing the instruction to set the device log rate.</returns>
        List<byte> SetLogRate(XdOneModels model, ushort logRate);

        /// <summary>
        /// Set's the minimum shift time.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="time"></param>
        /// <returns>.NET byte list containing the instruction to set the device minimum shift time.</returns>
        List<byte> SetMinimumShiftTime(XdOneModels model, ushort time);

        /// <summary>
        /// Set's the calibration multiplier.
        /// </summary>
        /// <param name="xdOnePlusUserCalibrationMultiplier"></param>
        /// <returns>.NET byte list containing the instruction to set the device user calibration multipliers.</returns>
        List<byte> SetCalibrationMultiplier(XdOnePlusCalibrationMultiplier xdOnePlusUserCalibrationMultiplier);

        /// <summary>
        /// Retreives and parses the calibration multiplier response.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>A XdOnePlusCalibrationMultiplier containing the user calibration multipliers.</returns>
        XdOnePlusCalibrationMultiplier GetCalibrationMultiplier(byte[] data);

        /// <summary>
        /// Builds the command that writes the given battery parameters to the device.
        /// </summary>
        List<byte> SetBatteryParameters(XdOnePlusBatteryParameters xdOnePlusBatteryParameters);

        /// <summary>
        /// Builds the command that clears the memory area chosen by memoryType.
        /// </summary>
        public List<byte> ClearMemory(MemoryType memoryType);

        /// <summary>
        /// Builds the command that locks the device when deviceLock is true and unlocks it when
        /// false.
        /// </summary>
        public List<byte> DeviceLock(bool deviceLock);
    }
}

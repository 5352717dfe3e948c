using Microsoft.Extensions.Logging;
using SelraBex.Enums;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex;

/// <summary>
/// Provides functionality for managing and updating firmware on compatible hardware devices using the Xd One Bootloader
/// protocol. Enables prepare, update, and reset operations with configurable retry logic for resilient firmware
/// delivery.
/// </summary>
/// <remarks>Bootloader tracks the current state and status of the firmware update process, exposing properties
/// for monitoring progress and diagnostics. Retry behaviour is configurable via MaxRetries and RetryDelayMs properties.
/// All firmware update operations are asynchronous and support cancellation. This class is thread-safe for state access,
/// but should not be used concurrently with multiple firmware update operations on the same instance.</remarks>
public sealed class Bootloader : IBootloader
{
    #region Constructor

    private readonly IXdOneBootloaderClient _client;
    private readonly ILogger<Bootloader> _logger;

    public Bootloader(IXdOneBootloaderClient client, ILogger<Bootloader> logger)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // RetryPolicyAsync's own default attempt count; the delay matches the client's 500 ms reply window.
        MaxRetries = 20;
        RetryDelayMs = 500;
        Status = string.Empty;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Gets the percentage of the firmware that has been downloaded to the device.
    /// </summary>
    public int DownloadPercentage => _client.DownloadPercentage;

    /// <summary>
    /// Gets the percentage of the firmware that has been verified on the device.
    /// </summary>
    public int VerificationPercentage => _client.VerifyPercentage;

    /// <summary>
    /// Gets the current state of the bootloader process.
    /// </summary>
    public BootloaderState State { get; private set; }

    /// <summary>
    /// Gets the current status message of the bootloader process.
    /// Users should display this in UI and logs.
    /// </summary>
    public string Status { get; private set; }

    /// <summary>
    /// Gets the metadata of the program being loaded.
    /// </summary>
    public ProgramMetaData? ProgramMetaData { get; private set; }

    /// <summary>
    /// Gets or sets the maximum number of retries for bootloader operations.
    /// </summary>
    public int MaxRetries { get; set; }

    /// <summary>
    /// Gets or sets the delay in milliseconds between retries for bootloader operations.
    /// </summary>
    public int RetryDelayMs { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a list of available serial COM ports on the given computer.
    /// Used by the End user application UI to select a port.
    /// </summary>
    /// <returns>list of COM ports</returns>
    public List<string> GetAvailablePorts() => _client.GetAvailablePorts();

    /// <summary>
    /// Prehandling that must be handled prior to firmware update.
    /// </summary>
    /// <returns>true if completed without error or false if an error occurs.</returns>
    public async Task<bool> PrepareForUpdateAsync(Model model, string firmwareFilePath, string serialNumber, string name, string port, CancellationToken ct = default)
    {
        try
        {
            // Clearing first means a failed prepare never leaves metadata or state from an earlier
            // run behind.
            ResetState();

            // Verify target value serial number provided starts with two Letters followed by 5 digits or 10 Digits to match XDONE
            if (!_client.VerifySerialNumberIsValid(serialNumber))
            {
                SetState(BootloaderState.Error, "serial number is not valid.");
                return false;
            }

            // Prepare the program metadata for update
            ProgramMetaData = await _client.GetProgramMetaDataAsync(firmwareFilePath);
            if (ProgramMetaData is null)
            {
                SetState(BootloaderState.Error, "Failed to read firmware file.");
                return false;
            }
            Status = "Firmware file is valid.";

            // Verify file is valid
            if (!_client.CheckFirmwareIsValidForDevice(model, ProgramMetaData))
            {
                SetState(BootloaderState.Error, "firmware file is not compatible with the selected device.");
                return false;
            }
            Status = "Firmware file is compatible with the selected device.";

            // Validation steps above leave State at Idle; only from here on does the process count
            // as Preparing.
            State = BootloaderState.Preparing;

            // Open Comms and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Opening Comms", () => _client.OpenAsync(port, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Opening Comms failed.");
                return false;

            }

            // Pinging the device and retry on fail afer the max retries
            Mode pingMode = await RetryPolicyAsync(port, "Pinging Device", () => _client.PingAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct);
            if (pingMode == Mode.Error)
            {
                SetState(BootloaderState.Error, "Pinging device failed.");
                return false;

            }

            // Move to Bootloader Mode if not already in Bootloader Mode.
            if (pingMode != Mode.Bootloader)
            {
                _logger.LogInformation("Device is not in bootloader mode, updating device details before entering bootloader mode...");

                // Verify file is valid
                if (!_client.CheckFirmwareIsValidForDevice(pingMode, ProgramMetaData))
                {
                    SetState(BootloaderState.Error, "Firmware file is not compatible with the selected device.");
                    return false;
                }
                Status = "Firmware file is compatible with the selected device.";

                // Clears the device memory and retry on fail afer the max retries
                if (!await RetryPolicyAsync(port, "Clearing Device Memory", () => _client.ClearMemoryAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
                {
                    SetState(BootloaderState.Error, "Clear Device Memory failed.");
                    return false;
                }

                // Clear Memory can take a 5 secs to complete
                await Task.Delay(5000, ct);

                // Filling in the device details first... because updating the firmware will remove the Lock.
                await UpdateDeviceDetailsAsync(serialNumber, name, port, ct);

                // Enter BootLoader mode and retry on fail afer the max retries
                if (!await RetryPolicyAsync(port, "Entering Bootloader Mode", () => _client.TriggerBootloaderAsync(serialNumber, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
                {
                    SetState(BootloaderState.Error, "Entering Bootloader Mode failed.");
                    return false;
                }
                
                // Close comms port
                await _client.CloseAsync(ct);
                
                // Give the device time to restart into bootloader mode.
                await Task.Delay(OperatingSystem.IsWindows() ? 5000 : 1000, ct);

                // Prompt user to press power button to enter bootloader mode
                if (model == Model.XdOne)
                {
                    SetState(BootloaderState.AwaitingUserAction, "Please press the power button on the device to enter bootloader mode. Then press the 'Update' button.");
                }
                else
                {
                    SetState(BootloaderState.BootloaderMode, "");
                    await UpdateFirmwareAsync(model, firmwareFilePath, serialNumber, name, port, ct);
                }

            }
            else
            {
                _logger.LogInformation("Device is already in bootloader mode.");
                await UpdateFirmwareAsync(model, firmwareFilePath, serialNumber, name, port, ct);
            }

            // Close comms port
            string status = Status;
            if (!await RetryPolicyAsync(port, "Close Comms", () => _client.CloseAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Closing comms failed.");
                return false;
            }

            // The retry loop overwrites Status with attempt text during the close, so the status
            // from before it (the user prompt, or the update's result or error) is set again.
            Status = status;

            return true;
        }
        catch (OperationCanceledException)
        {
            // The port is closed, so the next update opens the port it is given.
            await _client.CloseAsync();
            SetState(BootloaderState.Error, "Operation was cancelled.");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(PrepareForUpdateAsync));
            // Any exception not caught by the retry loop is logged and rethrown; only cancellation
            // becomes a false result.
            throw;
        }
    }

    /// <summary>
    /// Updates the firmware on the target device using the specified firmware file and device credentials.
    /// </summary>
    /// <remarks>This method coordinates the full firmware update process, including opening communications,
    /// validating firmware compatibility, erasing and downloading new firmware, and exiting bootloader mode. Status and
    /// state properties are updated throughout the process to reflect progress, completion, or errors. The method is
    /// designed for use with serial-based devices and requires appropriate device permissions.If the operation is
    /// canceled via the cancellation token, any in-progress updates are aborted and the state is set to
    /// error.</remarks>
    /// <param name="model">The device model to be updated. Must be a supported model for the firmware being applied.</param>
    /// <param name="firmwareFilePath">The full path to the firmware file (.tdfu) to be installed on the device.</param>
    /// <param name="serialNumber">The serial number of the target device. Used for device identification and compatibility checks.</param>
    /// <param name="name">The name of the target device. Used for device identification and compatibility checks.</param>
    /// <param name="port">The communications port to which the device is connected (for example, "COM3" or "/dev/ttyUSB0").</param>
    /// <param name="ct">An optional cancellation token that can be used to cancel the firmware update operation. The token is observed
    /// during each major step of the process. The default value is CancellationToken.None.</param>
    /// <returns>true if the firmware update completes successfully; otherwise, false if the update fails or is cancelled.</returns>
    public async Task<bool> UpdateFirmwareAsync(Model model, string firmwareFilePath, string serialNumber, string name, string port, CancellationToken ct = default)
    {
        try
        {
            // Prepare the program metadata for update
            ProgramMetaData = await _client.GetProgramMetaDataAsync(firmwareFilePath);
            if (ProgramMetaData is null)
            {
                SetState(BootloaderState.Error, "Failed to read firmware file.");
                return false;
            }
            Status = "Firmware file is valid.";

            // Setting the updating progress
            SetState(BootloaderState.BootloaderMode, "Preparing to update firmware...");

            // Open Comms and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Open Comms", () => _client.OpenAsync(port, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Open Comms failed.");
                return false;
            }

            // Verify file is valid
            if (!_client.CheckFirmwareIsValidForDevice(model, ProgramMetaData))
            {
                SetState(BootloaderState.Error, "Firmware file is not compatible with the selected device.");
                return false;
            }

            // Pinging the device and retry on fail afer the max retries
            Mode pingMode = await RetryPolicyAsync(port, "Ping Device", () => _client.PingAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct);
            if (pingMode == Mode.Error)
            {
                SetState(BootloaderState.Error, "Ping failed.");
                return false;
            }

            // Unlike PrepareForUpdateAsync, this method never puts the device into bootloader
            // mode; the device must already be there.
            if (pingMode != Mode.Bootloader)
            {
                SetState(BootloaderState.Error, "Device is not in bootloader mode.");
                return false;
            }

            // Setting the device into update mode and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Enable Update", () => _client.EnableUpdateAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Enable Update failed.");
                return false;
            }

            // Erasing the device and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Erasing Firmware", () => _client.EraseAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Erase Firmware failed.");
                return false;
            }
            
            // Resetting the state to updating with the appropriate status message
            SetState(BootloaderState.UpdateInProgress, "Downloading firmware...");
            
            // Downloading the firmware and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Downloading Firmware", () => _client.DownloadFirmwareAsync(firmwareFilePath, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Download Firmware failed.");
                return false;
            }

            // Verifying the firmware and retry on fail afer the max retries
            SetState(BootloaderState.UpdateInProgress, "Verifying firmware...");
            if (!await RetryPolicyAsync(port, "Verifying Firmware", () => _client.VerifyFirmwareAsync(firmwareFilePath, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Verify Firmware failed.");
                return false;
            }
            
            // Exiting bootloader mode and retry on fail afer the max retries
            if (!await RetryPolicyAsync(port, "Exit Bootloader Mode", () => _client.ExitBootloaderAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Exit Bootloader Mode failed.");
                return false;
            }

            // Close comms port
            if (!await RetryPolicyAsync(port, "Close Comms", () => _client.CloseAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
            {
                SetState(BootloaderState.Error, "Close Comms failed.");
                return false;
            }

            // Give the device time to restart
            await Task.Delay(3000, ct);

            // Setting the device details
            SetState(BootloaderState.PostProcessing, "Preparing to update device details...");
            // The update rewrites the device details lost when the firmware was replaced; its
            // result is ignored, so Complete is set even if this step failed.
            await UpdateDeviceDetailsAsync(serialNumber, name, port, ct);

            //  Perform any additional post-processing final updates for the XD One+ model
            if (model == Model.XdOnePlus)
            {
                // The result is ignored, as with the device details, so a failure here is still
                // followed by the Complete state.
                await UpdateXdOnePlusManufacturingDetailsAsync(port, ct);
            }

            // Close comms port
            await _client.CloseAsync(ct);

            // We are done!
            SetState(BootloaderState.Complete, "Firmware update completed successfully.");

            return true;
        }
        catch (OperationCanceledException)
        {
            // The port is closed, so the next update opens the port it is given.
            await _client.CloseAsync();
            SetState(BootloaderState.Error, "Operation was cancelled.");
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(UpdateFirmwareAsync));
            throw;
        }
    }

    /// <summary>
    /// Resets the current state and status of the bootloader to their initial values.
    /// Used when initializing the bootloader UI.
    /// </summary>
    public void ResetState()
    {
        State = BootloaderState.Idle;
        Status = string.Empty;
        ProgramMetaData = null;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Sets the current state and status message of the bootloader.
    /// </summary>
    /// <param name="state">The new state to assign. Cannot be null.</param>
    /// <param name="status">The status message describing the current bootloader state. Cannot be null.</param>
    private void SetState(BootloaderState state, string status = "")
    {
        State = state;
        Status = status;
    }

    /// <summary>
    /// Updates the device details of a device and enables lock mode after completion
    /// </summary>
    /// <param name="serialNumber">The serial number of the target device. Used for device identification and compatibility checks.</param>
    /// <param name="name">The name of the target device. Used for device identification and compatibility checks.</param>
    /// <param name="port">The communications port to which the device is connected (for example, "COM3" or "/dev/ttyUSB0").</param>
    /// <param name="ct">An optional cancellation token that can be used to cancel the firmware update operation. The token is observed
    /// during each major step of the process. The default value is CancellationToken.None.</param>
    private async Task<bool> UpdateDeviceDetailsAsync(string serialNumber, string name, string port, CancellationToken ct = default)
    {
        // Open Comms and retry on fail afer the max retries
        if (!await RetryPolicyAsync(port, "Open Comms", () => _client.OpenAsync(port, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            // A failed open returns false without setting an error state, unlike the later steps.
            return false;
        }

        // Unlock the device for making changes.
        if (!await RetryPolicyAsync(port, "Update Device Details", () => _client.DeviceLockAsync(false, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Device unlock failed.");
            return false;
        }

        // Setting the serial number and retry on fail afer the max retries
        if (!await RetryPolicyAsync(port, "Set Serial Number", () => _client.SetSerialNumberAsync(serialNumber, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Set Serial Number failed.");
            return false;
        }

        // Setting the device name and retry on fail afer the max retries
        if (!await RetryPolicyAsync(port, "Set Device Name", () => _client.SetDeviceNameAsync(name, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Set Device Name failed.");
            return false;
        }

        // Device details updated successfully.
        Status = "Device details update completed successfully.";
        // The device is left unlocked here; only the XdOnePlus path locks it again afterward.
        return true;
    }

    /// <summary>
    /// Updates the manufacturing details of a XD One+ device.
    /// </summary>
    /// <param name="port">The communications port to which the device is connected (for example, "COM3" or "/dev/ttyUSB0").</param>
    /// <param name="ct">An optional cancellation token that can be used to cancel the firmware update operation. The token is observed
    /// during each major step of the process. The default value is CancellationToken.None.</param>
    private async Task<bool> UpdateXdOnePlusManufacturingDetailsAsync(string port, CancellationToken ct = default)
    {
        SetState(BootloaderState.PostProcessing, "Preparing to update device details...");

        // Open Comms and retry on fail afer the max retries
        if (!await RetryPolicyAsync(port, "Open Comms", () => _client.OpenAsync(port, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            // A failed open returns false without setting an error state, unlike the later steps.
            return false;
        }

        // Unlock the device for making changes.
        if (!await RetryPolicyAsync(port, "Unlocking device", () => _client.DeviceLockAsync(false, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Device unlock failed.");
            return false;
        }

        // Setup the new factory Usercalibration multiplier.
        if (!await RetryPolicyAsync(port, "Set User Calibration Multiplier", () => _client.SetUserCalibrationMultiplierAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Setting User Calibration Multiplier failed.");
            return false;
        }

        // Setup the new factory calibration multiplier.
        if (!await RetryPolicyAsync(port, "Set Calibration Multiplier", () => _client.SetCalibrationMultiplierAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Setting Calibration Multiplier failed.");
            return false;
        }

        // Setup the new factory battery parameters.
        if (!await RetryPolicyAsync(port, "Set Battery Parameters", () => _client.SetBatteryParametersAsync(ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Setting Battery Parameters failed.");
            return false;
        }

        // Lock the device post updates.
        if (!await RetryPolicyAsync(port, "Locking Device", () => _client.DeviceLockAsync(true, ct), MaxRetries, delayBetweenAttempts: TimeSpan.FromMilliseconds(RetryDelayMs), ct))
        {
            SetState(BootloaderState.Error, "Device lock failed.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Executes an action with a retry policy that attempts the action a specified number of times, waiting between
    /// each attempt until success or the maximum number of retries is reached.
    /// </summary>
    /// <param name="operationName">Name of the current operation.</param>
    /// <param name="port">COM port name generally.</param>
    /// <param name="action">The asynchronous action to execute with retries.</param>
    /// <param name="maxRetries">The maximum number of attempts to execute the action before throwing or returning false. Must be greater than
    /// zero.</param>
    /// <param name="delayBetweenAttempts">The time to wait between successive retry attempts. If null, a default delay is used.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the retry operation.</param>
    /// <returns>True if the action succeeds within the allowed number of attempts; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">Thrown if action is null.</exception>
    /// <exception cref="ArgumentOutOfRangeException">Thrown if maxRetries is less than or equal to zero.</exception>
    internal async Task<bool> RetryPolicyAsync(string port, string operationName, Func<Task<bool>> action, int maxRetries = 20, TimeSpan? delayBetweenAttempts = null, CancellationToken ct = default )
    {
        ArgumentNullException.ThrowIfNull(action);
        if (maxRetries <= 0) throw new ArgumentOutOfRangeException(nameof(maxRetries), "Maximum Retries must be > 0");

        Exception? lastException = null;
        // A null delay falls back to RetryDelayMs as it stands at call time, not when the instance
        // was built.
        var delay = delayBetweenAttempts ?? TimeSpan.FromMilliseconds(RetryDelayMs);
        int attempt = 1;
        // Each pass counts as one attempt, so maxRetries is the total number of tries rather than
        // retries after a first try; with 3 the action runs at most 3 times.
        while (attempt <= maxRetries)
        {
            // Reopen the port in case the device has rebooted after a failure.
            if (!_client.IsOpen && operationName != "Open Comms" && operationName != "Close Comms")
            {
                await _client.OpenAsync(port, ct);
            }

            Status = $"{operationName} (Attempt {attempt}/{maxRetries})";

            // Cancellation is checked before the action runs, so a cancelled token never starts
            // another attempt. The OperationCanceledException escapes this method and the public
            // methods turn it into the Error state.
            ct.ThrowIfCancellationRequested();
            try
            {
                var result = await action();
                if (result) return true;

                _logger.LogWarning("{OperationName} returned false (Attempt {Attempt}/{MaxRetries})", operationName, attempt, maxRetries);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is BootloaderException)
            {
                lastException = ex;
                _logger.LogWarning(ex, "{OperationName} failed (Attempt {Attempt}/{MaxRetries})", operationName, attempt, maxRetries);
            }

            // No delay follows the last attempt, so a run of 3 attempts waits between them only
            // twice.
            if (attempt < maxRetries) await Task.Delay(delay, ct);
            attempt++;
        }

        // When any attempt threw, the last exception is rethrown even if later attempts merely
        // returned false, so a caller sees an exception instead of false.
        if (lastException != null)
            throw lastException;

        // Exhausted retries without exception - return false
        return false;
    }

    /// <summary>
    /// Ping has a different return type - so we need a private one for it for now.
    /// </summary>
    /// <param name="port">COM port name generally.</param>
    /// <param name="operationName">Name of the current operation.</param>
    /// <param name="action">The asynchronous action to execute with retries.</param>
    /// <param name="maxRetries">The maximum number of attempts to execute the action before throwing or returning false. Must be greater than
    /// zero.</param>
    /// <param name="delayBetweenAttempts">The time to wait between successive retry attempts. If null, a default delay is used.</param>
    /// <param name="ct">A cancellation token that can be used to cancel the retry operation.</param>
    /// <returns>Result of the Ping command if successful; otherwise, Mode.Error.</returns>
    internal async Task<Mode> RetryPolicyAsync(string port, string operationName, Func<Task<Mode>> action, int maxRetries = 20, TimeSpan? delayBetweenAttempts = null, CancellationToken ct = default )
    {
        ArgumentNullException.ThrowIfNull(action);
        if (maxRetries <= 0) throw new ArgumentOutOfRangeException(nameof(maxRetries), "Maximum Retries must be > 0");

        Exception? lastException = null;
        var delay = delayBetweenAttempts ?? TimeSpan.FromMilliseconds(RetryDelayMs);
        int attempt = 1;
        // This mirrors the bool overload except that Mode.Error counts as a failed attempt and any
        // other mode is returned as the result.
        while (attempt <= maxRetries)
        {
            // Reopen the port in case the device has rebooted after a failure.
            if (!_client.IsOpen && operationName != "Open Comms" && operationName != "Close Comms")
            {
                await _client.OpenAsync(port, ct);
            }

            Status = $"{operationName} (Attempt {attempt}/{maxRetries})";

            ct.ThrowIfCancellationRequested();
            try
            {
                var result = await action();
                if (result != Mode.Error) return result;

                _logger.LogWarning("{OperationName} returned false (Attempt {Attempt}/{MaxRetries})", operationName, attempt, maxRetries);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException || ex is BootloaderException)
            {
                lastException = ex;
                _logger.LogWarning(ex, "{OperationName} failed (Attempt {Attempt}/{MaxRetries})", operationName, attempt, maxRetries);
            }

            if (attempt < maxRetries) await Task.Delay(delay, ct);
            attempt++;
        }

        // The last exception is rethrown rather than returning Mode.Error when any attempt threw,
        // so the pingMode == Mode.Error checks in callers only see failures that threw nothing.
        if (lastException != null)
            throw lastException;

        // Exhausted retries without exception - return error
        return Mode.Error;
    }

    #endregion
}

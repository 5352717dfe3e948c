/*
 * Keeps an in-memory list of the newest verified firmware for each device model. For each model it
 * downloads an XML index, parses it, picks the highest version, and downloads that image. The
 * image is offered only once its SHA-512 hash matches the index. StartAsync runs one fetch right
 * away and starts an hourly PeriodicTimer loop that repeats the fetch, and StopAsync cancels that
 * loop and waits for it to end. A one-slot semaphore makes an overlapping fetch skip instead of
 * queue. IsUpdateAvailable and GetDeviceLatestFirmware only read the array that the last completed
 * fetch published.
 */
using System.Xml.Serialization;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using XdOnePlusComms.Enums;

namespace BreatheLite.Infrastructure.Services;

public sealed class FirmwareUpdateService : IFirmwareUpdateService, IAsyncDisposable
{
    #region Fields

    /// <summary>
    /// Hours between polls; turned into a TimeSpan for the polling timer.
    /// </summary>
    private const int UpdateInterval = 1;
    /// <summary>
    /// Number of attempts ReplaceFirmwareFileAsync makes to move a downloaded image into place,
    /// with FileReplaceRetryDelay between attempts.
    /// </summary>
    private const int FileReplaceRetryCount = 3;
    private static readonly TimeSpan FileReplaceRetryDelay = TimeSpan.FromMilliseconds(500);
    /// <summary>
    /// The environment variable overrides the base address for all three index URLs; it is read
    /// once, when the type is first used.
    /// </summary>
    private static readonly string FirmwareBaseUrl = Environment.GetEnvironmentVariable("BREATHELITE_FIRMWARE_URL") ?? "https://firmware-storage.example";
    private static readonly string XdOneUrl = $"{FirmwareBaseUrl}/public/release/firmware/xdone/xdone.xml";
    private static readonly string XdOnePlusUrl = $"{FirmwareBaseUrl}/public/release/firmware/xdoneplus/xdoneplus.xml";
    /// <summary>
    /// Fetched only when the primary XdOnePlus index request fails with an HttpRequestException.
    /// </summary>
    private static readonly string XdOnePlusBackupUrl = $"{FirmwareBaseUrl}/public/release/firmware/xdoneplus/xdoneplusfirmwarebackup.xml";

    private readonly ILogger<FirmwareUpdateService> _logger;
    private readonly HttpClient _httpClient;
    /// <summary>
    /// Built once in the constructor; each entry's FirmwareList is overwritten on every fetch.
    /// </summary>
    private readonly IReadOnlyList<AutomaticUpdateInfo> _allFirmware;
    /// <summary>
    /// One serializer is reused for every index file; the XML root must deserialize as
    /// AutomaticUpdateInfo.
    /// </summary>
    private readonly XmlSerializer _xmlSerializer = new(typeof(AutomaticUpdateInfo));
    private CancellationTokenSource? _cts;
    private Task? _pollingTask;
    /// <summary>
    /// Replaced as a whole array at the end of a successful fetch and never changed in place, so a
    /// reader sees either the old list or the new one.
    /// </summary>
    private FirmwareInfo[] _latestFirmware = [];
    /// <summary>
    /// Capacity one; GetLatestVersionAsync waits on it with a zero timeout, so a second concurrent
    /// fetch returns false at once.
    /// </summary>
    private readonly SemaphoreSlim _fetchLock = new(1, 1);
    private readonly TimeSpan _interval = TimeSpan.FromHours(UpdateInterval);

    #endregion

    #region Properties

    /// <summary>
    /// Gets the latest available firmware versions for all supported models (XdOne and XdOnePlus).
    /// This list is updated automatically by the background polling service.
    /// </summary>
    public IReadOnlyList<FirmwareInfo> LatestFirmware => _latestFirmware;

    /// <summary>
    /// Gets whether the background polling loop has been started and not cancelled.
    /// </summary>
    public bool IsRunning => _pollingTask is not null && !_cts!.IsCancellationRequested;

    #endregion

    #region Constructor

    public FirmwareUpdateService(HttpClient httpClient, ILogger<FirmwareUpdateService> logger)
    {
        _httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // Fixes which models are fetched and the order they are processed in.
        _allFirmware = FirmwareFactory();
    }

    #endregion

    #region Public APIs

    /// <summary>
    /// Starts the background service that periodically retrieves the latest firmware information.
    /// </summary>
    /// <returns><c>true</c> when the polling loop was started; <c>false</c> when it is already running.</returns>
    public async Task<bool> StartAsync()
    {
        // After StopAsync clears _pollingTask this is false, so the service can be started again.
        if (IsRunning)
        {
            _logger.LogDebug("Firmware Update Service is already running");
            return false;
        }

        _cts = new CancellationTokenSource();
        // PeriodicTimer waits a full interval before its first tick, so the loop alone would leave
        // the list empty for an hour; hence the direct fetch below.
        _pollingTask = RunPollingLoopAsync(_cts.Token);

        // A failed fetch is logged inside and leaves the list as it was; StartAsync still reports
        // true.
        await GetLatestVersionAsync(_cts.Token);

        _logger.LogInformation("Firmware Update Service started");
        return true;
    }

    /// <summary>
    /// Stops the background polling loop.
    /// </summary>
    /// <returns><c>true</c> when the service has been stopped.</returns>
    public async Task<bool> StopAsync()
    {
        if (!IsRunning)
        {
            return false;
        }

        // Cancelling makes WaitForNextTickAsync throw OperationCanceledException, which ends the
        // loop and is swallowed below.
        _cts!.Cancel();
        try
        {
            await (_pollingTask ?? Task.CompletedTask);
        }
        catch (OperationCanceledException) { }
        finally
        {
            _pollingTask = null;
            // Disposed only after the loop has finished, so the loop never observes a disposed
            // token source.
            _cts.Dispose();
            _cts = null;
        }

        _logger.LogInformation("Firmware Update Service stopped");
        return true;
    }

    /// <summary>
    /// Returns <c>true</c> when the latest firmware offered for the given model
    /// is newer than the version reported by the device.
    /// </summary>
    /// <param name="deviceFirmwareVersion">Version reported by the connected device.</param>
    /// <param name="model">Target model whose firmware list should be checked.</param>
    public bool IsUpdateAvailable(
        XdOneModels model,
        string deviceFirmwareVersion)
    {
        try
        {
            // No version from the device, or nothing fetched yet, reads as "no update".
            if (string.IsNullOrEmpty(deviceFirmwareVersion) ||
                LatestFirmware is null ||
                LatestFirmware.Count == 0)
            {
                return false;
            }

            // Each fetch adds at most one entry per model, so the first match is that model's
            // latest version.
            FirmwareInfo? item = LatestFirmware
                .FirstOrDefault(x => x.Model == model);
            // SemVer reads a part without digits as 0; only a part too large for an int throws,
            // which ends in the catch and also reads as "no update".
            return item is not null && item.VersionNo.IsGreaterThan(new SemVer(deviceFirmwareVersion));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(IsUpdateAvailable));
            return false;
        }
    }

    /// <summary>
    /// Returns the latest firmware metadata entry for the given model.
    /// </summary>
    /// <param name="model">Target model.</param>
    public FirmwareInfo? GetDeviceLatestFirmware(XdOneModels model)
    {
        try
        {
            // Null when the model had no verified image in the last fetch.
            return LatestFirmware?
                .FirstOrDefault(x => x.Model == model);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetDeviceLatestFirmware));
            return null;
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Two entries, XdOne then XdOnePlus, each pairing a model with the URL of its index file.
    /// </summary>
    private static List<AutomaticUpdateInfo> FirmwareFactory()
    {
        return new List<AutomaticUpdateInfo>(2)
        {
            new AutomaticUpdateInfo(
                XdOneModels.XdOne,
                XdOneUrl),
            new AutomaticUpdateInfo(
                XdOneModels.XdOnePlus,
                XdOnePlusUrl),
        };
    }

    private async Task<bool> GetLatestVersionAsync(CancellationToken cancellationToken)
    {
        // The token is checked before the try, so a cancelled token throws here without taking the
        // lock and without reaching the Release in finally.
        if (!await _fetchLock.WaitAsync(0, cancellationToken))
        {
            _logger.LogDebug("Fetch already in progress, skipping");
            return false;
        }
        try
        {
            List<FirmwareInfo> latestFirmware = [];

            foreach (AutomaticUpdateInfo firmware in _allFirmware)
            {
                try
                {
                    // Removes any leftover index file first, so the File.Exists check below only
                    // succeeds for this download.
                    TryDeleteFile(firmware.UpdateFilePath);
                    if (!await DownloadFileAsync(firmware.UpdateFileUrl, firmware.UpdateFilePath, cancellationToken).ConfigureAwait(false) ||
                        !File.Exists(firmware.UpdateFilePath))
                    {
                        // The model is skipped and is then missing from the new list.
                        continue;
                    }
                    firmware.FirmwareList = ParseUpdateFile(firmware);
                    // Overwrites Model, FileName and FilePath on every parsed entry, so the
                    // on-disk path depends only on model and version.
                    PopulateFirmwareMetadata(firmware.FirmwareList, firmware.Model);

                    FirmwareInfo? latestVersion = GetLatestFirmwareVersion(firmware);
                    // Only a version whose file passed the hash check is offered.
                    if (latestVersion is not null && await DownloadLatestFirmwareAsync(latestVersion, cancellationToken))
                    {
                        latestFirmware.Add(latestVersion);
                    }
                }
                finally
                {
                    // The index file is removed whether parsing and the image download succeeded
                    // or not.
                    TryDeleteFile(firmware.UpdateFilePath);
                }
            }

            // Models that failed drop out of the list. For example, if only the XdOnePlus index
            // fails, LatestFirmware then holds just the XdOne entry.
            _latestFirmware = latestFirmware.ToArray();

            return true;
        }
        catch (OperationCanceledException) { return false; }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(GetLatestVersionAsync));
            return false;
        }
        finally
        {
            // Reached only after the lock was taken, so each release matches one acquire.
            _fetchLock.Release();
        }
    }

    private static void PopulateFirmwareMetadata(List<FirmwareInfo> firmwareList, XdOneModels model)
    {
        for (int i = 0; i < firmwareList.Count; i++)
        {
            firmwareList[i].Model = model;
            // For example, model XdOne with version "1.2.3" gives "XdOne1.2.3.tdfu".
            firmwareList[i].FileName = $"{model}{firmwareList[i].Version}.tdfu";
            // Plain concatenation adds no separator between FirmwarePath and the file name.
            firmwareList[i].FilePath = MultiPlatform.FirmwarePath + firmwareList[i].FileName;
        }
    }

    private async Task<bool> DownloadLatestFirmwareAsync(FirmwareInfo firmwareInfo, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(firmwareInfo);

        try
        {
            // A cached image whose hash already matches is reused without downloading it again.
            if (File.Exists(firmwareInfo.FilePath) && HasExpectedChecksum(firmwareInfo.FilePath, firmwareInfo.Hash))
            {
                return true;
            }

            // A random suffix gives a unique temporary name next to the target, so a partly
            // written download never sits under the final file name.
            string tempFilePath = $"{firmwareInfo.FilePath}.{Guid.NewGuid():N}.download";
            try
            {
                if (!await DownloadFileAsync(firmwareInfo.Url, tempFilePath, cancellationToken))
                {
                    return false;
                }
                // A hash mismatch leaves any existing file at FilePath untouched and keeps this
                // version out of the list.
                if (!HasExpectedChecksum(tempFilePath, firmwareInfo.Hash))
                {
                    _logger.LogWarning("Downloaded firmware checksum mismatch for {FilePath}", firmwareInfo.FilePath);
                    return false;
                }
                return await ReplaceFirmwareFileAsync(tempFilePath, firmwareInfo.FilePath, firmwareInfo.Hash, cancellationToken);
            }
            finally
            {
                // After a successful move the temporary file no longer exists, and TryDeleteFile
                // returns early.
                TryDeleteFile(tempFilePath);
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the whole fetch stops instead of moving on to the next
            // model.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(DownloadLatestFirmwareAsync));
            return false;
        }
    }

    private async Task<bool> DownloadFileAsync(
        string url,
        string filePath,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpResponseMessage response = await _httpClient.GetAsync(
                url,
                HttpCompletionOption.ResponseHeadersRead,
                cancellationToken).ConfigureAwait(false);
            // A non-success status throws HttpRequestException, which sends the primary XdOnePlus
            // index into the backup branch below.
            response.EnsureSuccessStatusCode();
            await using Stream httpStream = await response.Content.ReadAsStreamAsync(cancellationToken)
                .ConfigureAwait(false);
            // FileMode.Create truncates any existing file, so a shorter download leaves no stale
            // bytes behind.
            await using FileStream fileStream = new(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
            await httpStream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (HttpRequestException httpRequestException) when (url.Equals(XdOnePlusUrl, StringComparison.OrdinalIgnoreCase))
        {
            // The backup index is written to the same filePath, so callers cannot tell which
            // source produced the file.
            _logger.LogWarning(httpRequestException, "Primary XDOne Plus update URL failed. Retrying backup URL");
            try
            {
                using HttpResponseMessage response = await _httpClient.GetAsync(
                    XdOnePlusBackupUrl,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                await using Stream httpStream = await response.Content.ReadAsStreamAsync(cancellationToken)
                    .ConfigureAwait(false);
                await using FileStream fileStream = new(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                await httpStream.CopyToAsync(fileStream, cancellationToken).ConfigureAwait(false);
                return true;
            }
            catch (HttpRequestException backupUrlException)
            {
                // Both sources failed; the caller skips this model for this fetch.
                _logger.LogWarning(backupUrlException, "Backup XDOne Plus update URL failed.");

                return false;
            }
        }
        catch (Exception ex)
        {
            // Any other failure, including cancellation, is logged and reported as false.
            _logger.LogError(ex, nameof(DownloadFileAsync));
            return false;
        }
    }

    private FirmwareInfo? GetLatestFirmwareVersion(AutomaticUpdateInfo automaticUpdateInfo)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(automaticUpdateInfo);

            // Orders by VersionNo, highest first; an empty list gives null, so no version is
            // offered for that model.
            return automaticUpdateInfo.FirmwareList
                .OrderByDescending(item => item.VersionNo)
                .FirstOrDefault();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(FirmwareUpdateService) + "." + nameof(GetLatestFirmwareVersion));
            return null;
        }
    }

    private List<FirmwareInfo> ParseUpdateFile(AutomaticUpdateInfo automaticUpdateInfo)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(automaticUpdateInfo);

            using StreamReader streamReader = new(automaticUpdateInfo.UpdateFilePath);
            // A root that is not AutomaticUpdateInfo, or one with no FirmwareList, yields an empty
            // list instead of null.
            return _xmlSerializer.Deserialize(streamReader) is not AutomaticUpdateInfo serialized
                ? new List<FirmwareInfo>()
                : serialized.FirmwareList ?? new List<FirmwareInfo>();
        }
        catch (Exception ex)
        {
            _logger.LogError(
                ex,
                "Failed to parse XML: {FilePath}",
                automaticUpdateInfo.UpdateFilePath);

            return new List<FirmwareInfo>();
        }
    }

    private bool HasExpectedChecksum(string filePath, string expectedHash)
    {
        // A missing path, missing hash or missing file counts as a mismatch.
        if (string.IsNullOrWhiteSpace(filePath) || string.IsNullOrWhiteSpace(expectedHash) || !File.Exists(filePath))
        {
            return false;
        }

        try
        {
            using FileStream fileStream = new(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using System.Security.Cryptography.SHA512 hashAlgorithm = System.Security.Cryptography.SHA512.Create();
            byte[] hashBytes = hashAlgorithm.ComputeHash(fileStream);
            // SHA-512 gives 64 bytes, or 128 lowercase hex characters; the comparison below
            // ignores case, so uppercase hashes in the index also match.
            string actualHash = Convert.ToHexStringLower(hashBytes);

            return string.Equals(actualHash, expectedHash, StringComparison.OrdinalIgnoreCase);
        }
        catch (IOException)
        {
            // A file that is locked or cannot be read counts as a mismatch, without logging.
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(HasExpectedChecksum));
            return false;
        }
    }

    private async Task<bool> ReplaceFirmwareFileAsync(
        string sourcePath,
        string destinationPath,
        string expectedHash,
        CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(sourcePath);
        ArgumentException.ThrowIfNullOrWhiteSpace(destinationPath);
        ArgumentException.ThrowIfNullOrWhiteSpace(expectedHash);

        // On the last attempt the exception filters are false, so a third IOException or access
        // error escapes to DownloadLatestFirmwareAsync, which logs it and returns false.
        for (int attempt = 1; attempt <= FileReplaceRetryCount; attempt++)
        {
            try
            {
                // overwrite replaces an existing image at the destination.
                File.Move(sourcePath, destinationPath, overwrite: true);
                return true;
            }
            catch (IOException ioException) when (attempt < FileReplaceRetryCount)
            {
                // If the destination already holds the expected content, the failed move still
                // counts as success.
                if (HasExpectedChecksum(destinationPath, expectedHash))
                {
                    return true;
                }
                _logger.LogWarning(
                    ioException,
                    "Firmware file is in use. Retrying replace for {DestinationPath}. Attempt {Attempt} of {RetryCount}",
                    destinationPath,
                    attempt,
                    FileReplaceRetryCount);

                // Cancellation during the delay throws OperationCanceledException, which
                // DownloadLatestFirmwareAsync passes on.
                await Task.Delay(FileReplaceRetryDelay, cancellationToken);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException) when (attempt < FileReplaceRetryCount)
            {
                _logger.LogWarning(
                    unauthorizedAccessException,
                    "Firmware file access denied. Retrying replace for {DestinationPath}. Attempt {Attempt} of {RetryCount}",
                    destinationPath,
                    attempt,
                    FileReplaceRetryCount);

                await Task.Delay(FileReplaceRetryDelay, cancellationToken);
            }
        }

        return HasExpectedChecksum(destinationPath, expectedHash);
    }

    private void TryDeleteFile(string filePath)
    {
        // A missing file is not an error; delete failures are logged and never thrown.
        if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
        {
            return;
        }

        try
        {
            File.Delete(filePath);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, nameof(FirmwareUpdateService) + "." + nameof(TryDeleteFile));
        }
    }

    private async Task RunPollingLoopAsync(CancellationToken cancellationToken)
    {
        using PeriodicTimer timer = new PeriodicTimer(_interval);
        // WaitForNextTickAsync throws once the token is cancelled, which is how StopAsync ends
        // this loop.
        while (await timer.WaitForNextTickAsync(cancellationToken))
        {
            await GetLatestVersionAsync(cancellationToken);
        }
    }

    #endregion

    #region IAsyncDisposable

    public async ValueTask DisposeAsync()
    {
        // StopAsync returns false when not running, so disposing a stopped service only releases
        // the semaphore.
        await StopAsync();
        _fetchLock.Dispose();
    }

    #endregion
}

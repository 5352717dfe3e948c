using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Easy.MessageHub;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BreatheLite.Infrastructure.Services
{
    /// <summary>
    /// Manages the stored devices, their cached state and their connection status.
    /// </summary>
    public sealed class DeviceService : IDeviceService, IDisposable
    {
        // Private readonly variables
        private readonly IMessageHub _messageHub;
        private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
        private readonly ILogger<DeviceService> _logger;
        private readonly IAutomaticDeviceDiscoveryService _automaticDeviceDiscovery;
        private readonly IAppSettingsService _appSettingsService;
        private readonly IFirmwareUpdateService _firmwareUpdateService;
        private readonly IServiceProvider _serviceProvider;
        private readonly Guid _messageHubDeviceDiscoverSubscription;
        // Discovery events, hub messages and the reset of connections change the cache and the
        // stored devices one at a time.
        private readonly SemaphoreSlim _deviceCacheLock = new(1, 1);

        #region Public Properties

        public List<XdOneDevice> DueDevices
        {
            get
            {
                // A countdown of 30 or less counts as due, including zero and negative (overdue)
                // values; a new list is built on each read.
                return [.. DeviceCache.Where(d => d.GetComplianceCountdown() <= 30)];
            }
        }

        public List<XdOneDevice> DeviceCache { get; private set; } = [];

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceService"/> class, managing device state changes and event subscriptions.
        /// </summary>
        /// <remarks>The constructor subscribes to device discovery events and performs an initial device
        /// connection reset.</remarks>
        /// <param name="messageHub">The message hub used for publishing and subscribing to device and system messages. Cannot be null.</param>
        /// <param name="contextFactory">The factory used to create database contexts for device and settings operations. Cannot be null.</param>
        /// <param name="automaticDeviceDiscovery">The service responsible for automatic discovery and monitoring of connected devices. Cannot be null.</param>
        /// <param name="appSettingsService">The service that provides application settings, including firmware update preferences. Cannot be null.</param>
        /// <param name="firmwareUpdateService">The service used to determine if firmware updates are available for devices. Cannot be null.</param>
        /// <param name="serviceProvider">The service provider to be used to retrieve device communication services. Cannot be null.</param>
        /// <param name="logger">The logger used for diagnostic and error reporting. Cannot be null.</param>
        /// <exception cref="ArgumentNullException">Thrown if any of the required services are null.</exception>
        public DeviceService(IMessageHub messageHub,
                              IDbContextFactory<SqliteDbContext> contextFactory,
                              IAutomaticDeviceDiscoveryService automaticDeviceDiscovery,
                              IAppSettingsService appSettingsService,
                              IFirmwareUpdateService firmwareUpdateService,
                              IServiceProvider serviceProvider,
                              ILogger<DeviceService> logger)
        {
            _messageHub = messageHub ?? throw new ArgumentNullException(nameof(messageHub));
            _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
            _automaticDeviceDiscovery = automaticDeviceDiscovery ?? throw new ArgumentNullException(nameof(automaticDeviceDiscovery));
            _appSettingsService = appSettingsService ?? throw new ArgumentNullException(nameof(appSettingsService));
            _firmwareUpdateService = firmwareUpdateService ?? throw new ArgumentNullException(nameof(firmwareUpdateService));
            _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // Subscribe to the device discovery events
            _automaticDeviceDiscovery.DevicesDetected += DevicesDetected;
            _automaticDeviceDiscovery.DevicesRemoved += DevicesRemoved;
            _automaticDeviceDiscovery.ErrorsDetected += ErrorsDetected;
            // Discovery results arriving through the message hub take the same path as the
            // discovery service event; the source argument is unused by the handler.
            _messageHubDeviceDiscoverSubscription = _messageHub.Subscribe<List<DeviceDiscoveryInfo>>((payload) =>
                                                            DevicesDetected(new object()!, payload));

            // Reset all connections to be disconnected as there is no connection yet
            _ = ResetAllConnectionsAsync();

            _logger.LogInformation("Device Service has been created.");
        }
        
        /// <summary>
        /// Checks if a device already exists in the repository
        /// </summary>
        /// <param name="serialNumber">The serial number.</param>
        /// <returns></returns>
        public async Task<bool> CheckIfDeviceAlreadyExistsAsync(string serialNumber)
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();
                return await context.Devices.FirstOrDefaultAsync(s=>s.Serial == serialNumber) != null;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(CheckIfDeviceAlreadyExistsAsync)}");
                throw;
            }
        }

        /// <summary>
        /// Gets all devices.
        /// </summary>
        /// <returns>List of <see cref="XdOneDevice"/> objects.</returns>
        public async Task<List<XdOneDevice>> GetAllAsync(bool includeArchivedDevices = false)
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();

                if (includeArchivedDevices)
                    return await context.Devices
                                        .AsNoTracking()
                                        .OrderByDescending(o => o.Connected)
                                        .ThenBy(o => o.Name)
                                        .ToListAsync();
                else
                    return await context.Devices
                                        .Where(s=>s.Archived == false)
                                        .AsNoTracking()
                                        .OrderByDescending(o => o.Connected)
                                        .ThenBy(o => o.Name)
                                        .ToListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(GetAllAsync)}");
                throw;
            }
        }

        /// <summary>
        /// Saves device if it does not already exist
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public async Task<int> SaveAsync(XdOneDevice device)
        {
            try
            {
                // The existence check and the insert use separate contexts; UpdateAsync calls this
                // under the cache lock, so the same serial is not saved twice from there.
                if (await CheckIfDeviceAlreadyExistsAsync(device.Serial))
                {
                    // Device already exists, do not save
                    return 0;
                }

                using var context = _contextFactory.CreateDbContext();
                await context.Devices.AddAsync(device);
                int saveResult = await context.SaveChangesAsync();
                // Comms are set up only after the row is saved, so a failed save never adds the
                // device to the cache.
                device.InitializeComms(_serviceProvider);
                DeviceCache.Add(device);
                return saveResult;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(SaveAsync)}");
                throw;
            }
        }

        /// <summary>
        /// Updates the specified device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        public async Task<int> UpdateAsync(XdOneDevice device, bool archived = false)
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();
                // The context is new, so clearing it only matters if Update would otherwise attach
                // a graph that is already tracked.
                context.ChangeTracker.Clear();
                context.Devices.Update(device);

                // Update device in the cache
                if (archived)
                    foreach (var cachedDevice in DeviceCache)
                        if (cachedDevice.Id == device.Id)
                        {
                            cachedDevice.Archived = true;
                            break;
                        }
                
                return await context.SaveChangesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(UpdateAsync)}");
                throw;
            }
        }

        /// <summary>
        /// Updates the connection status of the specified devices and publishes a message indicating a change in the
        /// connected devices.
        /// </summary>
        /// <param name="devices">The collection of devices whose connection status should be updated. If null or empty,
        /// no device is updated.</param>
        /// <param name="connected">true to mark the devices as connected; false to mark them as disconnected.</param>
        /// <returns>true if the update operation completes successfully; otherwise, an exception is thrown.</returns>
        public async Task<bool> UpdateAsync(IReadOnlyList<DeviceDiscoveryInfo> devices, bool connected = true)
        {
            await _deviceCacheLock.WaitAsync();
            try
            {
                // A null or empty list skips the database work but still re-sorts and publishes.
                if (devices?.Count > 0)
                {
                    using var context = _contextFactory.CreateDbContext();
                    foreach (var device in devices)
                    {
                        var deviceFound = false;
                        // Matching is by serial number against the cache only, not the database; a
                        // device in the database but missing from the cache would be saved again
                        // through SaveAsync, which then skips it as a duplicate.
                        foreach (var existingDevice in DeviceCache)
                        {
                            if (existingDevice.Serial == device.PingResult.SerialNumber)
                            {
                                deviceFound = true;
                                existingDevice.Connected = connected;
                                existingDevice.ComPort = device.PingResult.ComPort;
                                existingDevice.FirmwareVersion = device.FirmwareVersion;
                                existingDevice.BatteryLevel = device.BatteryLevel;
                                // The discovery's compliance due date is stored in
                                // LastComplianceCheck; DueDevices reads the countdown from the
                                // cached device.
                                existingDevice.LastComplianceCheck = device.ComplianceDueDate;
                                // Seeing a device again always un-archives it, so an archived
                                // monitor returns to the default list once reconnected.
                                existingDevice.Archived = false;
                                // Rebuilds the comms link on every detection, since the port may
                                // have changed since the device was last seen.
                                existingDevice.InitializeComms(_serviceProvider);

                                // The shared context may still track an entity from an earlier
                                // iteration with the same key, so it is cleared before Update to
                                // avoid a duplicate-tracking error.
                                context.ChangeTracker.Clear();
                                context.Devices.Update(existingDevice);
                                await context.SaveChangesAsync();
                                break;
                            }
                        }

                        if (!deviceFound)
                        {
                            // Device doesn't exist yet, create it and save it
                            var newDevice = new XdOneDevice(device.PingResult.SerialNumber,
                                                            device.Name,
                                                            device.PingResult.Model,
                                                            device.PingResult.ComPort,
                                                            true,
                                                            device.FirmwareVersion,
                                                            device.ComplianceDueDate,
                                                            device.BatteryLevel);
                            // The stored device takes the settings the device holds.
                            newDevice.InitializeComms(_serviceProvider);
                            await newDevice.GetDeviceSettingsAsync();
                            // New devices are always saved as connected, even when this call marks
                            // devices as disconnected.
                            await SaveAsync(newDevice);
                        }
                    }
                }

                // Sort the cache.
                DeviceCache = [.. DeviceCache.OrderByDescending(o => o.Connected).ThenBy(o => o.Name)];

                // Publish the message to indicate the connected devices have changed
                _messageHub.Publish(new Message(Core.Enums.MessageType.ConnectedDevicesChanged));
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(UpdateAsync)}");
                throw;
            }
            finally
            {
                _deviceCacheLock.Release();
            }
        }

        #region Private Methods

        private async Task ResetAllConnectionsAsync()
        {
            // Loads every device, archived ones included, so all stored monitors start marked as
            // disconnected. A device detected meanwhile is taken in after the reset.
            await _deviceCacheLock.WaitAsync();
            try
            {
                await UpdateDeviceCacheAsync();
                foreach (var device in DeviceCache)
                {
                    device.Connected = false;
                    // Each device is written back one by one; archived stays false here, so the
                    // cache's Archived flag is left untouched.
                    await UpdateAsync(device);
                }
            }
            finally
            {
                _deviceCacheLock.Release();
            }
            // The cards refresh on this message, as on the other changes to the list.
            _messageHub.Publish(new Message(Core.Enums.MessageType.ConnectedDevicesChanged));
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            _automaticDeviceDiscovery.DevicesDetected -= DevicesDetected;
            _automaticDeviceDiscovery.DevicesRemoved -= DevicesRemoved;
            _automaticDeviceDiscovery.ErrorsDetected -= ErrorsDetected;
            // Unsubscribing from both the events and the hub stops callbacks on a disposed
            // service.
            _messageHub.Unsubscribe(_messageHubDeviceDiscoverSubscription);
            _logger.LogInformation("Device Service has been disposed.");
        }

        #endregion

        #region Device discovery service events

        /// <summary>
        /// async void is needed to match the event signature; exceptions are caught here because an
        /// escaping one could not be observed by the caller.
        /// </summary>
        private async void DevicesDetected(object source, IReadOnlyList<DeviceDiscoveryInfo> devices)
        {
            try
            {
                await UpdateAsync(devices);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(DevicesDetected)}");
            }
        }

        private async void DevicesRemoved(object source, IReadOnlyList<DeviceDiscoveryInfo> devices)
        {
            try
            {
                // Removed devices go through the same update with connected false, which also
                // refreshes their port, firmware and battery from the removal info and un-archives
                // them.
                await UpdateAsync(devices, false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(DevicesRemoved)}");
            }
        }

        private void ErrorsDetected(object source, IReadOnlyList<string> errors)
        {
            try
            {
                // An empty error list publishes nothing.
                if (errors is not null && errors.Count > 0)
                {
                    _messageHub.Publish(new Message<IReadOnlyList<string>>(Core.Enums.MessageType.Error, errors));
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"{nameof(DeviceService)}.{nameof(ErrorsDetected)}");
            }
        }

        private async Task UpdateDeviceCacheAsync()
        {
            try
            {
                // Replaces the whole cache, so references taken from the old list stop receiving
                // updates.
                DeviceCache = await GetAllAsync(true);
                
                // Sort the list
                DeviceCache = [.. DeviceCache.OrderByDescending(o => o.Connected).ThenBy(o => o.Name)];
                InitializeComms();
                // Runs after comms are initialised; if the setting is off, FirmwareUpdateAvailable
                // keeps its stored value.
                await CheckForFirmwareUpdatesAsync();
                _messageHub.Publish<Message>(new Message(Core.Enums.MessageType.ConnectedDevicesChanged));
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, leaving the cache as whatever was last
                // assigned.
                _logger.LogError(ex, $"{nameof(DeviceService)}.UpdateDeviceCache");
            }
        }

        private async Task CheckForFirmwareUpdatesAsync()
        {
            // Loads settings first so AppSettings reflects the stored value before it is read.
            await _appSettingsService.GetSettingsAsync();
            if (_appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates)
            {
                foreach (var device in DeviceCache)
                {
                    device.FirmwareUpdateAvailable = _firmwareUpdateService.IsUpdateAvailable(device.Model, device.FirmwareVersion);
                }
            }
        }

        private void InitializeComms()
        {
            foreach (var d in DeviceCache)
            {
                _logger.LogInformation("Initializing Comms for {Name}", d.Name);
                d.InitializeComms(_serviceProvider);
            }
        }

        #endregion
    }
}

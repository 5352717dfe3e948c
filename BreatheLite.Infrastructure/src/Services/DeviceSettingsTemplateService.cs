/*
 * Reads, saves and applies the global device settings template. GetAsync loads every template
 * without tracking. UpdateDeviceWithGlobalSettingsAsync takes the first one and copies its
 * settings onto a device in memory. UpdateAsync writes a changed template back and reports failure
 * as false rather than throwing.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace BreatheLite.Infrastructure.Services
{
    public sealed class DeviceSettingsTemplateService(IDbContextFactory<SqliteDbContext> contextFactory,
                                                      ILogger<DeviceSettingsTemplateService> logger) : IDeviceSettingsTemplateService
    {
        public async Task<List<DeviceSettingsTemplate>> GetAsync()
        {
            using var context = contextFactory.CreateDbContext();
            // The templates come back untracked, so edits to them reach the database only when
            // passed to UpdateAsync.
            return await context.DeviceSettingsTemplates.AsNoTracking().ToListAsync();
        }

        public async Task<bool> UpdateAsync(DeviceSettingsTemplate template)
        {
            try
            {
                logger.LogInformation("Updating Global settings to: {Template}", template.ToString());
                using var context = contextFactory.CreateDbContext();
                context.DeviceSettingsTemplates.Update(template);
                // Returns true only when at least one row was written; any exception is logged and
                // becomes false, so callers must check the result.
                return await context.SaveChangesAsync() > 0;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error updating device settings template with Id {TemplateId}", template.Id);
                return false;
            }
        }

        public async Task UpdateDeviceWithGlobalSettingsAsync(XdOneDevice xdOneDevice)
        {
            // With no ordering in the query, whichever row comes first is taken as the global
            // template.
            var globalSettings = (await GetAsync()).FirstOrDefault();
            if (globalSettings is null)
            {
                logger.LogWarning("No global device settings template found to apply to device {Device}", xdOneDevice.Serial);
                // The device keeps its current settings when no template exists.
                return;
            }

            // These assignments change only the object; nothing here saves the device, so the
            // caller must persist it.
            xdOneDevice.OperatingMode = globalSettings.OperatingMode;
            xdOneDevice.PmSize = globalSettings.PmSize;
            xdOneDevice.TwaPeriod = globalSettings.TwaPeriod;
            xdOneDevice.StelPeriod = globalSettings.StelPeriod;
            xdOneDevice.TwaThreshold = globalSettings.TwaThreshold;
            xdOneDevice.StelThreshold = globalSettings.StelThreshold;
            xdOneDevice.LogRate = globalSettings.LogRate;
            xdOneDevice.ParticleDensity = globalSettings.ParticleDensity;
            xdOneDevice.Units = globalSettings.Units;
            xdOneDevice.MinimumShiftTime = globalSettings.MinimumShiftTime;
        }
    }
}

/*
 * Reads and changes ParticleDensities rows, creating a short-lived SqliteDbContext for each call.
 * Every method logs a failure and rethrows it. InsertAsync skips a density whose Value is already
 * stored. UpdateAsync and DeleteAsync act only on entries flagged UserDefined. The write methods
 * return the row count from SaveChangesAsync, or 0 when they skip.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Infrastructure.Services
{
    public sealed class ParticleDensityService : IParticleDensityService
    {
        private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
        private readonly ILogger<ParticleDensityService> _logger;

        public ParticleDensityService(IDbContextFactory<SqliteDbContext> contextFactory, ILogger<ParticleDensityService> logger)
        {
            _contextFactory = contextFactory;
            _logger = logger;
        }

        public async Task<List<ParticleDensity>> GetAsync()
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();
                // Sorted by Name and untracked, so the returned entities are detached from any
                // context.
                return await context.ParticleDensities.OrderBy(o => o.Name).AsNoTracking().ToListAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(ParticleDensityService)}.{nameof(GetAsync)}");
                throw;
            }
        }

        public async Task<int> InsertAsync(ParticleDensity particleDensity)
        {
            try
            {
                // Duplicates are found by Value alone, through CheckIfExists, which loads the
                // whole table.
                if (await CheckIfExists(particleDensity.Value))
                    return 0;

                using var context = _contextFactory.CreateDbContext();
                await context.ParticleDensities.AddAsync(particleDensity);
                return await context.SaveChangesAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(ParticleDensityService)}.{nameof(InsertAsync)}");
                throw;
            }
        }

        public async Task<int> UpdateAsync(ParticleDensity particleDensity)
        {
            try
            {
                // The UserDefined flag is read from the object passed in, not from the stored row.
                if (particleDensity.UserDefined)
                {
                    using var context = _contextFactory.CreateDbContext();
                    // Update attaches the detached entity and marks it modified, so all of its
                    // columns are written.
                    context.ParticleDensities.Update(particleDensity);
                    return await context.SaveChangesAsync();
                }
                return 0;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(ParticleDensityService)}.{nameof(UpdateAsync)}");
                throw;
            }
        }

        public async Task<int> DeleteAsync(Guid id)
        {
            try
            {
                using var context = _contextFactory.CreateDbContext();
                // An unknown id gives null, and the method returns 0 without touching the table.
                var particleDensity = await context.ParticleDensities.FirstOrDefaultAsync(x => x.Id == id);

                if (particleDensity is not null && particleDensity.UserDefined)
                {
                    context.ParticleDensities.Remove(particleDensity);
                    return await context.SaveChangesAsync();
                }
                return 0;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(ParticleDensityService)}.{nameof(DeleteAsync)}");
                throw;
            }
        }

        public async Task<bool> CheckIfExists(float particleValue)
        {
            try
            {
                var densityValues = await GetAsync();
                foreach (var value in densityValues)
                {
                    // Exact float equality: 2.5 matches a stored 2.5, but a value differing only
                    // by rounding does not match.
                    if (particleValue == value.Value)
                        return true;
                }
                return false;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"{nameof(ParticleDensityService)}.{nameof(CheckIfExists)}");
                throw;
            }
        }
    }
}

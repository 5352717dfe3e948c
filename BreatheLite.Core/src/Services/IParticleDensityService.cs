using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores the particle densities offered for device settings.
/// </summary>
public interface IParticleDensityService
{
    Task<List<ParticleDensity>> GetAsync();

    Task<int> InsertAsync(ParticleDensity particleDensity);

    Task<int> UpdateAsync(ParticleDensity particleDensity);

    Task<int> DeleteAsync(Guid id);

    Task<bool> CheckIfExists(float particleValue);
}

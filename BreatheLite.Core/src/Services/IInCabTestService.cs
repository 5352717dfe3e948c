using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores in-cab tests and logs a device's readings while one runs.
/// </summary>
public interface IInCabTestService
{
    bool IsLogging { get; }

    Task<List<InCabTest>> GetAsync(string serialNumber);

    Task<InCabTest?> GetAsync(Guid id);

    Task<int> InsertAsync(InCabTest inCabTest);

    Task<int> UpdateAsync(InCabTest inCabTest);

    Task<bool> StartAsync(XdOneDevice? device, InCabTest? inCabTest);

    Task<bool> StopAsync();
}

using BreatheLite.Core.Models;
using XdOnePlusComms.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Stores compliance check results and reads them back.
/// </summary>
public interface IComplianceCheckService
{
    Task<List<ComplianceCheck>> GetAsync(string serialNumber, DateTime startDate, DateTime endDate);

    Task<List<ComplianceCheck>> GetAsync(string serialNumber);

    Task<bool> InsertAsync(XdOnePlusComplianceCheck complianceCheck, string serialNumber);
}

/*
 * Compliance-check states with fixed values 0 to 5, plus 0xFF for an invalid session token.
 */
namespace XdOnePlusComms.Enums;

public enum ComplianceCheckResult
{
    NotRunning = 0,
    InProgress = 1,
    Pass = 2,
    Failed = 3,
    AbortedByDevice = 4,
    AbortedByUser = 5,
    InvalidSessionToken = 0xFF
}

/*
 * Compliance-check outcome: a timestamp, result state, PM size, tolerance, session token and
 * BinData as 16-bit values.
 */
using System.Collections.Generic;
using XdOnePlusComms.Enums;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusComplianceCheck : ITimestamp
{
    ComplianceCheckResult Result { get; set; }
    
    PmSizes PmSize { get; set; }

    float Tolerance { get; set; }
    
    byte SessionToken { get; set; }
    
    List<ushort> BinData { get; set; }
}

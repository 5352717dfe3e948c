/*
 * Mutable result of a compliance check that also carries a timestamp. The constructor gives it a
 * known starting state, so a new instance can be used before any result is filled in.
 */
using System;
using System.Collections.Generic;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;

namespace XdOnePlusComms.Models
{
    public class XdOnePlusComplianceCheck : IXdOnePlusComplianceCheck, ITimestamp
    {
        public ComplianceCheckResult Result { get; set; }
        public byte SessionToken { get; set; }
        public List<ushort> BinData { get; set; }
        public PmSizes PmSize { get; set; }
        public float Tolerance { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        public XdOnePlusComplianceCheck()
        {
            Result = ComplianceCheckResult.NotRunning;
            SessionToken = 0;
            PmSize = PmSizes.PM425;
            Tolerance = 0;
            BinData = new List<ushort>();
            // DateTime.UtcNow has Kind Utc, so converting it to DateTimeOffset gives a zero
            // offset.
            Timestamp = DateTime.UtcNow;
        }
    }
}

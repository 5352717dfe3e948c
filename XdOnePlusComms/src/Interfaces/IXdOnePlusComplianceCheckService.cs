/*
 * Decodes compliance-check results and deadlines from raw reply bytes, and builds the commands
 * that switch the check mode per model and set the deadline.
 */
using System.Collections.Generic;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces
{
    public interface IXdOnePlusComplianceCheckService
    {
        XdOnePlusComplianceCheck GetComplianceCheck(byte[] data);
        
        List<byte> CreateCommand(XdOneModels model, bool enabled);
        
        System.DateTimeOffset GetComplianceCheckDeadline(byte[] data);
        
        List<byte> CreateComplianceCheckDeadlineCommand();
    }
}

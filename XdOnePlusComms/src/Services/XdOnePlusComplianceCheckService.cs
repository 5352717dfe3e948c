/*
 * Encodes compliance-check start commands and decodes their results for two device models, linking
 * the two with a one-byte session token. CreateCommand picks fixed test parameters for each model,
 * draws a fresh random token, stores it in _sessionToken and puts it in the payload.
 * GetComplianceCheck accepts a reply only if its token byte matches the stored one, so a command
 * must be generated before its result is parsed, and a newer command invalidates older results.
 * Reading and writing the deadline are passed to the date-time service. Every method logs a
 * failure and rethrows it.
 */
using Microsoft.Extensions.Logging;
namespace XdOnePlusComms.Services;
using Enums;
using Interfaces;
using Models;
using System;
using System.Collections.Generic;

internal sealed class XdOnePlusComplianceCheckService(IXdOnePlusDateTimeService xdOnePlusDateTimeService, ILogger<XdOnePlusComplianceCheckService> logger) : IXdOnePlusComplianceCheckService
{
    /// <summary>
    /// Byte offsets into a raw result reply. The tolerance offsets differ because the XdOne layout
    /// stores the PM size as a 4-byte float, while the XdOnePlus layout stores it as one byte.
    /// </summary>
    private const int SessionTokenPosition = 4;
    private const int TestResultPosition = 5;
    private const int PmSizePosition = 6;
    private const int XdOneTolerancePosition = 10;
    private const int XdOnePlusTolerancePosition = 7;
    private const int XdOneTestBinDataPosition = 14;
    /// <summary>
    /// These 48 bytes hold 24 unsigned 16-bit bin values, read from offsets 14 through 61 of the
    /// 64-byte reply.
    /// </summary>
    private const int XdOneTestBinDataSize = 48;
    private const int XdOneComplianceResultSize = 64;
    private const int XdOnePlusComplianceResultSize = 13;
    private readonly IXdOnePlusDateTimeService _xdOnePlusDateTimeService = xdOnePlusDateTimeService ?? throw new ArgumentNullException(nameof(xdOnePlusDateTimeService));
    /// <summary>
    /// Holds the token from the most recently generated command and is shared by every call on this
    /// instance. It starts at 0, so before any command is generated only a reply carrying token 0
    /// matches.
    /// </summary>
    internal byte _sessionToken;
    private readonly ILogger<XdOnePlusComplianceCheckService> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    public List<byte> CreateCommand(XdOneModels model, bool enabled)
    {
        try
        {
            // The XdOne payload is enabled, PM 4.25 as a float, threshold 5.0 as a float, the
            // token and 20, for 11 bytes. The XdOnePlus payload is enabled, PM10 as one enum byte,
            // threshold 8000.0, the token and 30, for 8 bytes. Any other model returns null rather
            // than throwing.
            return model switch
            {
                XdOneModels.XdOne => GenerateXdOneCommand(enabled, PmSizes.PM425, 5.0F, 20),
                XdOneModels.XdOnePlus => GenerateXdOnePlusCommand(enabled, PmSizes.PM10, 8000.0F, 30),
                _ => null
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.CreateCommand");
            throw;
        }
    }

    public XdOnePlusComplianceCheck? GetComplianceCheck(byte[] data)
    {
        try
        {
            // The reply layout is chosen by length alone: 64 bytes means XdOne and 13 bytes means
            // XdOnePlus. Null data or any other length yields null.
            return data is null ? null : data.Length switch
            {
                XdOneComplianceResultSize =>
                    GetXdOneComplianceResult(data),
                XdOnePlusComplianceResultSize =>
                    GetXdOnePlusComplianceResult(data),
                _ => null
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetComplianceCheck");
            throw;
        }
    }

    public DateTimeOffset GetComplianceCheckDeadline(byte[] data)
    {
        try
        {
            // Null is rejected inside the try, so that failure is logged like errors from the
            // date-time service.
            ArgumentNullException.ThrowIfNull(data);
            return _xdOnePlusDateTimeService.GenerateComplianceCheckDeadline(data);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetComplianceCheckDeadline");
            throw;
        }
    }

    public List<byte> CreateComplianceCheckDeadlineCommand()
    {
        try
        {
            return _xdOnePlusDateTimeService.GenerateFutureDeadlineDateTime();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.CreateComplianceCheckDeadlineCommand");
            throw;
        }
    }

    private byte GenerateSessionToken()
    {
        try
        {
            var r = new Random();
            // The upper bound of Next is exclusive, so tokens range from 0 to 254.
            _sessionToken = Convert.ToByte(r.Next(0, 255));
            return _sessionToken;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GenerateSessionToken");
            throw;
        }
    }

    private List<byte> GenerateXdOneCommand(bool enabled, PmSizes pmSize, float threshold, byte testDuration)
    {
        try
        {
            var result = new List<byte>
            {
                (byte)(enabled ? 1 : 0)
            };
            // BitConverter writes each float as four bytes in the host's byte order.
            result.AddRange(BitConverter.GetBytes(GetPmSizeAsFloat(pmSize)));
            result.AddRange(BitConverter.GetBytes(threshold));
            result.Add(GenerateSessionToken());
            result.Add(testDuration);
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GenerateXdOneCommand");
            throw;
        }
    }

    private List<byte> GenerateXdOnePlusCommand(bool enabled, PmSizes pmSize, float threshold, byte testDuration)
    {
        try
        {
            // Unlike XdOne, the PM size goes out as the enum's underlying value in a single byte;
            // Convert.ToByte throws if that value is above 255.
            var result = new List<byte>
            {
                (byte)(enabled ? 1 : 0),
                Convert.ToByte(pmSize)
            };
            result.AddRange(BitConverter.GetBytes(threshold));
            result.Add(GenerateSessionToken());
            result.Add(testDuration);
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GenerateXdOnePlusCommand");
            throw;
        }
    }

    private XdOnePlusComplianceCheck GetXdOneComplianceResult(byte[] data)
    {
        try
        {
            var result = new XdOnePlusComplianceCheck
            {
                SessionToken = data[SessionTokenPosition]
            };
            // On a token mismatch only SessionToken and the InvalidSessionToken result are set; PM
            // size, tolerance and bin data keep their defaults.
            if (result.SessionToken == _sessionToken)
            {
                result.Result = (ComplianceCheckResult)data[TestResultPosition];
                // The float PM size is mapped back to the enum, and any value other than 1, 2.5,
                // 4.25 or 10 becomes TSP.
                result.PmSize = GetPmSizeAsEnum(BitConverter.ToSingle(data, PmSizePosition));
                result.Tolerance = BitConverter.ToSingle(data, XdOneTolerancePosition);
                // The timestamp records when the reply was parsed on this host, not a time
                // reported by the device.
                result.Timestamp = DateTime.UtcNow;
                var offset = XdOneTestBinDataPosition;
                // Reads 24 values two bytes at a time: the first comes from offsets 14 and 15 and
                // the last from offsets 60 and 61.
                for (var i = 0; i < XdOneTestBinDataSize / 2; i++)
                {
                    result.BinData.Add(BitConverter.ToUInt16(data, offset));
                    offset += 2;
                }
            }
            else
            {
                result.Result = ComplianceCheckResult.InvalidSessionToken;
            }
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetXdOneComplianceResult");
            throw;
        }
    }

    private XdOnePlusComplianceCheck GetXdOnePlusComplianceResult(byte[] data)
    {
        try
        {
            var result = new XdOnePlusComplianceCheck
            {
                SessionToken = data[SessionTokenPosition]
            };
            if (result.SessionToken == _sessionToken)
            {
                result.Result = (ComplianceCheckResult)data[TestResultPosition];
                // Here the PM size is a single byte cast to the enum, and the tolerance starts at
                // offset 7, which leaves offsets 11 and 12 of the 13-byte reply unread.
                result.PmSize = (PmSizes)data[PmSizePosition];
                result.Tolerance = BitConverter.ToSingle(data, XdOnePlusTolerancePosition);
                result.Timestamp = DateTime.UtcNow;
            }
            else
            {
                result.Result = ComplianceCheckResult.InvalidSessionToken;
            }
            return result;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetXdOnePlusComplianceResult");
            throw;
        }
    }

    private float GetPmSizeAsFloat(PmSizes pmSize)
    {
        try
        {
            // TSP and any unknown size encode as 0.0.
            return pmSize switch
            {
                PmSizes.PM1 => 1.0f,
                PmSizes.PM25 => 2.5f,
                PmSizes.PM425 => 4.25f,
                PmSizes.PM10 => 10.0f,
                PmSizes.TSP => 0.0f,
                _ => 0.0f
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetPmSizeAsFloat");
            throw;
        }
    }

    /// <summary>
    ///  SinglePM is not supported so assume a PM425
    /// </summary>
    private PmSizes GetPmSizeAsEnum(float pmSize)
    {
        try
        {
            // Comparing against float.Epsilon amounts to exact equality, so only exactly matching
            // values map to a named size. The 0.0 that GetPmSizeAsFloat gives for TSP, and every
            // other value, fall through to TSP.
            return Math.Abs(pmSize - 1.0f) < float.Epsilon ? PmSizes.PM1
                : Math.Abs(pmSize - 2.5f) < float.Epsilon ? PmSizes.PM25
                : Math.Abs(pmSize - 4.25f) < float.Epsilon ? PmSizes.PM425
                : Math.Abs(pmSize - 10.0f) < float.Epsilon ? PmSizes.PM10
                : PmSizes.TSP;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "XdOneComplianceCheckService.GetPmSizeAsEnum");
            throw;
        }
    }
}

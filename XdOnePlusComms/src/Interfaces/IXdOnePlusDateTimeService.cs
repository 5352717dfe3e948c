/*
 * Converts between device byte timestamps and DateTimeOffset, taking a model where encodings are
 * requested per model, and builds time-setting payloads. Separate decoders handle telemetry,
 * event, shift-summary start and end, and compliance-check deadline fields.
 * GetUtcNowWithLocalTimeOffset supplies the current time with an offset.
 */
using System;
using System.Collections.Generic;
using XdOnePlusComms.Enums;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusDateTimeService
{
    DateTimeOffset GetUtcNowWithLocalTimeOffset();

    DateTimeOffset GetDateTime(XdOneModels model, byte[] data);

    List<byte> SetDateTime(XdOneModels model);

    List<byte> GenerateFutureDeadlineDateTime();
    
    DateTimeOffset GenerateTelemetryTimestamp(XdOneModels model, byte[] data);
    
    DateTimeOffset GenerateEventTimestamp(XdOneModels model, byte[] data);
    
    DateTimeOffset GenerateShiftSummaryStartTimestamp(byte[] data);
    
    DateTimeOffset GenerateShiftSummaryEndTimestamp(byte[] data);

    DateTimeOffset GenerateComplianceCheckDeadline(byte[] data);
}

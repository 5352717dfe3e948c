/*
 * Turns raw device bytes into telemetry records, live ones using both model and Units, others the
 * model alone; a separate call reads an events count.
 */
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Models;

namespace XdOnePlusComms.Interfaces
{
    public interface IXdOnePlusTelemetryService
    {
        XdOnePlusTelemetry GenerateLiveTelemetry(XdOneModels model, byte[] data, Units units);
        XdOnePlusTelemetry GenerateTelemetry(XdOneModels model, byte[] data);
        XdOnePlusEventsCount GetTelemetryCount(byte[] data);
    }
}

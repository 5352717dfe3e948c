/*
 * Declares a telemetry record that adds twelve float readings to the timestamp and location
 * members it inherits, a Live, Stel and Twa value for each of four Pm sizes, plus Tsp and Status.
 */
using Jalmebex.Particulates.Enums;

namespace XdOnePlusComms.Interfaces
{
    public interface IXdOnePlusTelemetry : ITimestamp, ILocation
    {
        float Pm1Live { get; set; }
        float Pm25Live { get; set; }
        float Pm425Live { get; set; }
        float Pm10Live { get; set; }
        float Pm1Stel { get; set; }
        float Pm25Stel { get; set; }
        float Pm425Stel { get; set; }
        float Pm10Stel { get; set; }
        float Pm1Twa { get; set; }
        float Pm25Twa { get; set; }
        float Pm425Twa { get; set; }
        float Pm10Twa { get; set; }
        /// <summary>
        /// Tsp is the one reading typed uint, so it holds no fraction or negative value.
        /// </summary>
        uint Tsp { get; set; }
        Status Status { get; set; }
    }
}

/*
 * Immutable set of four calibration factors; each one defaults to 1.0 when it is not given.
 */
namespace XdOnePlusComms.Models
{
    public record XdOnePlusCalibrationMultiplier(float CalibrationOne = 1.0f, float CalibrationTwo = 1.0f, float CalibrationThree = 1.0f, float CalibrationFour = 1.0f)
    {
        public override string ToString()
        {
            return $"Cal One:{CalibrationOne} Cal Two:{CalibrationTwo}, Cal Three:{CalibrationThree}, Cal Four:{CalibrationFour}";
        }
    }
}

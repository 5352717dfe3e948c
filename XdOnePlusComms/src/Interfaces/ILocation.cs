/*
 * Latitude and longitude as single-precision floats for records that carry a position.
 */
namespace XdOnePlusComms.Interfaces
{
    public interface ILocation
    {
        float Latitude { get; set; }
        float Longitude { get; set; }
    }
}

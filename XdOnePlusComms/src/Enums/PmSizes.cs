/*
 * Particle size fractions PM1, PM2.5, PM4.25, PM10 and TSP, with display labels; PM425 shows as
 * "PM 4.25".
 */
using System.ComponentModel.DataAnnotations;

namespace XdOnePlusComms.Enums;

public enum PmSizes
{
    [Display(Name = "PM 1.0")]
    PM1,
    [Display(Name = "PM 2.5")]
    PM25,
    [Display(Name = "PM 4.25")]
    PM425,
    [Display(Name = "PM 10.0")]
    PM10,
    [Display(Name = "TSP")]
    TSP
}

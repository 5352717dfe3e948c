/*
 * Supported device models; many comms and service calls take one as a parameter.
 */
using System.ComponentModel.DataAnnotations;

namespace XdOnePlusComms.Enums;

public enum XdOneModels
{
    [Display(Name = "XD ONE")]
    XdOne,
    [Display(Name = "XD1+")]
    XdOnePlus
}

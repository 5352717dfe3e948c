/*
 * Reads the DisplayAttribute name of any enum value through reflection.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace XdOnePlusComms.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            // Looks up the member whose name ToString returns, so an undefined number or a
            // combined flags value finds no member; with no member or no Display attribute the
            // result is an empty string, never null.
            return enumValue.GetType()?.GetMember(enumValue.ToString())?.FirstOrDefault()?.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? string.Empty;
        }
    }
}

/*
 * Flattens a ShiftSummary into a grid row for one particle size. The constructor copies that
 * size's STEL and TWA values into Stel and Twa, while the serial and start and end times read
 * through to the wrapped summary.
 */
using System;
using BreatheLite.Core.Models;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace BreatheLite.Razor.ViewModels
{
    public class ShiftSummaryViewModel
    {
        public string DeviceName { get; init; } = string.Empty;
        public ShiftSummary ShiftSummary { get; init; } = null!;
        public string Serial => ShiftSummary.Serial;
        public DateTime StartTime => ShiftSummary.StartTime;
        public DateTime EndTime => ShiftSummary.EndTime;
        public float Stel { get; set; }
        public float Twa { get; set; }
        public ShiftSummaryViewModel(string name, ShiftSummary shiftSummary, PmSizes pmSize)
        {
            DeviceName = name;
            ShiftSummary = shiftSummary;
            // A PmSizes value not listed here leaves Stel and Twa at zero; PM25, for example,
            // copies Pm25Stel and Pm25Twa.
            switch (pmSize)
            {
                case PmSizes.PM1:
                    Stel = shiftSummary.Pm1Stel;
                    Twa = shiftSummary.Pm1Twa;
                    break;
                case PmSizes.PM25:
                    Stel = shiftSummary.Pm25Stel;
                    Twa = shiftSummary.Pm25Twa;
                    break;
                case PmSizes.PM425:
                    Stel = shiftSummary.Pm425Stel;
                    Twa = shiftSummary.Pm425Twa;
                    break;
                case PmSizes.PM10:
                    Stel = shiftSummary.Pm10Stel;
                    Twa = shiftSummary.Pm10Twa;
                    break;
            }
        }
    }
}

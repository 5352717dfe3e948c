/*
 * Editable device configuration: TWA and STEL periods and thresholds, mode, last check, log rate,
 * density, PM size, units and minimum shift time.
 */
using System;
using System.Collections.Generic;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;

namespace XdOnePlusComms.Interfaces;

public interface IXdOnePlusSettings
{
    int TwaPeriod { get; set; }
    
    float TwaThreshold { get; set; }
    
    int StelPeriod { get; set; }
    
    float StelThreshold { get; set; }
    
    OperatingMode OperatingMode { get; set; }
    
    DateTime LastComplianceCheck { get; set; }
    
    int LogRate { get; set; }
    
    float ParticleDensity { get; set; }
    
    PmSizes PmSize { get; set; }

    /// <summary>
    /// SupportedUnits and DefaultUnit are init-only, so they are fixed once the object is built,
    /// while SelectedUnit can change afterwards.
    /// </summary>
    List<Units> SupportedUnits { get; init; }

    Units DefaultUnit { get; init; }

    Units SelectedUnit { get; set; }

    ushort MinimumShiftTime { get; set; }
}

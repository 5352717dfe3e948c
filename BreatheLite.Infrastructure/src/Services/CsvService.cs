/*
 * Writes particulate telemetry for a device to semicolon-separated CSV files in the data folder.
 * ExportAsync fetches stored telemetry for a date range through the telemetry service. It replaces
 * the file with a header that also carries thresholds, device name and units, appends one row per
 * reading for a single PM size, then opens the file with the system's associated program.
 * ExportLiveReading instead appends one row of all PM sizes per call and writes the header only
 * when the file does not yet exist. Both build the file name from the device name and the current
 * time to the second. Every helper logs its own failure and rethrows, so one error can be logged
 * at several levels.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using XdOnePlusComms.Enums;
using XdOnePlusComms.Interfaces;

namespace BreatheLite.Infrastructure.Services;

public sealed class CsvService : ICsvService
{
    private readonly ITelemetryService _telemetryService;
    private readonly ILogger<CsvService> _logger;

    public CsvService(ITelemetryService telemetryService, ILogger<CsvService> logger)
    {
        _telemetryService = telemetryService;
        _logger = logger;
    }

    /// <summary>
    /// Returns false only when the telemetry service gives null; an empty list still produces and
    /// opens a file that holds just the header.
    /// </summary>
    public async Task<bool> ExportAsync(XdOneDevice device, PmSizes pmSize, Units units, DateTime startDate, DateTime endDate)
    {
        try
        {
            ArgumentNullException.ThrowIfNull(device, nameof(device));
                
            var telemetries = await _telemetryService.GetAsync(device.Serial, startDate, endDate, units, false);

            if (telemetries is null)
            {
                return false;
            }
            
            // The name includes the current second, so the delete only removes a file for the same
            // device created within that same second.
            string filename = GenerateFilename(device);
                
            DeleteFile(filename);
            // The header has to come before the rows, because WriteCsvHeader replaces the file
            // contents while WriteCsvData only appends.
            WriteCsvHeader(filename, GenerateCsvHeaderText(pmSize, device, units));
            
            foreach (var telemetry in telemetries)
            {
                // Each row reopens the file and appends to it, so rows keep the order in which the
                // telemetry service returned them.
                WriteCsvData(filename, GenerateCsvText(device, telemetry, pmSize));   
            }
            
            OpenFile(filename);

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "CsvService.Export");
            throw;
        }
    }

    /// <summary>
    /// Each call writes one row of PM 1, 2.5, 4.25 and 10 live, STEL and TWA values. Because the
    /// file name changes every second, calls within the same second append to one file, and a call
    /// in a new second starts a fresh file with its own header. The file is not opened afterwards.
    /// </summary>
    public bool ExportLiveReading(XdOneDevice device, IXdOnePlusTelemetry telemetry)
    {
        try
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (telemetry is null)
            {
                throw new ArgumentNullException(nameof(telemetry));
            }

            string filename = GenerateFilename(device);

            if (!File.Exists(filename))
            {
                WriteCsvHeader(filename, GenerateLiveTelemetryCsvHeaderText(device));
            }
            
            WriteCsvData(filename, GenerateLiveReadingCsvText(telemetry));

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.Export");
            throw;
        }
    }

    /// <summary>
    /// A missing file is skipped; a file that cannot be deleted throws after logging.
    /// </summary>
    private bool DeleteFile(string file)
    {
        try
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.DeleteFile");
            throw;
        }
    }

    /// <summary>
    /// Builds one line: the Timestamp column, a column for the chosen PM size, then STEL and TWA,
    /// followed by label and value pairs for the two thresholds, the device name and the export
    /// units. For TSP on a model other than XdOnePlus no size column is added, and an unrecognised
    /// size yields an Error column.
    /// </summary>
    private string GenerateCsvHeaderText(PmSizes pmSize, XdOneDevice device, Units units)
    {
        try
        {
            StringBuilder csvText = new();

            csvText.Append("Timestamp;");

            switch (pmSize)
            {
                case PmSizes.PM1:
                    csvText.Append("PM 1;");
                    break;
                case PmSizes.PM25:
                    csvText.Append("PM 2.5;");
                    break;
                case PmSizes.PM425:
                    csvText.Append("PM 4.25;");
                    break;
                case PmSizes.PM10:
                    csvText.Append("PM 10;");
                    break;
                case PmSizes.TSP:
                {
                    if (device.Model is XdOneModels.XdOnePlus)
                    {
                        csvText.Append("TSP (Counts);");
                    }

                    break;
                }
                default:
                    csvText.Append("Error;");
                    break;
            }
            
            csvText.Append("STEL;");
            
            csvText.Append("TWA;");

            // The device holds its thresholds in its own units; they are written in the export's
            // units, as the Excel export writes them.
            float ConvertThreshold(float threshold) => units == device.Units ? threshold : units == Units.mg_m3 ? threshold / 1000 : threshold * 1000;

            csvText.Append("STEL Threshold;");
            // With export units mg_m3 and a device threshold of 500 in other units, 0.5 is
            // written. Exporting in any other unit from a device set to mg_m3 multiplies by 1000,
            // so 0.5 becomes 500. When the units match, the value is written unchanged.
            csvText.Append($"{ConvertThreshold(device.StelThreshold)};");
            
            csvText.Append("TWA Threshold;");
            csvText.Append($"{ConvertThreshold(device.TwaThreshold)};");

            csvText.Append("Device Name;");
            csvText.Append($"{device.Name};");

            csvText.Append("Units;");
            // The units value ends the line without a trailing semicolon, unlike the fields before
            // it.
            csvText.Append($"{units.GetDisplayName()}");
            
            csvText.Append(Environment.NewLine);

            return csvText.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.GenerateCsvHeaderText");
            throw;
        }
    }
    
    /// <summary>
    /// Lists live, STEL and TWA columns for all four PM sizes in a fixed order that
    /// GenerateLiveReadingCsvText has to follow. A TSP column is added only for the XdOnePlus
    /// model.
    /// </summary>
    private string GenerateLiveTelemetryCsvHeaderText(XdOneDevice device)
    {
        try
        {
            StringBuilder csvText = new();

            csvText.Append("Timestamp;");
            
            csvText.Append("PM 1 Live;");
            csvText.Append("PM 1 STEL;");
            csvText.Append("PM 1 TWA;");
            
            csvText.Append("PM 2.5 Live;");
            csvText.Append("PM 2.5 STEL;");
            csvText.Append("PM 2.5 TWA;");
            
            csvText.Append("PM 4.25 Live;");
            csvText.Append("PM 4.25 STEL;");
            csvText.Append("PM 4.25 TWA;");
            
            csvText.Append("PM 10 Live;");
            csvText.Append("PM 10 STEL;");
            csvText.Append("PM 10 TWA;");

            if (device.Model is XdOneModels.XdOnePlus)
            {
                csvText.Append("TSP (Counts);");
            }

            csvText.Append(Environment.NewLine);

            return csvText.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.GenerateLiveTelemetryCsvHeaderText");
            throw;
        }
    }

    /// <summary>
    /// Returns an empty string for a null reading, so WriteCsvData then appends nothing. Values are
    /// interpolated with the current culture, and the semicolon delimiter keeps a comma decimal
    /// separator from splitting a field.
    /// </summary>
    private string GenerateCsvText(XdOneDevice device, Telemetry telemetry, PmSizes pmSize)
    {
        try
        {
            StringBuilder csvText = new();
           
            if (telemetry is not null)
            {
                // The stored timestamp is shown in local time with an invariant format, so its
                // digits and separators do not depend on the machine's culture.
                csvText.Append($"{telemetry.Timestamp.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}");
                csvText.Append(';');
                
                switch (pmSize)
                {
                    case PmSizes.PM1:
                        csvText.Append($"{telemetry.Pm1Live};");
                        csvText.Append($"{telemetry.Pm1Stel};");
                        csvText.Append($"{telemetry.Pm1Twa}");
                        break;
                    case PmSizes.PM25:
                        csvText.Append($"{telemetry.Pm25Live};");
                        csvText.Append($"{telemetry.Pm25Stel};");
                        csvText.Append($"{telemetry.Pm25Twa}");
                        break;
                    case PmSizes.PM425:
                        csvText.Append($"{telemetry.Pm425Live};");
                        csvText.Append($"{telemetry.Pm425Stel};");
                        csvText.Append($"{telemetry.Pm425Twa}");
                        break;
                    case PmSizes.PM10:
                        csvText.Append($"{telemetry.Pm10Live};");
                        csvText.Append($"{telemetry.Pm10Stel};");
                        csvText.Append($"{telemetry.Pm10Twa}");
                        break;
                    case PmSizes.TSP:
                        // For TSP the row holds the TSP count followed by X placeholders where
                        // STEL and TWA would be; a model other than XdOnePlus gets only the
                        // timestamp on its row.
                        if (device.Model is XdOneModels.XdOnePlus)
                        {
                            csvText.Append($"{telemetry.Tsp};");
                            csvText.Append("X;");
                            csvText.Append('X');
                        }
                        break;
                    // Unknown sizes fill all three value columns with X, so the row keeps the same
                    // column count as the header's Error, STEL and TWA columns.
                    default:
                        csvText.Append("X;");
                        csvText.Append("X;");
                        csvText.Append('X');
                        break;
                }
                
                csvText.Append(Environment.NewLine);
            }

            return csvText.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.GenerateCsvText");
            throw;
        }
    }

    private string GenerateLiveReadingCsvText(IXdOnePlusTelemetry telemetry)
    {
        try
        {
            StringBuilder csvText = new();
           
            if (telemetry is not null)
            {
                // No culture is passed here, and in .NET a slash in a custom format is replaced by
                // the current culture's date separator, so the date part can differ between
                // machines.
                csvText.Append($"{telemetry.Timestamp.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss")}");
                csvText.Append(';');
                
                csvText.Append($"{telemetry.Pm1Live};");
                csvText.Append($"{telemetry.Pm1Stel};");
                csvText.Append($"{telemetry.Pm1Twa};");
                
                csvText.Append($"{telemetry.Pm25Live};");
                csvText.Append($"{telemetry.Pm25Stel};");
                csvText.Append($"{telemetry.Pm25Twa};");
                
                csvText.Append($"{telemetry.Pm425Live};");
                csvText.Append($"{telemetry.Pm425Stel};");
                csvText.Append($"{telemetry.Pm425Twa};");
                
                csvText.Append($"{telemetry.Pm10Live};");
                csvText.Append($"{telemetry.Pm10Stel};");
                csvText.Append($"{telemetry.Pm10Twa}");
                
                csvText.Append(Environment.NewLine);
            }

            return csvText.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.GenerateLiveReadingCsvText");
            throw;
        }
    }
    
    private void WriteCsvData(string filename, string csvText)
    {
        try
        {
            File.AppendAllText(filename, csvText);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.WriteCsvData");
            throw;
        }
    }

    private void WriteCsvHeader(string filename, string headerText)
    {
        try
        {
            File.WriteAllText(filename, headerText);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.WriteCsvHeader");
            throw;
        }
    }

    /// <summary>
    /// UseShellExecute hands the path to the operating system shell, which opens the CSV in
    /// whatever program is associated with the extension; without it, Start would try to run the
    /// file itself as a program.
    /// </summary>
    private void OpenFile(string filename)
    {
        try
        {
            Process proc = new Process();

            proc.StartInfo = new ProcessStartInfo(filename)
            {
                UseShellExecute = true
            };
            
            proc.Start();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.OpenFile");
            throw;
        }
    }

    /// <summary>
    /// Joins the data path, the device name, a dash and the local time to the second with no
    /// separator between the path and the name, so DataFilePath has to end with a directory
    /// separator for the file to land inside that folder. For example, a device named Bay 3
    /// exported at 14:05:09 gets a name ending in "Bay 3 - &lt;date&gt; 14-05-09.csv".
    /// </summary>
    private string GenerateFilename(XdOneDevice device)
    {
        try
        {
            return MultiPlatform.DataFilePath
                   + device.Name
                   + " - "
                   + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss")
                   + ".csv";
        }
        catch (Exception e)
        {
            _logger.LogError(e, "CsvService.GenerateFilename");
            throw;
        }
    }
}

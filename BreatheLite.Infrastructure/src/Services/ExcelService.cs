/*
 * Exports particulate telemetry to Excel workbooks with ClosedXML, saves each workbook under a
 * timestamped name and then opens the file with the operating system's default handler. One export
 * path builds a sheet per device over a date range, with every PM size, the STEL/TWA thresholds
 * and, on the XdOnePlus model, TSP. The other builds a single sheet for an in-cab test, holding
 * one PM size against its minimum and maximum. Each sheet has device details in row 1, column
 * labels in row 2 and one telemetry reading per row from row 3, and the header and row writers
 * must use the same column layout. Errors are logged and rethrown, except in ConvertThreshold,
 * which logs and returns 0.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using ClosedXML.Excel;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Jalmebex.Particulates.Enums;
using Jalmebex.Particulates.Extensions;
using XdOnePlusComms.Enums;

namespace BreatheLite.Infrastructure.Services;

public class ExcelService : IExcelService
{
    private readonly ITelemetryService _telemetryService;
    private readonly ILogger<ExcelService> _logger;

    public ExcelService(ITelemetryService telemetryService, ILogger<ExcelService> logger)
    {
        _telemetryService = telemetryService;
        _logger = logger;
    }

    /// <summary>
    /// When devices is null or empty, no file is saved or opened and the method still returns true.
    /// Because every failure is rethrown, the method never returns false. Device names are joined
    /// with no separator to form the file name, so devices "A" and "B" give "AB -
    /// &lt;timestamp&gt;.xlsx".
    /// </summary>
    public async Task<bool> ExportAsync(List<XdOneDevice> devices, DateTime startDate, DateTime endData, Units units)
    {
        try
        {
            var workbook = new XLWorkbook();
            var fileNameBuilder = new StringBuilder();

            if (devices is not null && devices.Count > 0)
            {
                foreach (var device in devices)
                {
                    fileNameBuilder.Append(device.Name);

                    // The sheet name is made valid and unique, so devices sharing a name each get
                    // their own sheet.
                    var worksheet = workbook.Worksheets.Add(GetWorksheetName(workbook.Worksheets, device.Name));
                    GenerateWorksheetHeader(device, worksheet, units);

                    // The row counter restarts for every device because each device writes to its
                    // own sheet.
                    var row = TelemetryStartRow;
                    // Telemetry is requested in the export units, while thresholds are converted
                    // separately per row in AddTelemetryToWorksheet.
                    var telemetries = await _telemetryService.GetAsync(device.Serial, startDate, endData, units, false);
                    foreach (var telemetry in telemetries)
                    {
                        AddTelemetryToWorksheet(worksheet, device, telemetry, row, units);
                        row++;
                    }
                }

                var filename = GenerateFilename(fileNameBuilder.ToString());
                // The workbook is saved only once every device sheet has been filled, so a failure
                // partway through leaves no file behind.
                workbook.SaveAs(filename);

                //Open the export for the user
                OpenFile(filename);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(ExcelService)}.{nameof(ExportAsync)}");
            throw;
        }
    }

    /// <summary>
    /// Only device is null-checked, and inCabTest is dereferenced without a check. The export is
    /// fixed to µg/m3, the time span comes from the test, and the file takes the test name rather
    /// than the device name.
    /// </summary>
    public async Task<bool> ExportAsync(XdOneDevice device, InCabTest inCabTest)
    {
        try
        {
            var workbook = new XLWorkbook();
            var fileNameBuilder = new StringBuilder();

            if (device is not null)
            {
                fileNameBuilder.Append(inCabTest.Name);

                var worksheet = workbook.Worksheets.Add(GetWorksheetName(workbook.Worksheets, device.Name));
                // The header and the rows below must agree on which PM size goes in column 2, and
                // both switch on inCabTest.PmSize to decide it.
                GenerateTestWorksheetHeader(device, inCabTest, worksheet, Units.µg_m3);

                var row = TelemetryStartRow;
                var telemetries = await _telemetryService.GetAsync(device.Serial, inCabTest.Start, inCabTest.End, Units.µg_m3, true);
                foreach (var telemetry in telemetries)
                {
                    AddTestTelemetryToWorksheet(worksheet, inCabTest, telemetry, row);
                    row++;
                }

                var filename = GenerateFilename(fileNameBuilder.ToString());
                workbook.SaveAs(filename);

                //Open the export for the user
                OpenFile(filename);
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(ExcelService)}.{nameof(ExportAsync)}");
            throw;
        }
    }

    /// <summary>
    /// Row 1 holds label/value pairs in columns 1 to 4, so Pm1LiveColumn is used here only as
    /// column 2. The TSP label is added only for XdOnePlus, which matches the condition in
    /// AddTelemetryToWorksheet so that labels and values stay aligned.
    /// </summary>
    private bool GenerateWorksheetHeader(XdOneDevice device, IXLWorksheet worksheet, Units units)
    {
        try
        {
            //Add the values
            worksheet.Cell(DeviceDetailsRow, TimestampColumn).Value = "Device";
            worksheet.Cell(DeviceDetailsRow, Pm1LiveColumn).Value = device.Name;
            worksheet.Cell(DeviceDetailsRow, 3).Value = "Units";
            worksheet.Cell(DeviceDetailsRow, 4).Value = units.GetDisplayName();

            worksheet.Cell(HeaderRow, TimestampColumn).Value = "Timestamp";
            worksheet.Cell(HeaderRow, Pm1LiveColumn).Value = "PM 1 Live";
            worksheet.Cell(HeaderRow, Pm1StelColumn).Value = "PM 1 STEL";
            worksheet.Cell(HeaderRow, Pm1TwaColumn).Value = "PM 1 TWA";
            worksheet.Cell(HeaderRow, Pm25LiveColumn).Value = "PM 2.5 Live";
            worksheet.Cell(HeaderRow, Pm25StelColumn).Value = "PM 2.5 STEL";
            worksheet.Cell(HeaderRow, Pm25TwaColumn).Value = "PM 2.5 TWA";
            worksheet.Cell(HeaderRow, Pm425LiveColumn).Value = "PM 4.25 Live";
            worksheet.Cell(HeaderRow, Pm425StelColumn).Value = "PM 4.25 STEL";
            worksheet.Cell(HeaderRow, Pm425TwaColumn).Value = "PM 4.25 TWA";
            worksheet.Cell(HeaderRow, Pm10LiveColumn).Value = "PM 10.0 Live";
            worksheet.Cell(HeaderRow, Pm10StelColumn).Value = "PM 10.0 STEL";
            worksheet.Cell(HeaderRow, Pm10TwaColumn).Value = "PM 10.0 TWA";
            worksheet.Cell(HeaderRow, PmStelThresholdColumn).Value = "STEL Threshold";
            worksheet.Cell(HeaderRow, PmTwaThresholdColumn).Value = "TWA Threshold";

            if (device.Model == XdOneModels.XdOnePlus)
            {
                worksheet.Cell(HeaderRow, TspColumn).Value = "TSP (Counts)";
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(GenerateWorksheetHeader)}");
            throw;
        }
    }

    /// <summary>
    /// Writes one reading across columns 1 to 15, plus column 16 for XdOnePlus. Thresholds are
    /// converted again on every row, so each row repeats the same two threshold values.
    /// </summary>
    public bool AddTelemetryToWorksheet(IXLWorksheet worksheet, XdOneDevice device, Telemetry telemetry, int row, Units units)
    {
        try
        {
            SetTimestampCell(worksheet, row, TimestampColumn, telemetry.Timestamp);
            worksheet.Cell(row, Pm1LiveColumn).Value = telemetry.Pm1Live;
            worksheet.Cell(row, Pm1StelColumn).Value = telemetry.Pm1Stel;
            worksheet.Cell(row, Pm1TwaColumn).Value = telemetry.Pm1Twa;
            worksheet.Cell(row, Pm25LiveColumn).Value = telemetry.Pm25Live;
            worksheet.Cell(row, Pm25StelColumn).Value = telemetry.Pm25Stel;
            worksheet.Cell(row, Pm25TwaColumn).Value = telemetry.Pm25Twa;
            worksheet.Cell(row, Pm425LiveColumn).Value = telemetry.Pm425Live;
            worksheet.Cell(row, Pm425StelColumn).Value = telemetry.Pm425Stel;
            worksheet.Cell(row, Pm425TwaColumn).Value = telemetry.Pm425Twa;
            worksheet.Cell(row, Pm10LiveColumn).Value = telemetry.Pm10Live;
            worksheet.Cell(row, Pm10StelColumn).Value = telemetry.Pm10Stel;
            worksheet.Cell(row, Pm10TwaColumn).Value = telemetry.Pm10Twa;
            // Thresholds are stored in the device's own units and are rescaled to the export
            // units. For example, a device set to mg/m3 with a STEL of 0.5, exported in µg/m3,
            // shows 500.
            worksheet.Cell(row, PmStelThresholdColumn).Value = ConvertThreshold(device, units, device.StelThreshold);
            worksheet.Cell(row, PmTwaThresholdColumn).Value = ConvertThreshold(device, units, device.TwaThreshold);

            if (device.Model == XdOneModels.XdOnePlus)
            {
                worksheet.Cell(row, TspColumn).Value = telemetry.Tsp;
            }

            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(AddTelemetryToWorksheet)}");
            throw;
        }
    }

    #region InCabTest

    /// <summary>
    /// Row 1 adds the test name as a fifth and sixth column. If PmSize matches no case, the header
    /// in column 2 stays blank, and AddTestTelemetryToWorksheet likewise leaves that column empty.
    /// </summary>
    private bool GenerateTestWorksheetHeader(XdOneDevice device, InCabTest inCabTest, IXLWorksheet worksheet, Units units)
    {
        try
        {
            //Add the values
            worksheet.Cell(DeviceDetailsRow, TimestampColumn).Value = "Device";
            worksheet.Cell(DeviceDetailsRow, 2).Value = device.Name;
            worksheet.Cell(DeviceDetailsRow, 3).Value = "Units";
            worksheet.Cell(DeviceDetailsRow, 4).Value = units.GetDisplayName();
            worksheet.Cell(DeviceDetailsRow, 5).Value = "Test Name";
            worksheet.Cell(DeviceDetailsRow, 6).Value = inCabTest.Name ?? "";

            worksheet.Cell(HeaderRow, TimestampColumn).Value = "Timestamp";
            switch (inCabTest.PmSize)
            {
                case PmSizes.PM1:
                    worksheet.Cell(HeaderRow, 2).Value = "PM 1.0 Live"; break;
                case PmSizes.PM25:
                    worksheet.Cell(HeaderRow, 2).Value = "PM 2.5 Live"; break;
                case PmSizes.PM425:
                    worksheet.Cell(HeaderRow, 2).Value = "PM 4.25 Live"; break;
                case PmSizes.PM10:
                    worksheet.Cell(HeaderRow, 2).Value = "PM 10 Live"; break;
                default:
                    break;
            }
            worksheet.Cell(HeaderRow, 3).Value = "Min Threshold";
            worksheet.Cell(HeaderRow, 4).Value = "Max Threshold Threshold";
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(GenerateTestWorksheetHeader)}");
            throw;
        }
    }

    /// <summary>
    /// This writer uses literal columns 2 to 4, not the column constants, because the test sheet
    /// has its own narrower layout. The test minimum and maximum are repeated on every row beside
    /// each reading.
    /// </summary>
    public bool AddTestTelemetryToWorksheet(IXLWorksheet worksheet, InCabTest inCabTest, Telemetry telemetry, int row)
    {
        try
        {
            SetTimestampCell(worksheet, row, TimestampColumn, telemetry.Timestamp);
            switch (inCabTest.PmSize)
            {
                case PmSizes.PM1:
                    worksheet.Cell(row, 2).Value = telemetry.Pm1Live; break;
                case PmSizes.PM25:
                    worksheet.Cell(row, 2).Value = telemetry.Pm25Live; break;
                case PmSizes.PM425:
                    worksheet.Cell(row, 2).Value = telemetry.Pm425Live; break;
                case PmSizes.PM10:
                    worksheet.Cell(row, 2).Value = telemetry.Pm10Live; break;
                default:
                    break;
            }
            worksheet.Cell(row, 3).Value = inCabTest.Minimum;
            worksheet.Cell(row, 4).Value = inCabTest.Maximum;
            return true;
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(AddTestTelemetryToWorksheet)}");
            throw;
        }
    }
    #endregion

    /// <summary>
    /// UseShellExecute makes the operating system open the .xlsx file with its associated
    /// application instead of trying to run it as a program. A failure here is rethrown, so
    /// ExportAsync can throw after the file has already been saved.
    /// </summary>
    private void OpenFile(string filename)
    {
        //Open the export for the user

        try
        {
            var p = new Process()
            {
                StartInfo = new ProcessStartInfo(filename)
                {
                    UseShellExecute = true
                }
            };
            p.Start();
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(OpenFile)}");
            throw;
        }
    }

    private string GenerateFilename(string name)
    {
        try
        {
            // The name is appended directly to the data path, with no separator added between
            // them. The timestamp uses the local time and hyphens instead of colons, because
            // colons are not allowed in Windows file names.
            return $"{MultiPlatform.DataFilePath}{name} - {DateTime.Now:yyyy-MM-dd HH-mm-ss}.xlsx";
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(GenerateFilename)}");
            throw;
        }
    }

    /// <summary>
    /// If the export unit matches the device unit, the value is returned unchanged. Otherwise it is
    /// scaled by 1000: a device in µg/m3 with a threshold of 500, exported in mg/m3, gives 0.5. Any
    /// other export unit yields 0, and an exception also yields 0 instead of being rethrown.
    /// </summary>
    private float ConvertThreshold(XdOneDevice device, Units units, float threshold)
    {
        try
        {
            return units switch
            {
                Units.µg_m3 => device.Units == Units.µg_m3 ? threshold : threshold * 1000,
                Units.mg_m3 => device.Units == Units.mg_m3 ? threshold : threshold / 1000,
                _ => 0
            };
        }
        catch (Exception e)
        {
            _logger.LogError(e, $"{nameof(ExcelService)}.{nameof(ConvertThreshold)}");
            return 0;
        }
    }

    /// <summary>
    /// The name is cleaned and cut to 31 characters. If a sheet with that name already exists, a
    /// suffix " (n)" is appended, starting at 2, and the base is shortened so that the whole name
    /// still fits. Two devices named "Cab/1" therefore get "Cab_1" and "Cab_1 (2)".
    /// </summary>
    private static string GetWorksheetName(IXLWorksheets worksheets, string name)
    {
        // Spreadsheet sheet names are limited to 31 characters and may not hold : \ / ? * [ ]
        const int maxLength = 31;
        var builder = new StringBuilder(name);
        foreach (var c in new[] { ':', '\\', '/', '?', '*', '[', ']' })
        {
            builder.Replace(c, '_');
        }
        var cleaned = builder.ToString();
        var candidate = cleaned.Substring(0, Math.Min(cleaned.Length, maxLength));
        var number = 2;
        // The number keeps rising until a free name is found, so a third "Cab/1" becomes "Cab_1
        // (3)".
        while (worksheets.Contains(candidate))
        {
            var suffix = $" ({number++})";
            candidate = cleaned.Substring(0, Math.Min(cleaned.Length, maxLength - suffix.Length)) + suffix;
        }
        return candidate;
    }

    private static void SetTimestampCell(IXLWorksheet worksheet, int row, int column, DateTime timestamp)
    {
        // DateTime.ToLocalTime treats a value of Unspecified kind as UTC, so timestamps are
        // assumed to be UTC or already marked as local.
        var localTimestamp = timestamp.ToLocalTime();
        var cell = worksheet.Cell(row, column);
        // The timestamp is stored as a date value rather than text, so Excel can sort and chart
        // it. In the format string, "mm" after "hh" is read as minutes.
        cell.Value = localTimestamp;
        cell.Style.DateFormat.Format = "yyyy-mm-dd hh:mm:ss";
    }

/// <summary>
/// These columns lay out the full device export. TspColumn is filled only for XdOnePlus devices.
/// </summary>
private const int TimestampColumn = 1;
private const int Pm1LiveColumn = 2;
private const int Pm1StelColumn = 3;
private const int Pm1TwaColumn = 4;
private const int Pm25LiveColumn = 5;
private const int Pm25StelColumn = 6;
private const int Pm25TwaColumn = 7;
private const int Pm425LiveColumn = 8;
private const int Pm425StelColumn = 9;
private const int Pm425TwaColumn = 10;
private const int Pm10LiveColumn = 11;
private const int Pm10StelColumn = 12;
private const int Pm10TwaColumn = 13;
private const int PmStelThresholdColumn = 14;
private const int PmTwaThresholdColumn = 15;
private const int TspColumn = 16;
/// <summary>
/// The three layout rows are shared by both sheet types, and data starts directly below the column
/// labels.
/// </summary>
private const int DeviceDetailsRow = 1;
private const int HeaderRow = 2;
private const int TelemetryStartRow = 3;
}

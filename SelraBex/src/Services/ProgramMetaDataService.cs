/*
 * Extracts three metadata fields from the first line of a tdfu file, after confirming the file's
 * extension.
 */
using Microsoft.Extensions.Logging;
using System;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services
{
    /// <summary>
    /// Service containing the ProgramMetaData related methods
    /// </summary>
    /// <param name="helperService">HelperService</param>
    /// <param name="logger">ILogger</param>
    public class ProgramMetaDataService(IHelperService helperService, ILogger<ProgramMetaDataService> logger) : IProgramMetaDataService
    {
        private readonly IHelperService _helperService = helperService;
        private readonly ILogger<ProgramMetaDataService> _logger = logger;

        public ProgramMetaData? ProcessTdfuFile(string filename)
        {
            try
            {
                // The extension is checked before reading, so a wrong extension throws
                // NotSupportedException without touching the file. The first line is split on '/'
                // and fields 1 to 3 are taken, so "x/a/b/c" gives a, b and c. A file with three or
                // fewer lines returns null.
                return !this._helperService.CheckForTdfuFileExtension(filename)
                    ? throw new NotSupportedException("Invalid file, please select a file with a .tdfu extension")
                    : this._helperService.ReadFile(filename) is string[] file && file.Length > 3 ? new ProgramMetaData(file[0].Split('/')[1], file[0].Split('/')[2], file[0].Split('/')[3]) : null;
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(ProcessTdfuFile));
                throw;
            }
        }
    }
}

/*
 * Provides file helpers for firmware packages: one checks the .tdfu ending of a name, and the
 * other returns a file's lines. Both throw ArgumentNullException for a null or empty name. Both
 * log any failure and rethrow it, so callers see the original exception.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using SelraBex.Interfaces;
using SelraBex.Models;

namespace SelraBex.Services
{
    /// <summary>
    /// Service containing file related helper methods
    /// </summary>
    /// <param name="logger">ILogger</param>
    public class HelperService(ILogger<HelperService> logger) : IHelperService
    {
        private readonly ILogger<HelperService> _logger = logger;

        /// <summary>
        /// Check if the selected file has a tdfu file extension
        /// </summary>
        /// <param name="filename">string</param>
        /// <returns>bool</returns>
        public bool CheckForTdfuFileExtension(string filename)
        {
            try
            {
                // Compares the last five characters exactly, so case matters. For example,
                // "fw.tdfu" passes, "fw.TDFU" fails, and a bare ".tdfu" of length five fails the
                // length check.
                return string.IsNullOrEmpty(filename) ? throw new ArgumentNullException(nameof(filename)) : filename.Length > 5 && filename[^5..] == ".tdfu";
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(CheckForTdfuFileExtension));
                throw;
            }
        }

        public string[] ReadFile(string filename)
        {
            try
            {
                // Reads the whole file into memory, one string per line. A missing file raises
                // FileNotFoundException before any read is attempted.
                return !string.IsNullOrEmpty(filename)
                    ? File.Exists(filename)
                        ? File.ReadAllLines(filename)
                        : throw new FileNotFoundException(nameof(filename))
                    : throw new ArgumentNullException(nameof(filename));
            }
            catch (Exception e)
            {
                this._logger.LogError(e, "{Method}", nameof(ReadFile));
                throw;
            }
        }
    }
}

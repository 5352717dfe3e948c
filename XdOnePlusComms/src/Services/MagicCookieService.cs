using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using XdOnePlusComms.Interfaces;

namespace XdOnePlusComms.Services
{
    /// <summary>
    /// Generates magic cookie values
    /// </summary>
    internal sealed class MagicCookieService : IMagicCookieService
    {
        private readonly ILogger<MagicCookieService> _logger;
        public byte MagicCookie { get; private set; }

        /// <summary>
        /// Initializes a new instance with the specified logger
        /// </summary>
        /// <param name="logger">Logger for diagnostics</param>
        public MagicCookieService(ILogger<MagicCookieService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Generates a random magic cookie value
        /// </summary>
        /// <returns>Generated random magic cookie byte value</returns>
        public byte Generate()
        {
            try
            {
                // The upper bound is exclusive, so the cookie ranges over 0 to 254 and 255 is
                // never produced.
                MagicCookie = Convert.ToByte(RandomNumberGenerator.GetInt32(0, 255));

                return MagicCookie;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "MagicCookieService.Generate");
                throw;
            }
        }
    }
}

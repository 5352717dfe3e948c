using Microsoft.Extensions.Logging;
using SelraBex.Interfaces;

namespace SelraBex.Services;

/// <summary>
/// Provides methods for reading firmware files from the file system for use with bootloader devices.
/// </summary>
/// <remarks>This class is suitable for loading firmware images or similar binary data needed for device flashing
/// operations. Thread safety for file system access is managed per method invocation. For large files, consider the
/// memory implications of reading all bytes at once.</remarks>
public sealed class FileService : IFileService
{
    private readonly ILogger<FileService> _logger;

    /// <summary>
    /// Initializes a new instance of the FileService class with the specified logger.
    /// </summary>
    /// <param name="logger">The logger used to record diagnostic and operational messages for the FileService instance. Cannot be null.</param>
    public FileService(ILogger<FileService> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Reads all lines from the specified text file asynchronously.
    /// </summary>
    /// <param name="filename">The path to the text file to read. Cannot be null or empty.</param>
    /// <returns>An array of strings containing the lines of the file, in the order they appear.</returns>
    /// <exception cref="ArgumentNullException">Thrown if filename is null or empty.</exception>
    /// <exception cref="FileNotFoundException">Thrown if the specified file does not exist.</exception>
    public async Task<string[]> ReadFileAsync(string filename)
    {
        try
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException(nameof(filename));
            if (!File.Exists(filename))
                throw new FileNotFoundException($"The file {filename} could not be found");

            // The file is read as text lines, one per array entry, so a binary image would not
            // come through intact.
            return await File.ReadAllLinesAsync(filename);
        }
        catch (Exception ex)
        {
            // The error is logged and rethrown, so callers still get ArgumentNullException or
            // FileNotFoundException.
            _logger.LogError(ex, "ReadFileAsync");
            throw;
        }
    }

    /// <summary>
    /// Determines whether the specified file has a '.tdfu' extension.
    /// </summary>
    /// <param name="filename">The filename to check for the '.tdfu' extension. Cannot be null or empty.</param>
    /// <returns>true if the file has a '.tdfu' extension; otherwise, false.</returns>
    /// <exception cref="ArgumentNullException">Thrown if filename is null or empty.</exception>
    public bool VerifyFileExtension(string filename)
    {
        try
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException(nameof(filename));

            // Check if the file has a '.tdfu' extension
            if (filename.Length > 5 && filename[^5..] == ".tdfu")
                return true;
            return false;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "VerifyFileExtension");
            throw;
        }
    }
}

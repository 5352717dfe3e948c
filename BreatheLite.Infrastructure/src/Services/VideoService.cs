using System.Diagnostics.CodeAnalysis;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure.Repositories;
using MetadataExtractor;
using MetadataExtractor.Formats.QuickTime;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace BreatheLite.Infrastructure.Services;

/// <summary>
/// Implements the video service.
/// </summary>
public sealed class VideoService : IVideoService
{
    private readonly ILogger<VideoService> _logger;
    private readonly IDbContextFactory<SqliteDbContext> _contextFactory;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="VideoService"/> class.
    /// </summary>
    /// <param name="contextFactory">The context factory.</param>
    /// <param name="logger">The logger.</param>
    /// <exception cref="ArgumentNullException"> when the supplied db context factory is null</exception>
    public VideoService(IDbContextFactory<SqliteDbContext> contextFactory, ILogger<VideoService> logger)
    {
        // Both dependencies are required and are checked once here.
        _contextFactory = contextFactory ?? throw new ArgumentNullException(nameof(contextFactory));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Checks if a <see cref="XdOneVideo"/> already exists.
    /// </summary>
    /// <param name="video">The video.</param>
    /// <returns>True if a <see cref="XdOneVideo"/> already exists; false otherwise.</returns>
    public async Task<bool> CheckIfAlreadyExistsAsync(XdOneVideo video)
    {
        try
        {
            if(video is null)
            {
                throw new ArgumentException("The video details cannot be null.");
            }

            using var context = _contextFactory.CreateDbContext();
            // A duplicate means the same serial number and an exactly equal timestamp. File name
            // and path play no part in the match.
            return await context.XdOneVideos.FirstOrDefaultAsync(s=>s.SerialNo == video.SerialNo && s.TimeStamp==video.TimeStamp) != null;
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(VideoService)}.{nameof(CheckIfAlreadyExistsAsync)}");
            throw;
        }
    }
    
    /// <summary>
    /// Adds a new video to the database.
    /// </summary>
    /// <param name="video">The video</param>
    /// <returns>Returns true if successful; false otherwise</returns>
    public async Task<bool> AddAsync(XdOneVideo video)
    {
        try
        {
            if(video is null)
            {
                throw new ArgumentException("The video details cannot be null.");
            }

            // The existence check and the insert each use their own context. A duplicate returns
            // false without writing anything.
            if (await CheckIfAlreadyExistsAsync(video))
            {
                _logger.LogInformation("Video already exists: {Video}", video.ToString());
                return false;
            }
            
            _logger.LogInformation("Adding video: {Video}", video.ToString());

            using var context = _contextFactory.CreateDbContext();
            
            await context.XdOneVideos.AddAsync(video);
            // True only when at least one row was written.
            return await context.SaveChangesAsync() > 0;
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(VideoService)}.{nameof(AddAsync)}");
            throw;
        }
    }

    /// <summary>
    /// Get all videos associated with the serial number.
    /// </summary>
    /// <param name="serialNo">The serial number of the device.</param>
    /// <returns>A list of all videos associated with the serial number, will be null if none was found.</returns>
    public async Task<List<XdOneVideo>?> GetAllAsync(string serialNo)
    {
        try
        {
            
            using var context = _contextFactory.CreateDbContext();
            
            // Results are ordered by timestamp. When nothing matches, the result is an empty list.
            return await context.XdOneVideos
                .Where(v=>v.SerialNo == serialNo)
                .OrderBy(v=>v.TimeStamp)
                .ToListAsync();
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, nameof(GetAllAsync));
            throw;
        }
    }

    /// <summary>
    /// Get videos associated with the serial number.
    /// </summary>
    /// <param name="serialNo">The serial number of the device.</param>
    /// <param name="startDate">The start date to look for videos.</param>
    /// <param name="endDate">The end date to look for videos.</param>
    /// <returns>A  list of all matching videos; null if none was found.</returns>
    public async Task<List<XdOneVideo>?> GetAsync(string serialNo, DateTime startDate, DateTime endDate)
    {
        try
        {
            // Utc values are used as they are. Local and Unspecified values are converted as local
            // time so they match the UTC timestamps stored for videos.
            var startUtc = startDate.Kind == DateTimeKind.Utc ? startDate : startDate.ToUniversalTime();
            var endUtc = endDate.Kind == DateTimeKind.Utc ? endDate : endDate.ToUniversalTime();

            using var context = _contextFactory.CreateDbContext();
            
            // Both bounds are inclusive and no ordering is applied.
            return await context.XdOneVideos
                .Where(v=>v.SerialNo == serialNo && v.TimeStamp >= startUtc && v.TimeStamp <= endUtc)
                .ToListAsync();
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, nameof(GetAsync));
            throw;
        }
    }
    
    /// <summary>
    /// Get videos associated with the serial number.
    /// </summary>
    /// <param name="serialNo">The serial number of the device.</param>
    /// <param name="timeStamp">The timestamp.</param>
    /// <returns>A  list of all matching videos; null if none was found.</returns>
    public async Task<List<XdOneVideo>?> GetAsync(string serialNo, DateTime timeStamp)
    {
        try
        {
            // Matches only when the stored timestamp is exactly equal after conversion to UTC.
            var timeStampUtc = timeStamp.Kind == DateTimeKind.Utc ? timeStamp : timeStamp.ToUniversalTime();
            
            using var context = _contextFactory.CreateDbContext();
            
            return await context.XdOneVideos
                .Where(v=>v.SerialNo == serialNo && v.TimeStamp == timeStampUtc)
                .ToListAsync();
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, nameof(GetAsync));
            throw;
        }
    }
    
    /// <summary>
    /// Deletes a video.
    /// </summary>
    /// <param name="video">The video to delete.</param>
    /// <returns>True if successful, otherwise false.</returns>
    public async Task<bool> DeleteAsync(XdOneVideo video)
    {
        try
        {
            // The file is removed before the row. A missing file does not stop the row removal,
            // and if the save then fails the file is already gone.
            if (File.Exists(video.FilePath))
            {
                File.Delete(video.FilePath);
            }

            using var context = _contextFactory.CreateDbContext();
            // Remove attaches the detached video to this new context by its key and marks it for
            // deletion.
            context.XdOneVideos.Remove(video);
            return await context.SaveChangesAsync() > 0;
    
        }
        catch (Exception ex)
        {
           _logger.LogError(ex, $"{nameof(VideoService)}.{nameof(DeleteAsync)}");
            throw;
        }
    }

    
     /// <summary>
    /// Extracts details from a video file and populates a <see cref="XdOneVideo"/> object.
    /// </summary>
    /// <param name="device"> The device.</param>
    /// <param name="filePath">The path on the device to the video file.</param>
    /// <param name="fileName">The original file name.</param>
    /// <returns>Populated instance of <see cref="XdOneVideo"/> if successful; null if the details could not be extracted.</returns>
    public XdOneVideo ExtractVideoDetails(XdOneDevice device, string filePath, string fileName)
    {
        // Any failure, such as an unreadable or missing file, is logged as a warning and makes
        // this method return null rather than throw.
        try
        {
            // Read metadata from the specified file path
            var directories = ImageMetadataReader.ReadMetadata(filePath);

            // Create and populate a new XdOneVideo object
            var video = new XdOneVideo
            {
                SerialNo = device.Serial,
                FilePath = filePath,
                TimeStamp = DateTime.MinValue, // Default value
                Duration = TimeSpan.Zero, // Default value
                OriginalFileName = fileName,
                FileSize = new FileInfo(filePath).Length
            };

            // Explore directories to find relevant metadata
            var quickTimeDirectory = directories.OfType<QuickTimeMovieHeaderDirectory>().FirstOrDefault();

            // Without a QuickTime movie header the video keeps TimeStamp at DateTime.MinValue and
            // Duration at zero.
            if (quickTimeDirectory != null)
            {
                // The header date is taken as UTC.
                if (quickTimeDirectory.TryGetDateTime(QuickTimeMovieHeaderDirectory.TagCreated, out var timestamp))
                {
                    video.TimeStamp = DateTime.SpecifyKind(timestamp, DateTimeKind.Utc);
                }
                
                // A missing date or one on or before 1 January 2020 is replaced with the current
                // UTC time. The stored time is then the moment of extraction, not of recording.
                if (video.TimeStamp <= new DateTime(2020, 1, 1))
                {
                    video.TimeStamp = DateTime.UtcNow;
                }
                
                // A missing value, or one that is not a TimeSpan, leaves Duration at zero.
                video.Duration = quickTimeDirectory.GetObject(QuickTimeMovieHeaderDirectory.TagDuration) as TimeSpan? ?? TimeSpan.Zero;
            }

            return video;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to extract timestamp from video file: {FilePath}", filePath);
            return null;
        }
    }
}

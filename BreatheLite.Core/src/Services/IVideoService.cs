/*
 * Declares the video library for a device: duplicate checks, adding, deleting, reads by date, and
 * building a record from a file.
 */
using BreatheLite.Core.Models;

namespace BreatheLite.Core.Services;

/// <summary>
/// Keeps the library of videos recorded alongside device data.
/// </summary>
public interface IVideoService
{
    Task<bool> CheckIfAlreadyExistsAsync(XdOneVideo video);

    Task<bool> AddAsync(XdOneVideo video);

    /// <summary>
    /// These reads return nullable lists, so callers must handle null as well as an empty list.
    /// </summary>
    Task<List<XdOneVideo>?> GetAllAsync(string serialNo);

    Task<List<XdOneVideo>?> GetAsync(string serialNo, DateTime startDate, DateTime endDate);

    Task<List<XdOneVideo>?> GetAsync(string serialNo, DateTime timeStamp);

    Task<bool> DeleteAsync(XdOneVideo video);

    XdOneVideo ExtractVideoDetails(XdOneDevice device, string filePath, string fileName);
}

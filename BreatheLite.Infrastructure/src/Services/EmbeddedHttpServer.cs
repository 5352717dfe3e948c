using BreatheLite.Core.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace BreatheLite.Infrastructure.Services
{
    /// <summary>
    /// Embedded HTTP server for serving video files and other static assets with HTTP/1.1 and Range support
    /// </summary>
    /// <remarks>This server runs on Kestrel and provides HTTP/1.1 support with Range Requests and
    /// Content-Length headers for video streaming compatibility with Chrome</remarks>
    /// <example>
    /// EmbeddedHttpServer is injected into the service provider and can be resolved from DI:
    /// <code>
    /// var videoServer = serviceProvider.GetRequiredService&lt;EmbeddedHttpServer&gt;();
    /// string url = videoServer.GetVideoUrl("test video.mp4");
    /// // url = "http://localhost:50505/videos/test%20video.mp4"
    /// </code>
    /// </example>
    public sealed class EmbeddedHttpServer : IAsyncDisposable
    {
        private readonly ILogger<EmbeddedHttpServer> _logger;
        private readonly IWebHost _webHost;
        /// <summary>
        /// Fixed port; GetVideoUrl builds URLs from this same value, so both must stay in step.
        /// </summary>
        private readonly int _port = 50505;
        private readonly CancellationTokenSource _cts = new();
        private readonly Task _runTask;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmbeddedHttpServer"/> class.
        /// </summary>
        /// <param name="logger">Logger instance for diagnostics</param>
        public EmbeddedHttpServer(ILogger<EmbeddedHttpServer> logger)
        {
            _logger = logger;
            string baseUrl = $"http://localhost:{_port}";

            // Create Kestrel web host explicitly (not via Host.CreateApplicationBuilder)
            _webHost = new WebHostBuilder()
                .UseKestrel(options =>
                {
                    // Removing the body size and data-rate limits stops Kestrel from cutting off
                    // slow or long video streams.
                    options.Limits.MaxRequestBodySize = null;
                    options.Limits.MinRequestBodyDataRate = null;
                    options.Limits.MinResponseDataRate = null;
                })
                .UseUrls(baseUrl)
                .Configure(app =>
                {
                    // The static-file middleware handles Range requests, so players can seek
                    // without downloading the whole file.
                    PhysicalFileProvider videoFileProvider = new(MultiPlatform.VideoPath);
                    StaticFileOptions staticFileOptions = new()
                    {
                        FileProvider = videoFileProvider,
                        RequestPath = "/videos",
                        ServeUnknownFileTypes = false,
                        ContentTypeProvider = CreateContentTypeProvider(),
                        OnPrepareResponse = ctx =>
                        {
                            // Headers.Add throws if the header already exists, so this relies on
                            // no earlier middleware setting it.
                            ctx.Context.Response.Headers.Add("Cache-Control", "no-cache");
                            ctx.Context.Response.Headers.Add("Connection", "keep-alive");
                            _logger.LogDebug("Serving video file: {Path}, Range: {Range}",
                                ctx.File.Name,
                                ctx.Context.Request.Headers["Range"].ToString());
                        }
                    };


                    // Configure log file serving
                    PhysicalFileProvider logFileProvider = new(MultiPlatform.LogFolderPath);
                    StaticFileOptions logFileOptions = new()
                    {
                        FileProvider = logFileProvider,
                        RequestPath = "/logs",
                        ServeUnknownFileTypes = false,
                        OnPrepareResponse = ctx =>
                        {
                            ctx.Context.Response.Headers.Add("Cache-Control", "no-cache");
                        }
                    };

                    // Configure directory browsing for the log directory
                    DirectoryBrowserOptions logDirectoryBrowserOptions = new()
                    {
                        FileProvider = logFileProvider,
                        RequestPath = "/logs"
                    };

                    // Configure directory browsing for the video directory
                    DirectoryBrowserOptions videoDirectoryBrowserOptions = new()
                    {
                        FileProvider = videoFileProvider,
                        RequestPath = "/videos"
                    };

                    // Each static-file handler comes before its directory browser, so a file
                    // request is served before a listing is tried.
                    app.UseStaticFiles(staticFileOptions);
                    app.UseDirectoryBrowser(videoDirectoryBrowserOptions);

                    app.UseStaticFiles(logFileOptions);
                    app.UseDirectoryBrowser(logDirectoryBrowserOptions);
                })
                .Build();

            // Start Kestrel asynchronously on a background thread
            _runTask = Task.Run(async () =>
            {
                try
                {
                    _logger.LogInformation("Starting Kestrel HTTP server on {Url}", baseUrl);
                    await _webHost.RunAsync(_cts.Token);
                }
                catch (Exception ex) when (!_cts.Token.IsCancellationRequested)
                {
                    _logger.LogError(ex, "Kestrel HTTP server failed to start or encountered an error");
                    throw;
                }
            }, _cts.Token);
        }

        /// <summary>
        /// Creates a content type provider with video format support
        /// </summary>
        /// <returns>FileExtensionContentTypeProvider with video MIME types</returns>
        private static FileExtensionContentTypeProvider CreateContentTypeProvider()
        {
            FileExtensionContentTypeProvider provider = new();

            // Add MIME type mappings for video formats
            provider.Mappings[".mp4"] = "video/mp4";
            provider.Mappings[".webm"] = "video/webm";
            provider.Mappings[".ogg"] = "video/ogg";
            provider.Mappings[".ogv"] = "video/ogg";
            provider.Mappings[".avi"] = "video/x-msvideo";
            provider.Mappings[".mov"] = "video/quicktime";
            provider.Mappings[".mkv"] = "video/x-matroska";

            return provider;
        }

        /// <summary>
        /// Gets the full HTTP URL for a video file
        /// </summary>
        /// <param name="fileName">Video file name (without path)</param>
        /// <returns>Full HTTP URL to the video file</returns>
        public string GetVideoUrl(string fileName)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fileName))
                {
                    throw new ArgumentException("fileName must be provided", nameof(fileName));
                }

                // Escape filename for safe URL inclusion
                string escapedFileName = Uri.EscapeDataString(Path.GetFileName(fileName));
                return $"http://localhost:{_port}/videos/{escapedFileName}";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to generate video URL for file: {FileName}", fileName);
                // Returns an empty string, not an exception, when the name is blank.
                return string.Empty;
            }
        }

        /// <summary>
        /// Disposes resources and stops the HTTP server
        /// </summary>
        /// <returns>A task representing the asynchronous disposal operation</returns>
        public async ValueTask DisposeAsync()
        {
            try
            {
                _logger.LogInformation("Stopping Kestrel HTTP server");
                // Cancelling ends RunAsync, which stops and disposes the host itself, so it is not
                // stopped or disposed here as well.
                await _cts.CancelAsync();
                await _runTask;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Exception during Kestrel HTTP server disposal");
            }
            finally
            {
                _cts.Dispose();
            }
        }
    }
}

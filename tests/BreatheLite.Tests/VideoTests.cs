/*
 * Tests the video library against the database the default SqliteDbContext opens, migrated once
 * per process, using the bundled TestData clip. ImportAsync puts the clip into the library the way
 * the service expects, copying it into MultiPlatform.VideoPath under a name made from serial and
 * timestamp. That gives the rule tests a stored video to start from. Each test uses its own
 * serial, so its queries by serial see only its own rows. The last test drives VideoLibraryDialog
 * through bUnit, including a pick that is not a video, and checks what the service then holds.
 */
using System.Net;
using System.Runtime.CompilerServices;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Infrastructure;
using BreatheLite.Infrastructure.Repositories;
using BreatheLite.Infrastructure.Services;
using BreatheLite.Razor.Dialogs;
using Bunit;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FluentUI.AspNetCore.Components;
using XdOnePlusComms.Enums;
using Xunit;

namespace BreatheLite.Tests;

// The video library through BreatheLite.Infrastructure as MauiProgram registers it. TestData/video.mp4 is a 2 s clip made with
// `ffmpeg -f lavfi -i color=c=blue:size=32x32:rate=5 -t 2 -c:v libx264 -pix_fmt yuv420p
// -metadata creation_time=2025-06-01T10:20:30Z video.mp4`. Run with HOME pointed at a temp folder.
public class VideoTests
{
    /// <summary>
    /// Lazy runs the migration at most once, however many tests build a provider.
    /// </summary>
    private static readonly Lazy<bool> Migrated = new(() =>
    {
        using var dbContext = new SqliteDbContext();
        dbContext.Database.Migrate();
        return true;
    });

    /// <summary>
    /// The compiler fills in this source file's path, so TestData is found beside the source rather
    /// than in the build output.
    /// </summary>
    private static string TestVideo([CallerFilePath] string here = "") => Path.Combine(Path.GetDirectoryName(here)!, "TestData", "video.mp4");

    private static ServiceProvider Provider()
    {
        // The database must be migrated before any service touches it.
        _ = Migrated.Value;
        return new ServiceCollection().AddLogging().AddBreatheLiteInfrastructure("1.0.0").BuildServiceProvider();
    }

    // A video in the library for the tests of the service's rules (the import itself is the Videos dialog test's).
    private static async Task<XdOneVideo> ImportAsync(IVideoService videos, string serial)
    {
        // Timestamp, duration and size come from the clip itself.
        var video = videos.ExtractVideoDetails(new XdOneDevice(serial, "Video test", XdOneModels.XdOne), TestVideo(), "video.mp4");
        // The name is the serial followed by the timestamp as yyyyMMdd_HHmmss, with an .mp4
        // extension.
        video.FilePath = Path.Combine(MultiPlatform.VideoPath, $"{serial}{video.TimeStamp:yyyyMMdd_HHmmss}.mp4");
        // Overwriting lets a rerun reuse the same name without throwing.
        File.Copy(TestVideo(), video.FilePath, true);
        Assert.True(await videos.AddAsync(video));
        return video;
    }

    [Fact]
    public async Task A_file_that_is_not_a_video_gives_no_details()
    {
        await using var provider = Provider();
        string file = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.mp4");
        // A text file with an .mp4 extension: the content, not the name, must decide.
        File.WriteAllText(file, "not a video");

        Assert.Null(provider.GetRequiredService<IVideoService>().ExtractVideoDetails(new XdOneDevice("VT00002", "Video test", XdOneModels.XdOne), file, "notvideo.mp4"));
    }

    [Fact]
    public async Task The_same_video_is_refused_a_second_time()
    {
        await using var provider = Provider();
        var videos = provider.GetRequiredService<IVideoService>();
        var first = await ImportAsync(videos, "VT00003");

        // The same content under another name still counts as the same video.
        var again = videos.ExtractVideoDetails(new XdOneDevice("VT00003", "Video test", XdOneModels.XdOne), TestVideo(), "copy.mp4");

        Assert.True(await videos.CheckIfAlreadyExistsAsync(again));
        Assert.False(await videos.AddAsync(again));
        // The library still holds only the first import.
        Assert.Equal(first.Id, Assert.Single((await videos.GetAllAsync("VT00003"))!).Id);
    }

    [Fact]
    public async Task Delete_removes_the_row_and_the_file()
    {
        await using var provider = Provider();
        var videos = provider.GetRequiredService<IVideoService>();
        var video = await ImportAsync(videos, "VT00004");

        Assert.True(await videos.DeleteAsync(video));

        Assert.Empty((await videos.GetAllAsync("VT00004"))!);
        Assert.False(File.Exists(video.FilePath));
    }

    [Fact]
    public async Task The_embedded_server_answers_a_range_request_for_an_imported_video()
    {
        await using var provider = Provider();
        var video = await ImportAsync(provider.GetRequiredService<IVideoService>(), "VT00005");
        var server = provider.GetRequiredService<EmbeddedHttpServer>();
        using var client = new HttpClient();
        // Bytes 100 to 199 inclusive, which is 100 bytes.
        client.DefaultRequestHeaders.Range = new(100, 199);

        HttpResponseMessage? response = null;
        // Retries every 100 ms; the filter lets the 51st failure propagate instead of looping for
        // ever.
        for (int i = 0; response is null; i++) // Kestrel starts in the background
        {
            try { response = await client.GetAsync(server.GetVideoUrl(Path.GetFileName(video.FilePath))); }
            catch (HttpRequestException) when (i < 50) { await Task.Delay(100); }
        }

        Assert.Equal(HttpStatusCode.PartialContent, response.StatusCode);
        // Range as start-end/total, the total being the whole file's size.
        Assert.Equal($"bytes 100-199/{video.FileSize}", response.Content.Headers.ContentRange!.ToString());
        // The slice [100..200] is the same 100 bytes that the range asked for.
        Assert.Equal(File.ReadAllBytes(video.FilePath)[100..200], await response.Content.ReadAsByteArrayAsync());
    }

    private static AngleSharp.Dom.IElement Button(IRenderedComponent<FluentDialogProvider> dialogs, string text) =>
        dialogs.FindAll("fluent-button").Single(b => b.TextContent.Trim() == text);

    [Fact]
    public async Task A_video_picked_in_the_videos_dialog_is_saved_and_listed()
    {
        // A context of its own, with no devices or comms registered.
        await using var bunit = new BunitContext();
        _ = Migrated.Value;
        bunit.Services.AddLogging().AddBreatheLiteInfrastructure("1.0.0").AddFluentUIComponents();
        bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        var dialogs = bunit.Render<FluentDialogProvider>(); // as a device card opens it
        await dialogs.InvokeAsync(() => bunit.Services.GetRequiredService<IDialogService>()
            .ShowDialogAsync<VideoLibraryDialog>(new XdOneDevice("VT00006", "Video test", XdOneModels.XdOne), new DialogParameters()));

        dialogs.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(File.ReadAllBytes(TestVideo()), "video.mp4"));
        // The button appears only once a real video has been picked.
        dialogs.WaitForAssertion(() => Assert.Contains("Save Video", dialogs.Markup));
        // Another pick that is no video: Save then has nothing to save, not that file under the video's details.
        dialogs.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromText("not a video", "notes.txt"));
        // Saving right after a non-video pick must store nothing, so the library stays empty.
        await Button(dialogs, "Save Video").ClickAsync(new()).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Empty(await bunit.Services.GetRequiredService<IVideoService>().GetAllAsync("VT00006") ?? []);
        dialogs.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(File.ReadAllBytes(TestVideo()), "video.mp4"));
        // Not awaited yet: the click's task only completes once the confirmation is answered.
        var saving = Button(dialogs, "Save Video").ClickAsync(new()); // ends when the confirmation does
        dialogs.WaitForAssertion(() => Button(dialogs, "Yes")); // "Have you checked the timestamp on the video is correct?"
        await Button(dialogs, "Yes").ClickAsync(new());
        await saving.WaitAsync(TimeSpan.FromSeconds(10));

        // The badge shows the library's count for this device.
        dialogs.WaitForAssertion(() => Assert.Equal("1", dialogs.Find("fluent-badge").TextContent.Trim()));
        var videos = bunit.Services.GetRequiredService<IVideoService>();
        var stored = Assert.Single((await videos.GetAllAsync("VT00006"))!);
        Assert.True(File.Exists(stored.FilePath));
        // Timestamp and duration come from the file's metadata.
        Assert.Equal(new DateTime(2025, 6, 1, 10, 20, 30, DateTimeKind.Utc), stored.TimeStamp);
        Assert.Equal(TimeSpan.FromSeconds(2), stored.Duration);
        // The original name and the byte count are both kept as picked.
        Assert.Equal(("video.mp4", new FileInfo(TestVideo()).Length), (stored.OriginalFileName, stored.FileSize));
        // A window of one minute either side of the timestamp finds the video.
        Assert.Single((await videos.GetAsync("VT00006", stored.TimeStamp.AddMinutes(-1), stored.TimeStamp.AddMinutes(1)))!);
    }
}

/*
 * Holds a queryable list of video view models, paged ten per page, and rebuilds it when a caller
 * asks for videos in a date range for a list of devices, or for every video of one device. Each
 * load goes through the video service, wraps each video with its device name plus a size and
 * units, updates VideoCount and requests a re-render. A message-hub subscription, taken in
 * OnInitialized and released in Dispose, lets a chart publish devices, a start date, a size and
 * units; the first matching video then opens in a modal player dialog. Deleting asks for
 * confirmation, calls the service, then drops the video from the in-memory list by id. Failures in
 * each action are logged and shown as an error toast instead of propagating.
 */
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using BreatheLite.Razor.Dialogs;
using BreatheLite.Razor.ViewModels;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Jalmebex.Particulates.Enums;
using XdOnePlusComms.Enums;
namespace BreatheLite.Razor.Components;

public partial class DeviceVideoLibrary : ComponentBase, IDisposable
{
    [Parameter]
    public bool AllowEdit { get; set; } = false;

    /// <summary>
    /// Reassigned after every change to videos so callers can read the count without enumerating
    /// the list.
    /// </summary>
    public int VideoCount { get; private set; } = 0;

    private IQueryable<VideoViewModel>? videos;
    private PaginationState videoPagination = new PaginationState { ItemsPerPage = 10 };
    /// <summary>
    /// Token returned by Subscribe; Dispose needs it to remove the handler.
    /// </summary>
    private Guid messageHubSubscription;

    [Inject]
    private IMessageHub messageHub { get; set; } = null!;

    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    [Inject]
    private IToastService toastService { get; set; } = null!;

    [Inject]
    private ILogger<DeviceVideoLibrary> logger { get; set; } = null!;

    [Inject]
    private BreatheLite.Core.Services.IVideoService videoService { get; set; } = null!;

    protected override void OnInitialized()
    {
        // Runs for messages of exactly this tuple type. There is no end date in the message, so
        // the chart lookup passes only the start date to the service.
        messageHubSubscription = messageHub.Subscribe<(List<XdOneDevice> devices, DateTime startDate, PmSizes pmSize, Units units)>(async message => await DisplayVideoFromChartAsync(message.devices, message.startDate, message.pmSize, message.units));
        // The ??= keeps any list already assigned; otherwise the list starts empty, so Count and
        // rendering see zero items instead of null.
        videos ??= Enumerable.Empty<VideoViewModel>().AsQueryable();
        VideoCount = videos.Count();
    }

    public async Task DisplayVideosAsync(List<XdOneDevice> devices, DateTime startDate, DateTime endDate, PmSizes pmSize, Units units)
    {
        try
        {
            // Only null returns early with a warning; an empty list falls through and replaces the
            // library with zero videos.
            if (devices == null)
            {
                toastService.ShowWarning("Please select a device to view videos.");
                return;
            }
            List<VideoViewModel> videoList = new List<VideoViewModel>();
            // Devices are queried one after another. Results are concatenated in device order,
            // each tagged with its device's name and the caller's size and units.
            foreach (var device in devices)
            {
                var deviceVideos = await videoService.GetAsync(device.Serial, startDate, endDate);
                videoList.AddRange(deviceVideos.Select(v => new VideoViewModel()
                {
                    Video = v,
                    DeviceName = device.Name!,
                    PmSize = pmSize,
                    Units = units
                }));
            }
            // The field is replaced only after every device query succeeds, so an exception part
            // way keeps the previous list on screen.
            videos = videoList.AsQueryable();
            VideoCount = videos.Count();
            // InvokeAsync runs the re-render on the component's dispatcher, since this public
            // method may be called from outside the render flow.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeviceVideoLibrary) + "." + nameof(DisplayVideosAsync));
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    public async Task DisplayAllVideosForADeviceAsync (XdOneDevice device)
    {
        try
        {
            if (device == null)
            {
                toastService.ShowWarning("Please select a device to view videos.");
                return;
            }
            var tmpVideos = await videoService.GetAllAsync(device.Serial);
            // Unlike the date-range load, size and units here come from the device itself.
            videos = tmpVideos.Select(v => new VideoViewModel()
            {
                Video = v,
                DeviceName = device.Name!,
                PmSize = device.PmSize,
                Units = device.Units
            }).AsQueryable();
            VideoCount = videos.Count();
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeviceVideoLibrary) + ".DisplayAllVideosAsync");
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    private async Task ViewVideoAsync(VideoViewModel video)
    {
        try
        {
            // The view model is the dialog's content. Overlay clicks and the dismiss button are
            // disabled, so only the Close action ends it.
            await DialogService.ShowDialogAsync<VideoPlayerDialog>(video, new DialogParameters
            {
                PrimaryAction = "Close",
                PrimaryActionEnabled = true,
                Height = "80vh",
                Width = "80vw",
                TrapFocus = true,
                Modal = true,
                PreventDismissOnOverlayClick = true,
                ShowDismiss = false,
            });
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeviceVideoLibrary) + "." + nameof(ViewVideoAsync));
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    private async Task DeleteVideoAsync(VideoViewModel video)
    {
        try
        {
            var dialog = await DialogService.ShowConfirmationAsync($"Are you sure you want to delete {video.OriginalFileName}?", "Yes", "No", "Delete Video");
            // Waits for the user's answer; the list changes only when the result is not cancelled.
            var result = await dialog.Result;

            if (!result.Cancelled)
            {
                // The in-memory list is edited only when the service reports the delete succeeded.
                if (await videoService.DeleteAsync(video.Video))
                {
                    var tmpVideos = videos?.ToList();
                    // A null or empty list is left as it is.
                    if (tmpVideos?.Count > 0)
                    {
                        // Matches on video id, so every entry sharing that id is removed.
                        tmpVideos.RemoveAll (x => x.Video.Id == video.Video.Id);
                        videos = tmpVideos.AsQueryable();
                        VideoCount = videos.Count();
                    }
                }
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeviceVideoLibrary) + "." + nameof(DeleteVideoAsync));
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    private async Task DisplayVideoFromChartAsync(List<XdOneDevice> devices, DateTime startDate, PmSizes pmSize, Units units)
    {
        try
        {
            foreach (var device in devices)
            {
                // This local list is separate from the videos field, so opening a video from the
                // chart leaves the library list unchanged.
                var videos = await videoService.GetAsync(device.Serial, startDate);
                if (videos.Count > 0)
                {
                    await ViewVideoAsync(new VideoViewModel
                    {
                        Video = videos.First(),
                        DeviceName = device.Name!,
                        PmSize = pmSize,
                        Units = units
                    });
                    // Stops at the first device that returns any video for the start date, so at
                    // most one dialog opens, showing that device's first video.
                    break;
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, nameof(DeviceVideoLibrary) + "." + nameof(DisplayVideoFromChartAsync));
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }



    public void Dispose()
    {
        // Removes the handler so the hub no longer calls into this component after disposal.
        messageHub.Unsubscribe(messageHubSubscription);
        GC.SuppressFinalize(this);
    }
}

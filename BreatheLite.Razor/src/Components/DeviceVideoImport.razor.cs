/*
 * Lets the user pick one .mp4 file for the cascaded device, shows details extracted from it with
 * an editable local date and time, and copies the file into the video library on save.
 * BuildRenderTree always draws the file input, then an error bar when _isError is set, then a
 * one-row grid and a hint when IsValidFile is true. HandleFileImportedAsync runs when an upload
 * completes; it fills _xdOneVideo and _videos, seeds the date and time inputs from the extracted
 * timestamp, and publishes File_Imported. SaveVideoAsync reads _xdOneVideo and
 * _videoFile.LocalFile, so it needs a successful import first; it rebuilds the UTC timestamp from
 * the inputs, rejects duplicates, copies the file and registers it. On Mac Catalyst, time is
 * edited through three number fields instead of a time picker.
 */
using System.Linq.Expressions;
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Razor.Components;

public class DeviceVideoImport : ComponentBase
{
    /// <summary>
    /// Supplied by a cascading value; its Serial starts the copied file's name and tags every
    /// notification, and its Name appears in the messages.
    /// </summary>
    [CascadingParameter]
    public XdOneDevice Device { get; set; } = null!;
    /// <summary>
    /// Set to true only after extraction succeeds, and cleared on every new selection and after a
    /// successful save; it controls whether the grid is rendered.
    /// </summary>
    public bool IsValidFile { get; private set; } = false;
    private XdOneVideo? _xdOneVideo = new();
    private FluentInputFileEventArgs _videoFile = new FluentInputFileEventArgs();
    /// <summary>
    /// Starts true, so the date and time inputs stay read-only until the Edit button toggles this
    /// flag.
    /// </summary>
    private bool _isDisabled = true;
    private bool _isError = false;
    private string _errorMessage = string.Empty;
    /// <summary>
    /// These defaults hold the current local time until ShowTimeUI replaces them; the three integer
    /// parts are edited only on Mac Catalyst.
    /// </summary>
    private DateTime? _videoDate = DateTime.Now;
    private DateTime? _videoTime = DateTime.Now;
    private int _hours = DateTime.Now.Hour;
    private int _minutes = DateTime.Now.Minute;
    private int _seconds = DateTime.Now.Second;
    /// <summary>
    /// 2000 × 1024 × 1024 = 2,097,152,000 bytes, passed to the file input as its size limit; the L
    /// suffix keeps the product in long arithmetic.
    /// </summary>
    private const long MaxFileSize = 2000L * 1024 * 1024; // approx 2 GB
    [Inject] private ILogger<DeviceVideoImport> logger { get; set; } = null!;
    [Inject] private IMessageHub messageHub { get; set; } = null!;
    [Inject] private IDialogService DialogService { get; set; } = null!;
    [Inject] private IAppNotificationService appNotificationService { get; set; } = null!;
    [Inject] private IVideoService videoService { get; set; } = null!;
    [Inject] private IToastService toastService { get; set; } = null!;
    /// <summary>
    /// Holds at most one video, wrapped as a queryable so it can feed the grid's Items parameter.
    /// </summary>
    private IQueryable<XdOneVideo>? _videos;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // In SaveToTemporaryFolder mode the input writes the upload to a temporary file exposed as
        // LocalFile; SaveVideoAsync later copies that file into the library.
        builder.OpenComponent<FluentInputFile>(0);
        builder.AddComponentParameter(1, "Id", "fileUploader");
        builder.AddComponentParameter(2, "Style", "height: 150px; width: 100%; margin-bottom: 15px; margin-top: 15px;");
        builder.AddComponentParameter(3, "Mode", InputFileMode.SaveToTemporaryFolder);
        builder.AddComponentParameter(4, "Multiple", false);
        builder.AddComponentParameter(5, "MaximumFileCount", 1);
        builder.AddComponentParameter(6, "MaximumFileSize", MaxFileSize);
        // The picker filter is loose; HandleFileImportedAsync separately rejects names that do not
        // contain "mp4".
        builder.AddComponentParameter(7, "Accept", "*,.mp4");
        builder.AddComponentParameter(8, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, HandleFileImportedAsync));
        builder.AddComponentParameter(9, "ChildContent", (RenderFragment)RenderUploadPrompt);
        builder.CloseComponent();

        // Set only when extraction returns no video, and cleared at the start of each new
        // selection.
        if (_isError)
        {
            builder.OpenComponent<FluentMessageBar>(10);
            builder.AddComponentParameter(11, "Title", "Video Import Failed");
            builder.AddComponentParameter(12, "Style", "width: 100%; border: 1px solid var(--accent-fill-rest)");
            builder.AddComponentParameter(13, "Color", "");
            builder.AddComponentParameter(14, "Intent", (MessageIntent?)MessageIntent.Error);
            builder.AddComponentParameter(15, "Type", Microsoft.FluentUI.AspNetCore.Components.MessageType.Notification);
            builder.AddComponentParameter(16, "AllowDismiss", false);
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content => content.AddContent(0, _errorMessage)));
            builder.CloseComponent();
        }

        // Sequence numbers from 20 upward stay distinct from the ones above, so the diff stays
        // stable whether or not each branch renders.
        if (IsValidFile)
        {
            builder.OpenComponent<FluentLabel>(20);
            builder.AddComponentParameter(21, "Typo", Typography.Subject);
            builder.AddComponentParameter(22, "ChildContent", (RenderFragment)(content => content.AddContent(0, "Detected Video Details:")));
            builder.CloseComponent();

            builder.OpenComponent<FluentDataGrid<XdOneVideo>>(23);
            builder.AddComponentParameter(24, "Items", _videos);
            builder.AddComponentParameter(25, "ShowHover", true);
            builder.AddComponentParameter(26, "Style", "width: 100%; margin-bottom: 15px;");
            builder.AddComponentParameter(27, "RowSize", DataGridRowSize.Medium);
            builder.AddComponentParameter(28, "MultiLine", true);
            builder.AddComponentParameter(29, "ChildContent", (RenderFragment)RenderVideoColumns);
            builder.CloseComponent();

            builder.OpenComponent<FluentLabel>(30);
            builder.AddComponentParameter(31, "Weight", FontWeight.Bold);
            builder.AddComponentParameter(32, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<FluentIcon<Icons.Regular.Size16.Info>>(0);
                content.AddComponentParameter(1, "Value", new Icons.Regular.Size16.Info());
                content.AddComponentParameter(2, "Color", (Color?)Color.Accent);
                content.CloseComponent();
                content.AddContent(3, " Please check the date and time are correct before saving.");
            }));
            builder.CloseComponent();
        }
    }

    private void RenderUploadPrompt(RenderTreeBuilder builder)
    {
        // The label's for attribute matches the input Id "fileUploader", so clicking the icon or
        // the "browse" text opens the file picker.
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "style", "margin-top: 15px;");
        builder.AddAttribute(2, "for", "fileUploader");
        builder.OpenComponent<FluentIcon<Icons.Regular.Size24.ArrowUpload>>(3);
        builder.AddComponentParameter(4, "Value", new Icons.Regular.Size24.ArrowUpload());
        builder.CloseComponent();
        builder.CloseElement();

        // The Windows prompt leaves out the drag-and-drop wording that the other platforms show.
        if (OperatingSystem.IsWindows())
        {
            builder.AddMarkupContent(5, "<div><label for=\"fileUploader\">Browse</label>\n                for .mp4 files to upload<span style=\"color: red;\">*</span>.\n                <br>\n                <em>Maximum of 1 file allowed. Maximum file size 2Gb.</em></div>");
        }
        else
        {
            builder.AddMarkupContent(6, "<div>\n                Drag .mp4 files here you wish to upload,\n                or <label for=\"fileUploader\">browse</label>\n                for them<span style=\"color: red;\">*</span>.\n                <br>\n                <em>Maximum of 1 file allowed. Maximum file size 2Gb.</em></div>");
        }
    }

    /// <summary>
    /// Sequence numbers 4–6 and 7 differ across the platform branch, so switching branches never
    /// reuses a sequence for a different column type.
    /// </summary>
    private void RenderVideoColumns(RenderTreeBuilder builder)
    {
        AddPropertyColumn(builder, 0, p => p.OriginalFileName, "File Name");
        // Divides by 1024 twice to give megabytes, e.g. 5,242,880 bytes shows as 5.
        AddTemplateColumn(builder, 1, "File Size (MB)", video => content => content.AddContent(0, video.FileSize / 1024 / 1024));
        AddPropertyColumn(builder, 2, p => p.Duration, "Duration");
        // The row item is ignored because there is only one row; the pickers bind to this
        // component's own fields.
        AddTemplateColumn(builder, 3, "Date", _ => RenderDatePicker);

        if (OperatingSystem.IsMacCatalyst())
        {
            // Each field gets its upper bound as a string, a setter lambda that writes back into
            // the matching field, and an expression naming that field for binding.
            AddTemplateColumn(builder, 4, "Hours", _ => content => AddTimePartField(content, 0, "23", _hours, value => _hours = value, () => _hours));
            AddTemplateColumn(builder, 5, "Minutes", _ => content => AddTimePartField(content, 0, "59", _minutes, value => _minutes = value, () => _minutes));
            AddTemplateColumn(builder, 6, "Seconds", _ => content => AddTimePartField(content, 0, "59", _seconds, value => _seconds = value, () => _seconds));
        }
        else
        {
            AddTemplateColumn(builder, 7, "Time", _ => RenderTimePicker);
        }

        AddTemplateColumn(builder, 8, "Edit", _ => RenderEditButton);
    }

    /// <summary>
    /// OpenRegion gives the helper its own sequence space, so its internal 0–2 cannot collide with
    /// the caller's numbers.
    /// </summary>
    private static void AddPropertyColumn<TProp>(RenderTreeBuilder builder, int sequence, Expression<Func<XdOneVideo, TProp>> property, string title)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<PropertyColumn<XdOneVideo, TProp>>(0);
        builder.AddComponentParameter(1, "Property", property);
        builder.AddComponentParameter(2, "Title", title);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private static void AddTemplateColumn(RenderTreeBuilder builder, int sequence, string title, RenderFragment<XdOneVideo> content)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<TemplateColumn<XdOneVideo>>(0);
        builder.AddComponentParameter(1, "Title", title);
        builder.AddComponentParameter(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Two-way binding for one time part: ValueChanged calls setValue, which updates the field the
    /// next render reads back as value.
    /// </summary>
    private void AddTimePartField(RenderTreeBuilder builder, int sequence, string max, int value, Action<int> setValue, Expression<Func<int>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentNumberField<int>>(0);
        builder.AddComponentParameter(1, "Min", "0");
        builder.AddComponentParameter(2, "Max", max);
        // All date and time inputs follow the same flag, so the Edit button unlocks or locks them
        // together.
        builder.AddComponentParameter(3, "Disabled", _isDisabled);
        builder.AddComponentParameter(4, "Value", value);
        builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        builder.AddComponentParameter(6, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderDatePicker(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDatePicker>(0);
        builder.AddComponentParameter(1, "DoubleClickToDate", (DateTime?)DateTime.Now);
        builder.AddComponentParameter(2, "Disabled", _isDisabled);
        builder.AddComponentParameter(3, "Value", _videoDate);
        // The callback writes the chosen date straight into _videoDate, which
        // GenerateVideoTimestamp reads when saving.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _videoDate = value));
        builder.AddComponentParameter(5, "ValueExpression", (Expression<Func<DateTime?>>)(() => _videoDate));
        builder.CloseComponent();
    }

    private void RenderTimePicker(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentTimePicker>(0);
        builder.AddComponentParameter(1, "TimeDisplay", TimeDisplay.HourMinuteSeconds);
        builder.AddComponentParameter(2, "Disabled", _isDisabled);
        builder.AddComponentParameter(3, "Value", _videoTime);
        // Only the hour, minute and second of _videoTime are used when the timestamp is rebuilt;
        // its date part is ignored.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<DateTime?>(this, value => _videoTime = value));
        builder.AddComponentParameter(5, "ValueExpression", (Expression<Func<DateTime?>>)(() => _videoTime));
        builder.CloseComponent();
    }

    private void RenderEditButton(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentButton>(0);
        builder.AddComponentParameter(1, "aria-label", "Delete Video");
        builder.AddComponentParameter(2, "IconEnd", new Icons.Regular.Size16.Edit());
        // The button toggles editing rather than saving; the save is triggered from outside
        // through SaveVideoAsync.
        builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EditVideoAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Public entry point for saving the imported video. It assumes HandleFileImportedAsync
    /// succeeded, because it dereferences _xdOneVideo and _videoFile.LocalFile.
    /// </summary>
    public async Task SaveVideoAsync()
    {
        try
        {
            var dialog = await DialogService.ShowConfirmationAsync("Have you checked the timestamp on the video is correct?", 
                    "Yes", 
                    "No", 
                    "Check Video Timestamp");
            var result = await dialog.Result;

            // A cancelled confirmation returns before anything is changed or copied.
            if (result.Cancelled)
                return;

            // Must run before the path is built, because the file name is derived from the rebuilt
            // timestamp.
            GenerateVideoTimestamp();
            
            // The file name is the device serial followed by the timestamp as yyyyMMdd_HHmmss;
            // since TimeStamp is UTC here, the digits are UTC rather than local time.
            _xdOneVideo!.FilePath = Path.Combine(MultiPlatform.VideoPath, $@"{Device.Serial}{_xdOneVideo.TimeStamp:yyyyMMdd_HHmmss}.mp4");
            
            // The duplicate check runs before the copy, so an existing library entry is reported
            // and left untouched despite the overwrite flag on CopyTo.
            if (await videoService.CheckIfAlreadyExistsAsync(_xdOneVideo))
            {
                await appNotificationService.AddAsync(new AppNotification(serial: Device.Serial,
                    notificationType: NotificationType.Error,
                    title: "Video Import Failed",
                    message: "The video for for <b>" + Device.Name + "</b> already exists in the library and cannot be imported again."));
                
                toastService.ShowError("The video for for " + Device.Name + " already exists in the library and cannot be imported again.");
                return;
            }
            
            // Copies from the temporary upload file to the library path, overwriting any file
            // already at that path.
            _videoFile.LocalFile!.CopyTo(_xdOneVideo.FilePath, true);

            if (await videoService.AddAsync(_xdOneVideo))
            {
                // Clearing the upload and IsValidFile only on success leaves the grid and
                // selection in place after a failed add, so the user can try again.
                _videoFile = new FluentInputFileEventArgs();
                
                await appNotificationService.AddAsync(new AppNotification(serial: Device.Serial,
                    notificationType: NotificationType.Success,
                    title: "Video Imported",
                    message: "The video for for <b>" + Device.Name + "</b> has been imported successfully."));
                
                toastService.ShowSuccess("The video for for " + Device.Name + " has been imported successfully.");
                
                IsValidFile = false;
            }
            else
            {
                await appNotificationService.AddAsync(new AppNotification(serial: Device.Serial,
                    notificationType: NotificationType.Error,
                    title: "Video Import Failed",
                    message: "The video for for <b>" + Device.Name + "</b> could not be imported."));
                
                toastService.ShowError("The video for for " + Device.Name + " could not be imported.");
                
            }
            
            // Re-renders so the hidden grid or the unchanged state shows after the async work.
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            // Failures here are logged and shown as a toast only; unlike the import handler, no
            // app notification is added.
            logger.LogError(e, nameof(DeviceVideoImport) + "." + nameof(SaveVideoAsync));
            toastService.ShowError("An error has occurred: " + e.Message);
        }
    }

    /// <summary>
    /// Handles the file input's completion callback. Each early return leaves IsValidFile false, so
    /// the grid is hidden again.
    /// </summary>
    private async Task HandleFileImportedAsync(IEnumerable<FluentInputFileEventArgs> files)
    {
        try
        {
            _isError = false;
            
            IsValidFile = false;
            
            // With MaximumFileCount set to 1, only the first entry matters; an empty list gives
            // null and returns.
            _videoFile = files.FirstOrDefault()!;
            if (_videoFile == null) return;
            
            // A case-insensitive substring check, so a name such as "Clip.MP4" passes.
            if (!_videoFile.Name.Contains("mp4", StringComparison.OrdinalIgnoreCase)) return;
            // The early returns here leave IsValidFile false, so the grid from any earlier
            // selection is hidden.
            if (_videoFile.Size <= 0) return;
            // Without a temporary file there is nothing to extract from or copy later.
            if (_videoFile.LocalFile == null) return;
            
            // A null result means the metadata could not be read; that case shows the error bar
            // instead of the grid.
            _xdOneVideo = videoService.ExtractVideoDetails(Device, _videoFile.LocalFile.FullName, _videoFile.Name);

            if (_xdOneVideo == null)
            {
                _isError = true;
                IsValidFile = false;
                _errorMessage = _videoFile.Name + " could not be imported due to invalid metadata. Please try re-encoding the video.";
                
                await appNotificationService.AddAsync(new AppNotification(serial: Device.Serial,
                    notificationType: NotificationType.Error,
                    title: "Video Import Failed",
                    message: _errorMessage));
                
                toastService.ShowError(_errorMessage);
                // File_Imported is published on both the failure and the success path, so
                // subscribers are told either way.
                messageHub.Publish(new Message(MessageType.File_Imported));
                return;
            }

            _isError = false;
            
            // SpecifyKind relabels the value as UTC without shifting it, so ShowTimeUI's
            // ToLocalTime adds the zone offset: an extracted 10:00 shows as 12:00 in a UTC+2 zone.
            _xdOneVideo.TimeStamp = DateTime.SpecifyKind(_xdOneVideo.TimeStamp, DateTimeKind.Utc);
            _videos = new List<XdOneVideo> { _xdOneVideo }.AsQueryable();
            
            System.Diagnostics.Debug.WriteLine($"Extracted Video Timestamp (UTC): {_xdOneVideo.TimeStamp} | Local: {_xdOneVideo.TimeStamp.ToLocalTime()}");
            // Seeds the inputs before IsValidFile makes the grid visible, so the first render
            // already shows the video's time.
            ShowTimeUI();
            
            IsValidFile = true;
            messageHub.Publish(new Message(MessageType.File_Imported));
            await InvokeAsync(StateHasChanged);
        }
        catch (Exception e)
        {
            // Logged under the label "HandleFileSelected" rather than this method's name.
            logger.LogError(e, nameof(DeviceVideoImport) + ".HandleFileSelected");
            
            await appNotificationService.AddAsync(new AppNotification(serial: Device.Serial,
                notificationType: NotificationType.Error,
                title: "Video Import Failed",
                message: "The video for for <b>" + Device.Name + "</b> could not be imported."));
            
            toastService.ShowError(e.Message);
        }
    }
    
    /// <summary>
    /// Combines the date from _videoDate with either the number fields (Mac Catalyst) or
    /// _videoTime, treats the result as local time and converts it to UTC; 14:30:00 local in a
    /// UTC+1 zone becomes 13:30:00 UTC. It needs _videoDate, and off Mac Catalyst _videoTime, to be
    /// non-null.
    /// </summary>
    private void GenerateVideoTimestamp()
    {
        _xdOneVideo!.TimeStamp = OperatingSystem.IsMacCatalyst()
            ? new DateTime(_videoDate!.Value.Year, _videoDate!.Value.Month,
                    _videoDate!.Value.Day, _hours, _minutes, _seconds,
                    DateTimeKind.Local)
                .ToUniversalTime()
            : new DateTime(_videoDate!.Value.Year, _videoDate!.Value.Month,
                    _videoDate!.Value.Day, _videoTime!.Value.Hour, _videoTime!.Value.Minute,
                    _videoTime!.Value.Second, DateTimeKind.Local)
                .ToUniversalTime();
    }
    
    /// <summary>
    /// The reverse of GenerateVideoTimestamp: turns the UTC timestamp into local time and spreads
    /// it over the inputs.
    /// </summary>
    private void ShowTimeUI()
    {
        var localTime = _xdOneVideo!.TimeStamp.ToLocalTime();

        System.Diagnostics.Debug.WriteLine($"Setting UI from timestamp - UTC: {_xdOneVideo.TimeStamp}, Local: {localTime}, Kind: {_xdOneVideo.TimeStamp.Kind}");

        // The date picker gets the date part only, while the time picker gets the full local value
        // and uses its time of day.
        _videoDate = localTime.Date;
        _videoTime = localTime;

        // The integer parts are only shown on Mac Catalyst, so they are only refreshed there.
        if (OperatingSystem.IsMacCatalyst())
        {
            _hours = localTime.Hour;
            _minutes = localTime.Minute;
            _seconds = localTime.Second;
        }
    }
    
    /// <summary>
    /// Resets the date and time inputs to the current local time, matching the field defaults.
    /// </summary>
    private void SetVideoDateToNow()
    {
        _videoDate = DateTime.Now;
        _videoTime = DateTime.Now;
        if (OperatingSystem.IsMacCatalyst())
        {
            _hours = DateTime.Now.Hour;
            _minutes = DateTime.Now.Minute;
            _seconds = DateTime.Now.Second;
        }
    }
    
    /// <summary>
    /// Toggles whether the date and time inputs can be edited, then re-renders so every bound input
    /// picks up the new Disabled value.
    /// </summary>
    private async Task EditVideoAsync()
    {
        _isDisabled = !_isDisabled;
        await InvokeAsync(StateHasChanged);
    }
}

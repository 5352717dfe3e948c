/*
 * Shows one device's video library in a Fluent UI dialog, with one tab for importing a video and
 * one for browsing the device's stored videos. Child components are captured by reference while
 * rendering, and the dialog calls them directly. After the first render it asks the library child
 * to load the device's videos, then re-renders so the count badge and footer pick up the child's
 * state. Saving goes through the import child and then reloads the library. A message hub
 * subscription made in OnInitialized triggers re-renders on import messages and is removed in
 * Dispose.
 */
using BreatheLite.Core.Enums;
using BreatheLite.Core.Models;
using BreatheLite.Razor.Components;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;

namespace BreatheLite.Razor.Dialogs;

public class VideoLibraryDialog : ComponentBase, IDialogContentComponent<XdOneDevice>, IDisposable
{
    /// <summary>
    /// Cascaded by the hosting FluentDialog; CloseDialogAsync closes the dialog through it.
    /// </summary>
    [CascadingParameter] public FluentDialog Dialog { get; set; } = default!;

    /// <summary>
    /// The device handed to the dialog as its content. It supplies the header name, is cascaded to
    /// the import tab, and is passed to the library load.
    /// </summary>
    [Parameter] public XdOneDevice Content { get; set; } = default!;

    [Inject] private IMessageHub messageHub { get; set; } = default!;

    [Inject] private ILogger<VideoLibraryDialog> logger { get; set; } = default!;

    [Inject] private IToastService toastService { get; set; } = default!;

    /// <summary>
    /// These references are set by reference capture during rendering, so both are null until the
    /// first render has completed.
    /// </summary>
    private DeviceVideoLibrary? videoLibraryComponent;
    private DeviceVideoImport? videoImportComponent;

    /// <summary>
    /// Kept from Subscribe so Dispose can remove exactly this component's handler.
    /// </summary>
    private Guid messageHubSubscriptionId;

    /// <summary>
    /// Hand-written render tree: the integer sequence numbers let the renderer diff one frame
    /// against the next. Keep each number fixed to its position and unique when editing, otherwise
    /// elements get recreated instead of updated.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        builder.AddComponentParameter(1, "ShowDismiss", (bool?)false);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(headerBuilder =>
        {
            headerBuilder.OpenComponent<FluentStack>(3);
            headerBuilder.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
            headerBuilder.AddComponentParameter(5, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<FluentIcon<Icons.Regular.Size24.Video>>(6);
                stackBuilder.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Video());
                stackBuilder.CloseComponent();
                stackBuilder.OpenComponent<FluentLabel>(9);
                stackBuilder.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                stackBuilder.AddComponentParameter(11, "ChildContent", (RenderFragment)(labelBuilder =>
                {
                    labelBuilder.AddContent(12, Content.Name);
                    labelBuilder.AddMarkupContent(13, " Video Library\n        ");
                }));
                stackBuilder.CloseComponent();
            }));
            headerBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(15);
        builder.AddComponentParameter(16, "ChildContent", (RenderFragment)(bodyBuilder =>
        {
            bodyBuilder.OpenComponent<FluentStack>(17);
            bodyBuilder.AddComponentParameter(18, "Orientation", Orientation.Vertical);
            bodyBuilder.AddComponentParameter(19, "ChildContent", (RenderFragment)(stackBuilder =>
            {
                stackBuilder.OpenComponent<FluentTabs>(20);
                stackBuilder.AddComponentParameter(21, "Style", "width: 100%;");
                stackBuilder.AddComponentParameter(22, "ChildContent", (RenderFragment)(tabsBuilder =>
                {
                    tabsBuilder.OpenComponent<FluentTab>(23);
                    tabsBuilder.AddComponentParameter(24, "Label", "ImportVideo");
                    tabsBuilder.AddComponentParameter(25, "Id", "ImportVideoTab");
                    tabsBuilder.AddComponentParameter(26, "Style", "width: 100%;");
                    tabsBuilder.AddComponentParameter(27, "Header", (RenderFragment)(tabHeaderBuilder =>
                    {
                        tabHeaderBuilder.OpenComponent<FluentLabel>(28);
                        tabHeaderBuilder.AddComponentParameter(29, "Typo", Typography.Subject);
                        tabHeaderBuilder.AddComponentParameter(30, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddContent(31, "Import Video");
                        }));
                        tabHeaderBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddComponentParameter(32, "Content", (RenderFragment)(tabContentBuilder =>
                    {
                        // Makes Content available as a cascading value to DeviceVideoImport and
                        // its descendants; the library tab receives the device through
                        // DisplayAllVideosForADeviceAsync instead.
                        tabContentBuilder.OpenComponent<CascadingValue<XdOneDevice>>(33);
                        tabContentBuilder.AddComponentParameter(34, "Value", Content);
                        tabContentBuilder.AddComponentParameter(35, "ChildContent", (RenderFragment)(cascadeBuilder =>
                        {
                            cascadeBuilder.OpenComponent<DeviceVideoImport>(36);
                            // Stores the import child so the footer and SaveVideoAsync can read
                            // IsValidFile and call its save.
                            cascadeBuilder.AddComponentReferenceCapture(37, component => videoImportComponent = (DeviceVideoImport)component);
                            cascadeBuilder.CloseComponent();
                        }));
                        tabContentBuilder.CloseComponent();
                        tabContentBuilder.AddMarkupContent(38, "\n                    <br>");
                    }));
                    tabsBuilder.CloseComponent();

                    tabsBuilder.OpenComponent<FluentTab>(40);
                    tabsBuilder.AddComponentParameter(41, "Label", "VideoLibrary");
                    tabsBuilder.AddComponentParameter(42, "Id", "VideoLibraryTab");
                    tabsBuilder.AddComponentParameter(43, "Style", "width: 100%;");
                    tabsBuilder.AddComponentParameter(44, "Header", (RenderFragment)(tabHeaderBuilder =>
                    {
                        tabHeaderBuilder.OpenComponent<FluentLabel>(45);
                        tabHeaderBuilder.AddComponentParameter(46, "Typo", Typography.Subject);
                        tabHeaderBuilder.AddComponentParameter(47, "ChildContent", (RenderFragment)(labelBuilder =>
                        {
                            labelBuilder.AddContent(48, "Video Library");
                        }));
                        tabHeaderBuilder.CloseComponent();
                        tabHeaderBuilder.OpenComponent<FluentBadge>(50);
                        tabHeaderBuilder.AddComponentParameter(51, "Circular", true);
                        tabHeaderBuilder.AddComponentParameter(52, "Appearance", (Appearance?)Appearance.Accent);
                        tabHeaderBuilder.AddComponentParameter(53, "Style", "margin-left: 5px;");
                        tabHeaderBuilder.AddComponentParameter(54, "ChildContent", (RenderFragment)(badgeBuilder =>
                        {
                            // Reads the count from the captured library component at render time.
                            // A new count shows only after this dialog re-renders, as
                            // DisplayAllVideosAsync does after loading.
                            badgeBuilder.AddContent(55, videoLibraryComponent!.VideoCount);
                        }));
                        tabHeaderBuilder.CloseComponent();
                    }));
                    tabsBuilder.AddComponentParameter(56, "Content", (RenderFragment)(tabContentBuilder =>
                    {
                        tabContentBuilder.OpenComponent<DeviceVideoLibrary>(57);
                        tabContentBuilder.AddComponentParameter(58, "AllowEdit", true);
                        // Stores the library child so DisplayAllVideosAsync and the badge can
                        // reach it.
                        tabContentBuilder.AddComponentReferenceCapture(59, component => videoLibraryComponent = (DeviceVideoLibrary)component);
                        tabContentBuilder.CloseComponent();
                    }));
                    tabsBuilder.CloseComponent();
                }));
                stackBuilder.CloseComponent();
            }));
            bodyBuilder.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(61);
        builder.AddComponentParameter(62, "ChildContent", (RenderFragment)(footerBuilder =>
        {
            // IsValidFile belongs to the child component. A change there does not re-render this
            // dialog, so the Save button appears or disappears on this dialog's next render, for
            // example one caused by a File_Imported message.
            if (videoImportComponent is not null && videoImportComponent.IsValidFile)
            {
                footerBuilder.OpenComponent<FluentButton>(63);
                footerBuilder.AddComponentParameter(64, "Appearance", (Appearance?)Appearance.Accent);
                // Passing this as the receiver makes Blazor re-render the dialog once the handler
                // finishes, which refreshes the footer and badge after a save.
                footerBuilder.AddComponentParameter(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveVideoAsync));
                footerBuilder.AddComponentParameter(66, "ChildContent", (RenderFragment)(buttonBuilder =>
                {
                    buttonBuilder.AddMarkupContent(67, "\n            Save Video\n        ");
                }));
                footerBuilder.CloseComponent();
            }

            footerBuilder.OpenComponent<FluentButton>(68);
            footerBuilder.AddComponentParameter(69, "Appearance", (Appearance?)Appearance.Neutral);
            footerBuilder.AddComponentParameter(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialogAsync));
            footerBuilder.AddComponentParameter(71, "ChildContent", (RenderFragment)(buttonBuilder =>
            {
                buttonBuilder.AddMarkupContent(72, "\n        Close\n    ");
            }));
            footerBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The handler can be called from whatever thread publishes the message, which is why
        // HandleRefreshMessageAsync marshals its re-render through InvokeAsync.
        messageHubSubscriptionId = messageHub.Subscribe<Message>(async message => await HandleRefreshMessageAsync(message));
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading waits for the first render because videoLibraryComponent is only captured then;
        // calling it from OnInitialized would dereference null.
        if(firstRender == true)
        {
            await DisplayAllVideosAsync();
        }
    }

    /// <summary>
    /// Saves the file chosen in the import tab, then reloads the library so the new video and count
    /// appear.
    /// </summary>
    private async Task SaveVideoAsync()
    {
        try
        {
            // Checked again here because the Save button reflects IsValidFile as of the last
            // render, which may be stale by the time of the click.
            if (videoImportComponent is not null && videoImportComponent.IsValidFile)
            {
                await videoImportComponent.SaveVideoAsync();

                // The reload runs only if the save did not throw; a failed save skips it and falls
                // through to the catch.
                await DisplayAllVideosAsync();
            }
            else
            {
                // Reached when the import child is missing or reports no valid file.
                toastService.ShowError("No valid video file to import.");
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "VideoLibraryDialog.SaveVideoAsync");
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    /// <summary>
    /// Closes the hosting dialog; a failure is logged and reported instead of propagating to the
    /// button.
    /// </summary>
    private async Task CloseDialogAsync()
    {
        try
        {
            await Dialog.CloseAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Firmware.CloseModalAsync");
            toastService.ShowError(ex.Message);
        }
    }

    private async Task HandleRefreshMessageAsync(Message message)
    {
        // Only File_Imported messages cause a re-render; other message types are ignored.
        if (message.MessageType == MessageType.File_Imported)
        {
            // InvokeAsync moves the re-render onto the renderer's synchronization context, since
            // the hub may deliver on another thread. The footer then re-evaluates IsValidFile.
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Loads the device's videos into the library child, then re-renders this dialog. Without that
    /// re-render, the badge and footer would keep the values from before the load, because the
    /// child's own update does not re-render its parent.
    /// </summary>
    private async Task DisplayAllVideosAsync()
    {
        try
        {
            // The null-forgiving operator assumes the library child has been captured, which holds
            // from the first render onward.
            await videoLibraryComponent!.DisplayAllVideosForADeviceAsync(Content);

            await InvokeAsync(StateHasChanged);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "DataAnalysis.DisplayVideosAsync");
            toastService.ShowError("An error has occurred: " + ex.Message);
        }
    }

    public void Dispose()
    {
        // Removes the subscription so the hub stops invoking a handler that belongs to a disposed
        // component.
        messageHub.Unsubscribe(messageHubSubscriptionId);
        GC.SuppressFinalize(this);
    }
}

/*
 * Runs a Blazor dialog that drives a firmware update of one device through the injected bootloader
 * service. On open, it stops automatic device discovery, resets the bootloader, creates a shared
 * cancellation source and starts a 500 ms loop that re-renders the dialog. If automatic checks are
 * enabled it then picks the latest firmware; otherwise it waits for the user to drop or browse for
 * a file. Either route sets the file path and calls PrepareForUpdateAsync; the Update button
 * appears once the bootloader reaches AwaitingUserAction, and it reuses the same model, path and
 * token. The rendered sections follow the bootloader's state as the loop polls it. Closing cancels
 * unfinished work, and disposal restarts discovery and stops the loop.
 */
namespace BreatheLite.Razor.Dialogs
{
    using BreatheLite.Core.Models;
    using BreatheLite.Core.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Logging;
    using Microsoft.FluentUI.AspNetCore.Components;
    using Microsoft.FluentUI.AspNetCore.Components.Extensions;
    using SelraBex;
    using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

    /// <summary>
    /// The dialog service passes the target device in through Content, the parameter defined by
    /// IDialogContentComponent&lt;XdOneDevice&gt;. IAsyncDisposable lets the framework await the
    /// shutdown of the refresh loop.
    /// </summary>
    public class FirmwareDialog : ComponentBase, IDialogContentComponent<XdOneDevice>, IAsyncDisposable
    {
        /// <summary>
        /// This is the fixed destination for manually chosen files, and each import overwrites it.
        /// It is built by plain string concatenation, so it only forms a path inside the firmware
        /// folder when FirmwarePath already ends with a directory separator.
        /// </summary>
        private readonly string _manualFirmwarePath = MultiPlatform.FirmwarePath + "firmware.tdfu";
        /// <summary>
        /// This is two-way bound to the file input's progress bar and is set back to 0 after every
        /// completed import.
        /// </summary>
        private int importProgressPercent = 0;
        private FluentInputFileEventArgs[] Files = [];
        /// <summary>
        /// Once true, the file picker is no longer rendered, so a second file cannot be chosen in
        /// the same session.
        /// </summary>
        private bool _validFile = false;
        private string _filePath = string.Empty;
        /// <summary>
        /// This is set in PrepareForUpdateAsync and read again by UpdateFirmwareAsync, so both
        /// bootloader calls target the same model.
        /// </summary>
        private SelraBex.Enums.Model _model = SelraBex.Enums.Model.XdOne;
        /// <summary>
        /// The refresh loop has its own timer, token source and task, kept apart from _cts. Both
        /// are cancelled in DisposeAsync.
        /// </summary>
        private PeriodicTimer? _refreshTimer;
        private CancellationTokenSource? _refreshTimerCts;
        private Task? _refreshTask;
        /// <summary>
        /// This token is shared by the prepare and update calls. It is cancelled by
        /// CloseDialogAsync unless the update has completed, and again on disposal. The
        /// null-forgiving uses rely on OnInitializedAsync creating it before either call can run.
        /// </summary>
        private CancellationTokenSource? _cts;

        [Parameter]
        public XdOneDevice Content { get; set; } = null!;

        [Inject] private ILogger<FirmwareDialog> logger { get; set; } = null!;
        [Inject] private IAppNotificationService appNotificationService { get; set; } = null!;
        [Inject] private IFirmwareUpdateService firmwareUpdateService { get; set; } = null!;
        [Inject] private IAppSettingsService appSettingsService { get; set; } = null!;
        [Inject] private IAutomaticDeviceDiscoveryService automaticDeviceDiscoveryService { get; set; } = null!;
        [Inject] private IToastService toastService { get; set; } = null!;
        [Inject] private IBootloader bootloader { get; set; } = null!;

        [CascadingParameter]
        public FluentDialog Dialog { get; set; } = default!;

        /// <summary>
        /// Builds the header, body and footer by hand. Sequence numbers are literal constants, as
        /// Blazor's diffing expects. The body fragment uses 14–18, the body helpers use numbers
        /// from 19 up to 187, and the footer starts at 188. New elements must take unused numbers
        /// in their region.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentDialogHeader>(0);
            builder.AddComponentParameter(1, "ShowDismiss", false);
            builder.AddAttribute(2, "ChildContent", new RenderFragment(header =>
            {
                header.OpenComponent<FluentStack>(3);
                header.AddComponentParameter(4, "VerticalAlignment", VerticalAlignment.Center);
                header.AddAttribute(5, "ChildContent", new RenderFragment(stack =>
                {
                    stack.OpenComponent<FluentIcon<Icons.Regular.Size24.DeveloperBoard>>(6);
                    stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.DeveloperBoard());
                    stack.CloseComponent();

                    stack.OpenComponent<FluentLabel>(9);
                    stack.AddComponentParameter(10, "Typo", Typography.PaneHeader);
                    stack.AddAttribute(11, "ChildContent", new RenderFragment(label => label.AddMarkupContent(12, "Firmware Update")));
                    stack.CloseComponent();
                }));
                header.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogBody>(14);
            builder.AddAttribute(15, "ChildContent", new RenderFragment(body =>
            {
                body.OpenComponent<FluentStack>(16);
                body.AddComponentParameter(17, "Orientation", Orientation.Vertical);
                body.AddAttribute(18, "ChildContent", new RenderFragment(this.BuildBodyContent));
                body.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<FluentDialogFooter>(188);
            builder.AddAttribute(189, "ChildContent", new RenderFragment(footer =>
            {
                footer.OpenComponent<FluentButton>(190);
                footer.AddComponentParameter(191, "Appearance", Appearance.Neutral);
                // The Close button goes through CloseDialogAsync, which picks the dialog result
                // and the cancellation behaviour from the bootloader's state.
                footer.AddComponentParameter(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.CloseDialogAsync));
                footer.AddAttribute(193, "ChildContent", new RenderFragment(button => button.AddMarkupContent(194, "Close")));
                footer.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Each section is tested on its own rather than as an else-chain, so several can render
        /// together. For example, in UpdateInProgress with metadata loaded, both the program
        /// details and the progress bars appear. The file input shows only when automatic checks
        /// are off, no usable file has been chosen, and the update is not Complete.
        /// </summary>
        private void BuildBodyContent(RenderTreeBuilder builder)
        {
            if (!this.appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates && !this._validFile && this.bootloader.State != SelraBex.Enums.BootloaderState.Complete)
            {
                this.BuildFileInput(builder);
            }

            if (this.bootloader.ProgramMetaData != null)
            {
                this.BuildProgramDetails(builder);
            }

            if (this.bootloader.State == SelraBex.Enums.BootloaderState.UpdateInProgress)
            {
                this.BuildUpdateProgress(builder);
            }

            if (this.bootloader.State == SelraBex.Enums.BootloaderState.Complete)
            {
                this.BuildUpdateComplete(builder);
            }

            if (this.bootloader.State == SelraBex.Enums.BootloaderState.Error)
            {
                this.BuildUpdateError(builder);
            }
        }

        /// <summary>
        /// Saves the upload to a temporary folder and allows one file of at most 10 × 1024 × 1024 =
        /// 10,485,760 bytes. Because the Accept list includes "*", the picker does not filter by
        /// type. The .tdfu check happens in HandleFileImportedAsync, which OnCompleted invokes.
        /// </summary>
        private void BuildFileInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentInputFile>(19);
            builder.AddComponentParameter(20, "Id", "fileUploader");
            builder.AddComponentParameter(21, "Mode", InputFileMode.SaveToTemporaryFolder);
            builder.AddComponentParameter(22, "Multiple", false);
            builder.AddComponentParameter(23, "MaximumFileCount", 1);
            builder.AddComponentParameter(24, "MaximumFileSize", 10L * 1024 * 1024);
            builder.AddComponentParameter(25, "Accept", "*,.tdfu");
            builder.AddComponentParameter(26, "OnCompleted", EventCallback.Factory.Create<IEnumerable<FluentInputFileEventArgs>>(this, this.HandleFileImportedAsync));
            builder.AddComponentParameter(27, "Style", "height: 100px; width: 99%;");
            builder.AddComponentParameter(28, "ProgressPercent", this.importProgressPercent);
            // Writing the value back to the field lets the next render, including the 500 ms
            // refresh, pass the current upload progress back in.
            builder.AddComponentParameter(29, "ProgressPercentChanged", EventCallback.Factory.Create<int>(this, value => this.importProgressPercent = value));
            builder.AddAttribute(30, "ChildContent", new RenderFragment(input =>
            {
                input.OpenElement(31, "label");
                input.AddAttribute(32, "style", "margin-top: 15px;");
                input.AddAttribute(33, "for", "fileUploader");
                input.OpenComponent<FluentIcon<Icons.Regular.Size24.ArrowUpload>>(34);
                input.AddComponentParameter(35, "Value", new Icons.Regular.Size24.ArrowUpload());
                input.CloseComponent();
                input.CloseElement();

                // The Windows text mentions only browsing, while other platforms also mention
                // dragging a file onto the area.
                if (OperatingSystem.IsWindows())
                {
                    input.AddMarkupContent(36, "<div><label for=\"fileUploader\">Browse</label>\n                            for a .tdfu file to update the device.<span style=\"color: red;\">*</span>.\n                            <br>\n                            <em>Maximum of 1 file allowed.</em></div>");
                }
                else
                {
                    input.AddMarkupContent(37, "<div>\n                            Drag a .tdfu file here to update the device,\n                            or <label for=\"fileUploader\">browse</label>\n                            for a file.<span style=\"color: red;\">*</span>.\n                            <br>\n                            <em>Maximum of 1 file allowed.</em></div>");
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows the version, product number and product name from the bootloader's metadata
        /// between two dividers. It then shows a status line and, when allowed, the Update button
        /// that calls UpdateFirmwareAsync.
        /// </summary>
        private void BuildProgramDetails(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(38);
            builder.AddComponentParameter(39, "Orientation", Orientation.Vertical);
            builder.AddAttribute(40, "ChildContent", new RenderFragment(details =>
            {
                details.OpenComponent<FluentDivider>(41);
                details.AddComponentParameter(42, "Style", "width: 100%;");
                details.AddComponentParameter(43, "Role", DividerRole.Presentation);
                details.CloseComponent();

                details.OpenComponent<FluentStack>(45);
                details.AddComponentParameter(46, "Orientation", Orientation.Horizontal);
                details.AddAttribute(47, "ChildContent", new RenderFragment(row =>
                {
                    // Helper calls must not overlap their sequence ranges. The prefixed BuildLabel
                    // uses five numbers, so this call takes 48–52 and the spacer can use 54. The
                    // divider at 56 takes 56–59, leaving 61 free for the next label.
                    BuildLabel(row, 48, "Version: ", this.bootloader.ProgramMetaData.Version);
                    row.OpenComponent<FluentSpacer>(54);
                    row.CloseComponent();
                    BuildVerticalDivider(row, 56);
                    BuildLabel(row, 61, "Product Number: ", this.bootloader.ProgramMetaData.ProductTx);
                    row.OpenComponent<FluentSpacer>(67);
                    row.CloseComponent();
                    BuildVerticalDivider(row, 69);
                    BuildLabel(row, 74, "Product Name: ", this.bootloader.ProgramMetaData.ProductString);
                }));
                details.CloseComponent();

                details.OpenComponent<FluentDivider>(80);
                details.AddComponentParameter(81, "Style", "width: 100%;");
                details.AddComponentParameter(82, "Role", DividerRole.Presentation);
                details.CloseComponent();

                details.OpenComponent<FluentSpacer>(84);
                details.CloseComponent();

                // The status line is hidden in Error and Complete because those states render
                // their own sections. The error section repeats the same Status text after
                // "Error:".
                if (this.bootloader.State != SelraBex.Enums.BootloaderState.Error && this.bootloader.State != SelraBex.Enums.BootloaderState.Complete)
                {
                    BuildLabel(details, 85, "Status: ", this.bootloader.Status);
                }

                // The Update button is offered only once preparation has left the bootloader in
                // AwaitingUserAction.
                if (this.bootloader.ProgramMetaData != null && this.bootloader.State == SelraBex.Enums.BootloaderState.AwaitingUserAction)
                {
                    details.OpenComponent<FluentButton>(90);
                    details.AddComponentParameter(91, "IconStart", new Icons.Regular.Size16.ArrowCircleDown());
                    details.AddComponentParameter(92, "Appearance", Appearance.Accent);
                    details.AddComponentParameter(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, this.UpdateFirmwareAsync));
                    details.AddAttribute(94, "ChildContent", new RenderFragment(button => button.AddMarkupContent(95, "Update")));
                    details.CloseComponent();
                }
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Shows two 0–100 bars, one for download and one for verification. The values are nullable
        /// percentages read from the bootloader on each render, and the bars only advance as the
        /// refresh timer re-renders.
        /// </summary>
        private void BuildUpdateProgress(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(96);
            builder.AddComponentParameter(97, "Orientation", Orientation.Vertical);
            builder.AddAttribute(98, "ChildContent", new RenderFragment(progress =>
            {
                progress.OpenComponent<FluentSpacer>(99);
                progress.CloseComponent();
                progress.OpenComponent<FluentSpacer>(101);
                progress.CloseComponent();
                BuildLabel(progress, 103, "Download Progress:");
                // Starting at 108, the bar uses 108–114, which is why the next spacer is numbered
                // 116.
                BuildProgressBar(progress, 108, this.bootloader.DownloadPercentage, Color.Accent);
                progress.OpenComponent<FluentSpacer>(116);
                progress.CloseComponent();
                progress.OpenComponent<FluentSpacer>(118);
                progress.CloseComponent();
                BuildLabel(progress, 120, "Verify Progress:");
                BuildProgressBar(progress, 125, this.bootloader.VerificationPercentage, Color.Success);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Centres a success checkmark and a completion message, each placed between two spacers in
        /// its own horizontal row.
        /// </summary>
        private void BuildUpdateComplete(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(132);
            builder.AddComponentParameter(133, "Orientation", Orientation.Vertical);
            builder.AddAttribute(134, "ChildContent", new RenderFragment(complete =>
            {
                complete.OpenComponent<FluentStack>(135);
                complete.AddComponentParameter(136, "Orientation", Orientation.Horizontal);
                complete.AddAttribute(137, "ChildContent", new RenderFragment(iconRow =>
                {
                    iconRow.OpenComponent<FluentSpacer>(138);
                    iconRow.CloseComponent();
                    iconRow.OpenComponent<FluentIcon<Icons.Regular.Size48.CheckmarkCircle>>(140);
                    iconRow.AddComponentParameter(141, "Value", new Icons.Regular.Size48.CheckmarkCircle());
                    iconRow.AddComponentParameter(142, "Color", Color.Success);
                    iconRow.CloseComponent();
                    iconRow.OpenComponent<FluentSpacer>(144);
                    iconRow.CloseComponent();
                }));
                complete.CloseComponent();

                complete.OpenComponent<FluentStack>(146);
                complete.AddComponentParameter(147, "Orientation", Orientation.Horizontal);
                complete.AddAttribute(148, "ChildContent", new RenderFragment(textRow =>
                {
                    textRow.OpenComponent<FluentSpacer>(149);
                    textRow.CloseComponent();
                    BuildLabel(textRow, 151, "Firmware update complete.");
                    textRow.OpenComponent<FluentSpacer>(156);
                    textRow.CloseComponent();
                }));
                complete.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Centres a warning icon over the bootloader's Status text, which serves as the error
        /// message in this state.
        /// </summary>
        private void BuildUpdateError(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentStack>(157);
            builder.AddComponentParameter(158, "Orientation", Orientation.Vertical);
            builder.AddAttribute(159, "ChildContent", new RenderFragment(error =>
            {
                error.OpenComponent<FluentStack>(160);
                error.AddComponentParameter(161, "Orientation", Orientation.Horizontal);
                error.AddAttribute(162, "ChildContent", new RenderFragment(iconRow =>
                {
                    iconRow.OpenComponent<FluentSpacer>(163);
                    iconRow.CloseComponent();
                    iconRow.OpenComponent<FluentIcon<Icons.Regular.Size48.Warning>>(165);
                    iconRow.AddComponentParameter(166, "Value", new Icons.Regular.Size48.Warning());
                    iconRow.AddComponentParameter(167, "Color", Color.Error);
                    iconRow.CloseComponent();
                    iconRow.OpenComponent<FluentSpacer>(169);
                    iconRow.CloseComponent();
                }));
                error.CloseComponent();

                error.OpenComponent<FluentStack>(171);
                error.AddComponentParameter(172, "Orientation", Orientation.Horizontal);
                error.AddAttribute(173, "ChildContent", new RenderFragment(textRow =>
                {
                    textRow.OpenComponent<FluentSpacer>(174);
                    textRow.CloseComponent();
                    BuildLabel(textRow, 176, "Error:");
                    BuildLabel(textRow, 181, this.bootloader.Status);
                    textRow.OpenComponent<FluentSpacer>(186);
                    textRow.CloseComponent();
                }));
                error.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes sequence through sequence + 3, so callers leave at least four numbers before
        /// their next element. The text is added as object content, so non-string values such as
        /// Status can be passed directly.
        /// </summary>
        private static void BuildLabel(RenderTreeBuilder builder, int sequence, object? text)
        {
            builder.OpenComponent<FluentLabel>(sequence);
            builder.AddComponentParameter(sequence + 1, "Typo", Typography.Subject);
            builder.AddAttribute(sequence + 2, "ChildContent", new RenderFragment(label => label.AddContent(sequence + 3, text)));
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes sequence through sequence + 4, five numbers in all. The prefix and value are
        /// added as separate content nodes inside one label.
        /// </summary>
        private static void BuildLabel(RenderTreeBuilder builder, int sequence, string prefix, object? value)
        {
            builder.OpenComponent<FluentLabel>(sequence);
            builder.AddComponentParameter(sequence + 1, "Typo", Typography.Subject);
            builder.AddAttribute(sequence + 2, "ChildContent", new RenderFragment(label =>
            {
                label.AddContent(sequence + 3, prefix);
                label.AddContent(sequence + 4, value);
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes sequence through sequence + 3. The fixed 30px height suits the horizontal
        /// details row it separates.
        /// </summary>
        private static void BuildVerticalDivider(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenComponent<FluentDivider>(sequence);
            builder.AddComponentParameter(sequence + 1, "Style", "height: 30px;");
            builder.AddComponentParameter(sequence + 2, "Role", DividerRole.Presentation);
            builder.AddComponentParameter(sequence + 3, "Orientation", Orientation.Vertical);
            builder.CloseComponent();
        }

        /// <summary>
        /// Consumes sequence through sequence + 6. With Min 0 and Max 100, the value is read as a
        /// percentage. The Color enum is converted to its attribute string because it is passed by
        /// name as a parameter.
        /// </summary>
        private static void BuildProgressBar(RenderTreeBuilder builder, int sequence, int? value, Color color)
        {
            builder.OpenComponent<FluentProgress>(sequence);
            builder.AddComponentParameter(sequence + 1, "Style", "width: 100%;");
            builder.AddComponentParameter(sequence + 2, "Min", 0);
            builder.AddComponentParameter(sequence + 3, "Max", 100);
            builder.AddComponentParameter(sequence + 4, "Value", value);
            builder.AddComponentParameter(sequence + 5, "Stroke", ProgressStroke.Large);
            builder.AddComponentParameter(sequence + 6, "Color", color.ToAttributeValue());
            builder.CloseComponent();
        }
        
        /// <summary>
        /// The order matters. Discovery is stopped for the dialog's lifetime and restarted in
        /// DisposeAsync. The bootloader is reset so that no state from an earlier session renders.
        /// _cts is created before any path can reach PrepareForUpdateAsync, which dereferences it.
        /// Exceptions are logged and shown as a toast rather than rethrown, so the dialog stays
        /// open.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {
                this.automaticDeviceDiscoveryService.Stop();
                this.bootloader.ResetState();

                this._cts = new();
                this.StartRefreshTimer();

                if (this.appSettingsService.AppSettings.AutomaticallyCheckForFirmwareUpdates == true)
                {
                    await this.SetupAutomaticUpdateAsync();
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, nameof(this.OnInitializedAsync));
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Takes only the first file, since the input allows one. A name containing ".tdfu"
        /// anywhere is copied to the fixed firmware path and passed on for preparation; any other
        /// name leaves _validFile false, so the picker stays visible. An empty collection changes
        /// only Files and the progress value.
        /// </summary>
        private async Task HandleFileImportedAsync(IEnumerable<FluentInputFileEventArgs> files)
        {
            try
            {
                this.Files = [.. files];
                this.importProgressPercent = 0; // reset progress

                var file = files.FirstOrDefault();
                if (file != null)
                {
                    if (file.Name.Contains(".tdfu"))
                    {
                        this._validFile = true;
                        // LocalFile exists because the input runs in SaveToTemporaryFolder mode.
                        // Passing overwrite true replaces any file left by an earlier import.
                        file.LocalFile.CopyTo(_manualFirmwarePath, true);
                        this._filePath = _manualFirmwarePath;
                        await this.PrepareForUpdateAsync();
                    }
                    else
                    {
                        this._validFile = false;
                    }
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "BootloaderModal.HandleFileSelected");
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// If the service reports no newer firmware for the device's model and version, the dialog
        /// shows an info toast, closes with a false result and stops there. Otherwise it takes the
        /// latest firmware entry and prepares the update only when its version is valid and its
        /// path contains ".tdfu". A missing entry sets _validFile to false. The final re-render is
        /// routed through InvokeAsync so it runs on the renderer's context.
        /// </summary>
        private async Task SetupAutomaticUpdateAsync()
        {
            try
            {
                if (this.firmwareUpdateService.IsUpdateAvailable(this.Content.Model, this.Content.FirmwareVersion) == false)
                {
                    this.toastService.ShowInfo("The device is currently running the latest version of firmware.");
                    await this.Dialog.CloseAsync(false);
                    return;
                }

                var firmwareInfo = this.firmwareUpdateService.GetDeviceLatestFirmware(this.Content.Model);
                if (firmwareInfo != null)
                {
                    if (firmwareInfo.VersionNo.IsValid() && firmwareInfo.FilePath.Contains(".tdfu"))
                    {
                        this._validFile = true;
                        this._filePath = firmwareInfo.FilePath;
                        await this.PrepareForUpdateAsync();
                    }
                }
                else
                {
                    this._validFile = false;
                }

                await this.InvokeAsync(this.StateHasChanged);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, nameof(this.SetupAutomaticUpdateAsync));
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Maps the device's model to the bootloader's enum: XdOne maps to XdOne, and any other
        /// value maps to XdOnePlus. The result is stored for UpdateFirmwareAsync. Cancellation from
        /// closing the dialog is logged as information without a toast; other failures are logged
        /// and shown.
        /// </summary>
        private async Task PrepareForUpdateAsync()
        {
            try
            {
                this._model = this.Content.Model == XdOnePlusComms.Enums.XdOneModels.XdOne ?
                    SelraBex.Enums.Model.XdOne :
                    SelraBex.Enums.Model.XdOnePlus;

                await this.bootloader.PrepareForUpdateAsync(this._model, this._filePath, this.Content.Serial, this.Content.Name, this.Content.ComPort, this._cts!.Token);
            }
            catch (OperationCanceledException)
            {
                this.logger.LogInformation("Firmware update cancelled by the user.");
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, nameof(this.PrepareForUpdateAsync));
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Runs after a fixed one-second pause. It passes the same model, file path, device
        /// identity, port and shared token that preparation used, so the flashed file is the one
        /// that was prepared.
        /// </summary>
        private async Task UpdateFirmwareAsync()
        {
            try
            {
                await Task.Delay(1000);
                await this.bootloader.UpdateFirmwareAsync(this._model, this._filePath, this.Content.Serial, this.Content.Name, this.Content.ComPort, this._cts!.Token);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, nameof(this.UpdateFirmwareAsync));
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Every 500 ms the loop re-renders through InvokeAsync, because it runs on a thread-pool
        /// thread outside the renderer's context. Bootloader state and progress only reach the
        /// screen through this polling. The loop ends when its token is cancelled, which is
        /// swallowed here, or when the timer is disposed and WaitForNextTickAsync returns false.
        /// </summary>
        private void StartRefreshTimer()
        {
            this._refreshTimerCts = new CancellationTokenSource();
            this._refreshTimer = new PeriodicTimer(TimeSpan.FromMilliseconds(500));
            this._refreshTask = Task.Run(async () =>
            {
                try
                {
                    while (await this._refreshTimer.WaitForNextTickAsync(this._refreshTimerCts.Token))
                    {
                        await this.InvokeAsync(this.StateHasChanged);
                    }
                }
                catch (OperationCanceledException) { }
            });
        }

        /// <summary>
        /// Unless the update is Complete, the dialog cancels the shared token to stop any running
        /// prepare or update and then closes with a false result. On Complete it records an info
        /// notification for the device's serial and closes with true. State is read separately in
        /// each check, so both depend on the value at that moment.
        /// </summary>
        private async Task CloseDialogAsync()
        {
            try
            {
                if (this.bootloader.State != SelraBex.Enums.BootloaderState.Complete)
                {
                    this._cts?.Cancel();
                }

                if (this.bootloader.State == SelraBex.Enums.BootloaderState.Complete)
                {
                    await this.appNotificationService.AddAsync(new BreatheLite.Core.Models.AppNotification(this.Content.Serial, BreatheLite.Core.Enums.NotificationType.Info, "Firmware update complete", $"The firmware update for {this.Content.Name} has completed successfully."));
                    await this.Dialog.CloseAsync(true);
                }
                else
                {
                    await this.Dialog.CloseAsync(false);
                }
            }
            catch (OperationCanceledException)
            {
                this.logger.LogInformation("Firmware update cancelled by the user.");
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Firmware.CloseModalAsync");
                this.toastService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Restarts the discovery stopped in OnInitializedAsync. It then cancels both token sources
        /// and disposes the timer. It awaits the refresh task so that no re-render runs after
        /// disposal, and only then disposes the token sources, so the loop never observes a
        /// disposed token.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            this.automaticDeviceDiscoveryService.Start();
            this._cts?.Cancel();
            this._refreshTimerCts?.Cancel();
            this._refreshTimer?.Dispose();

            if (this._refreshTask != null)
            {
                try
                {
                    await this._refreshTask;
                }
                catch (OperationCanceledException) { }
            }

            this._cts?.Dispose();
            this._refreshTimerCts?.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}

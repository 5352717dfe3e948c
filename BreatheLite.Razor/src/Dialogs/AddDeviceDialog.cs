/*
 * Renders a dialog where a user enters a device serial number and picks a model, then registers
 * that device. The render tree builds a header, a body with a text field and a model dropdown
 * bound to private fields, and a footer with Save and Close buttons. Save runs AddAsync, which
 * validates the serial, checks for duplicates, saves the device, records a notification, publishes
 * a refresh message and closes the dialog with a true result. Close ends the dialog with false.
 */
using System.Linq.Expressions;
using BreatheLite.Core.Models;
using BreatheLite.Core.Services;
using Easy.MessageHub;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;
using Message = BreatheLite.Core.Models.Message;
using MessageType = BreatheLite.Core.Enums.MessageType;
using Microsoft.FluentUI.AspNetCore.Components.Extensions;
using BreatheLite.Core.Enums;

namespace BreatheLite.Razor.Dialogs;

/// <summary>
/// Hosted as the content of a FluentDialog, which cascades in the Dialog used to close it.
/// </summary>
public class AddDeviceDialog : ComponentBase, IDialogContentComponent<string>
{
    #region Fields

    [Parameter] public string? Content { get; set; } = default!;

    [CascadingParameter] public FluentDialog Dialog { get; set; } = default!;

    /// <summary>
    /// Filled once in OnInitialized and fed to the dropdown as its option list.
    /// </summary>
    private List<XdOnePlusComms.Enums.XdOneModels> _models = [];
    private XdOnePlusComms.Enums.XdOneModels _selectedModel = XdOnePlusComms.Enums.XdOneModels.XdOne;
    /// <summary>
    /// Written by the text field's ValueChanged callback on each change; null until the user types,
    /// which AddAsync treats as empty.
    /// </summary>
    private string serialNumber = default!;
    /// <summary>
    /// Serves both as the text field's maximum input length and as one of the two accepted serial
    /// lengths.
    /// </summary>
    private const int LongSerialNumberLength = 10;
    private const int ShortSerialNumberLength = 7;

    [Inject] private IAppNotificationService appNotificationService { get; set; } = default!;
    [Inject] private IMessageHub messageHub { get; set; } = default!;
    [Inject] private IDeviceService deviceService { get; set; } = default!;
    [Inject] private IToastService toastService { get; set; } = default!;

    #endregion Fields

    #region Page Initialization

    protected override void OnInitialized()
    {
        // Lists every value of the model enum in declared order, so new enum members appear in the
        // dropdown without further changes.
        _models = Enum.GetValues(typeof(XdOnePlusComms.Enums.XdOneModels))
                      .Cast<XdOnePlusComms.Enums.XdOneModels>()
                      .ToList();
    }

    #endregion Page Initialization

    #region Markup

    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diffing can match each frame to the same
    /// frame on later renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentDialogHeader>(0);
        // Hides the header's dismiss button, leaving the footer buttons as the visible way to
        // close.
        builder.AddComponentParameter(1, nameof(FluentDialogHeader.ShowDismiss), (bool?)false);
        builder.AddComponentParameter(2, nameof(FluentDialogHeader.ChildContent), (RenderFragment)(header =>
        {
            header.OpenComponent<FluentStack>(3);
            header.AddComponentParameter(4, nameof(FluentStack.VerticalAlignment), VerticalAlignment.Center);
            header.AddComponentParameter(5, nameof(FluentStack.ChildContent), (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentIcon<Icons.Regular.Size24.Add>>(6);
                stack.AddComponentParameter(7, "Value", new Icons.Regular.Size24.Add());
                stack.CloseComponent();

                stack.OpenComponent<FluentLabel>(8);
                stack.AddComponentParameter(9, nameof(FluentLabel.Typo), Typography.PaneHeader);
                stack.AddComponentParameter(10, nameof(FluentLabel.ChildContent), (RenderFragment)(label =>
                {
                    label.AddContent(11, "Add XD ONE Device");
                }));
                stack.CloseComponent();
            }));
            header.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogBody>(12);
        builder.AddComponentParameter(13, nameof(FluentDialogBody.ChildContent), (RenderFragment)(body =>
        {
            body.OpenComponent<FluentStack>(14);
            body.AddComponentParameter(15, nameof(FluentStack.Orientation), Orientation.Vertical);
            body.AddComponentParameter(16, nameof(FluentStack.ChildContent), (RenderFragment)(stack =>
            {
                stack.OpenComponent<FluentTextField>(17);
                stack.AddComponentParameter(18, "Style", "width: 100%;");
                stack.AddComponentParameter(19, "Label", "Device Serial Number");
                // The field cannot accept more than 10 characters, so longer serials never reach
                // AddAsync.
                stack.AddComponentParameter(20, "Maxlength", (int?)LongSerialNumberLength);
                stack.AddComponentParameter(21, "Value", serialNumber);
                // Two-way binding: the callback stores edits into serialNumber and the expression
                // identifies that field as the bound value.
                stack.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, value => serialNumber = value));
                stack.AddComponentParameter(23, "ValueExpression", (Expression<Func<string>>)(() => serialNumber));
                stack.CloseComponent();

                stack.OpenComponent<FluentSelect<XdOnePlusComms.Enums.XdOneModels>>(24);
                stack.AddComponentParameter(25, "Style", "width: 100%; margin-bottom: 15px;");
                stack.AddComponentParameter(26, "Width", "50px");
                stack.AddComponentParameter(27, "Label", "Device Model");
                stack.AddComponentParameter(28, "Items", (IEnumerable<XdOnePlusComms.Enums.XdOneModels>)_models);
                stack.AddComponentParameter(29, "Id", "xdOneModels");
                // Shows each enum value by its display name rather than its raw identifier.
                stack.AddComponentParameter(30, "OptionText", new Func<XdOnePlusComms.Enums.XdOneModels, string>(p => p.GetDisplayName()));
                stack.AddComponentParameter(31, "SelectedOption", _selectedModel);
                // Keeps _selectedModel in step with the dropdown, so AddAsync saves whichever
                // model is shown.
                stack.AddComponentParameter(32, "SelectedOptionChanged", EventCallback.Factory.Create<XdOnePlusComms.Enums.XdOneModels>(this, value => _selectedModel = value));
                stack.AddComponentParameter(33, "SelectedOptionExpression", (Expression<Func<XdOnePlusComms.Enums.XdOneModels>>)(() => _selectedModel));
                stack.CloseComponent();
            }));
            body.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<FluentDialogFooter>(34);
        builder.AddComponentParameter(35, nameof(FluentDialogFooter.ChildContent), (RenderFragment)(footer =>
        {
            footer.OpenComponent<FluentButton>(36);
            footer.AddComponentParameter(37, nameof(FluentButton.Appearance), (Appearance?)Appearance.Accent);
            // Save triggers the full validation and persistence path in AddAsync.
            footer.AddComponentParameter(38, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, AddAsync));
            footer.AddComponentParameter(39, nameof(FluentButton.ChildContent), (RenderFragment)(button =>
            {
                button.AddContent(40, "Save");
            }));
            footer.CloseComponent();

            footer.OpenComponent<FluentButton>(41);
            footer.AddComponentParameter(42, nameof(FluentButton.Appearance), (Appearance?)Appearance.Neutral);
            footer.AddComponentParameter(43, nameof(FluentButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            footer.AddComponentParameter(44, nameof(FluentButton.ChildContent), (RenderFragment)(button =>
            {
                button.AddContent(45, "Close");
            }));
            footer.CloseComponent();
        }));
        builder.CloseComponent();
    }

    #endregion Markup

    #region Methods

    /// <summary>
    /// Shows a toast for each rejected case and returns without closing, so the user can correct
    /// the input and try again.
    /// </summary>
    private async Task AddAsync()
    {
        if (string.IsNullOrEmpty(serialNumber))
        {
            toastService.ShowError("Please enter a valid serial number.");
            return;
        }

        // Accepts only lengths of exactly 7 or 10; for example "AB12345" (7) proceeds, while an
        // 8-character serial falls to the warning in the else branch.
        if (serialNumber.Length is ShortSerialNumberLength or LongSerialNumberLength)
        {
            // The serial is uppercased before the duplicate check and the save, so "ab12345" and
            // "AB12345" count as the same device.
            if (await deviceService.CheckIfDeviceAlreadyExistsAsync(serialNumber.ToUpper()))
            {
                toastService.ShowWarning($"{serialNumber.ToUpper()} serial number already exists, please enter a different serial number.");
                return;
            }

            // For "ab12345" the device is stored under "AB12345" with the name "<model display
            // name> - AB12345".
            var device = new XdOneDevice(serialNumber.ToUpper(), $"{_selectedModel.GetDisplayName()} - {serialNumber.ToUpper()}", _selectedModel);
            // A save count above zero is taken as success; zero or less shows an error and leaves
            // the dialog open.
            if (await deviceService.SaveAsync(device) > 0)
            {
                await appNotificationService.AddAsync(new AppNotification(serialNumber.ToUpper(), Core.Enums.NotificationType.Info, "Device Added", $"The device {_selectedModel.GetDisplayName()} - {serialNumber.ToUpper()} has been added successfully."));
                // Published after the notification is added, telling hub subscribers to reload
                // their data so the new device appears.
                messageHub.Publish(new Message(MessageType.Refresh));
                toastService.ShowSuccess($"{serialNumber.ToUpper()} has been successfully added.");
                // Closing with true as the result lets the dialog's caller tell a completed add
                // from a cancel.
                await Dialog.CloseAsync(true);
            }
            else
                toastService.ShowError("An error occurred while adding the device, please try again.");
        }
        else
            toastService.ShowWarning("Please enter a valid serial number, between 7 and 10 characters long.");
    }

    private async Task CloseAsync()
    {
        // Closes with false as the result, leaving the device list unchanged.
        await Dialog.CloseAsync(false);
    }

    #endregion Methods
}

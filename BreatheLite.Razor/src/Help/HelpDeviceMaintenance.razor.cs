/*
 * Builds a static help page in code by overriding BuildRenderTree instead of using Razor markup.
 * The page is a vertical FluentStack of five cards. AddSection draws each card's icon, bold
 * heading and divider, then runs one Render* method as the card body. The body methods build text
 * with AddParagraph and AddIcon and insert screenshots as raw HTML. Each helper wraps its output
 * in a region, so callers can number their frames from zero without clashing with the numbers
 * around them, and the only data shared between methods is the FirmwareNote constant.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Icons = Microsoft.FluentUI.AspNetCore.Components.Icons;

namespace BreatheLite.Razor.Help;

/// <summary>
/// Displays the device maintenance help page, covering compliance checking and firmware updates.
/// </summary>
public class HelpDeviceMaintenance : ComponentBase
{
    /// <summary>
    /// Holds HTML tags, so both firmware sections emit it with AddMarkupContent; passing it to
    /// AddContent instead would show the tags as literal text, because AddContent encodes its
    /// input.
    /// </summary>
    private const string FirmwareNote = "<b>Note:</b> Upgrading your device's firmware is an important step to keep it running smoothly and securely. However, it's important to note that this process will erase all of the data on your device. Before proceeding with the update, we highly recommend downloading all of the data before updating.";

    /// <summary>
    /// Sequence numbers 0 to 2 belong to this builder; the sections inside ChildContent restart at
    /// 0 because that fragment runs later against the stack component's own builder.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentStack>(0);
        builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
        // The cast gives the lambda a delegate type; without it the lambda cannot be converted for
        // the object-typed attribute value.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            // Each section gets a distinct literal sequence from 0 to 4 so the diff can match
            // cards across renders; the Render* method groups convert to RenderFragment because
            // their signature is void(RenderTreeBuilder).
            AddSection<Icons.Regular.Size24.WrenchScrewdriver>(stack, 0, "Device Maintenance", RenderOverview);
            AddSection<Icons.Regular.Size24.ClipboardCheckmark>(stack, 1, "Compliance Checking a Device", RenderComplianceCheck);
            AddSection<Icons.Regular.Size24.ClipboardTaskListLtr>(stack, 2, "Viewing Previous Compliance Check Results", RenderPreviousResults);
            // The automatic and manual firmware cards reuse the same icon type; AddIcon creates a
            // separate instance for each card.
            AddSection<Icons.Regular.Size24.PersonPhone>(stack, 3, "Automatically Updating Firmware", RenderAutomaticFirmwareUpdate);
            AddSection<Icons.Regular.Size24.PersonPhone>(stack, 4, "Manually Updating Firmware", RenderManualFirmwareUpdate);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Three paragraphs at sequences 0 to 2; the first two combine encoded text with a raw markup
    /// frame, so the anchor and bold text render as HTML while the rest of the sentence is escaped.
    /// </summary>
    private static void RenderOverview(RenderTreeBuilder builder)
    {
        AddParagraph(builder, 0, label =>
        {
            label.AddContent(0, "To keep your XD ONE and XD1+ devices running optimally, we recommend running a Compliance Check on the device every 90 days. To perform a compliance check on a device we recommend that you purchase a ");
            // AddMarkupContent inserts the anchor unescaped, and target _blank opens it in a new
            // browser tab.
            label.AddMarkupContent(1, "<a href=\"https://vendor.example/accessory/compliance-pack/\" target=\"_blank\">Jalmebex Compliance Pack</a>.");
        });
        AddParagraph(builder, 1, label =>
        {
            label.AddContent(0, "In addition to running a compliance check, we recommend that you always keep your device's firmware up to date to ensure optimal performance and security. We recommend that you enable the ");
            label.AddMarkupContent(1, "<b>Check for Firmware Updates</b> in the app settings.");
        });
        AddParagraph(builder, 2, "To run a compliance check on a device or to update the firmware, connect the device to the computer's USB port before following the steps in the sections below:");
    }

    /// <summary>
    /// Alternates paragraphs and screenshots in one ascending sequence from 0 to 9; the step
    /// numbers live in the text rather than in a list element, so reordering steps means editing
    /// both the wording and the sequence numbers.
    /// </summary>
    private static void RenderComplianceCheck(RenderTreeBuilder builder)
    {
        AddParagraph(builder, 0, label =>
        {
            label.AddContent(0, "To perform a Compliance Check, click the device's ");
            // The icon sits between two text frames in the label fragment, so it appears
            // mid-sentence; its sequence 1 is local to this fragment and separate from the outer
            // sequence 1 used for the image below.
            AddIcon<Icons.Regular.Size24.MoreCircle>(label, 1);
            label.AddContent(2, " button and select ");
            label.AddMarkupContent(3, "<b>Compliance Check</b> as shown below:");
        });
        // Paths under _content/BreatheLite.Razor/ are the static web asset path a Razor class
        // library exposes for its wwwroot files, so the image must exist in that library's img
        // folder.
        builder.AddMarkupContent(1, "<img src=\"_content/BreatheLite.Razor/img/SelectComplianceCheck.png\" alt=\"Select Compliance Check\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 2, "The following screen will then be displayed:");
        builder.AddMarkupContent(3, "<img src=\"_content/BreatheLite.Razor/img/ComplianceCheck.png\" alt=\"Compliance Check\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 4, label =>
        {
            label.AddContent(0, "1. To run the Compliance Check, make sure you have the Jalmebex Compliance Pack ready and then click on the ");
            label.AddMarkupContent(1, "<b>Start</b> button. The Compliance Check process will then begin as shown below:");
        });
        builder.AddMarkupContent(5, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/ComplianceCheckInProgress.png\">");
        AddParagraph(builder, 6, label =>
        {
            label.AddContent(0, "2. The display will inform the user to dose the device with the permitted dust spray available from ");
            label.AddMarkupContent(1, "<a href='https://vendor.example' target=\"_blank\">Jalmebex</a>. Spray the device for the duration of the test:");
        });
        AddParagraph(builder, 7, "3. Once the test has finished, the result will then be displayed stating whether the device has passed or failed as shown below:");
        builder.AddMarkupContent(8, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/ComplianceCheckPass.png\">");
        AddParagraph(builder, 9, label =>
        {
            label.AddContent(0, "4. Click the ");
            label.AddMarkupContent(1, "<b>Close</b> button once the test has finished to return to the app.");
        });
    }

    /// <summary>
    /// Repeats the menu instructions and both screenshots from RenderComplianceCheck, then moves to
    /// the Previous Results tab; the two methods are independent, so edits to the shared steps must
    /// be made in both.
    /// </summary>
    private static void RenderPreviousResults(RenderTreeBuilder builder)
    {
        AddParagraph(builder, 0, label =>
        {
            label.AddContent(0, "To view previous Compliance Check results, click the device's ");
            AddIcon<Icons.Regular.Size24.MoreCircle>(label, 1);
            label.AddContent(2, " button and select ");
            label.AddMarkupContent(3, "<b>Compliance Check</b> as shown below:");
        });
        builder.AddMarkupContent(1, "<img src=\"_content/BreatheLite.Razor/img/SelectComplianceCheck.png\" alt=\"Select Compliance Check\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 2, "The following screen will then be displayed:");
        builder.AddMarkupContent(3, "<img src=\"_content/BreatheLite.Razor/img/ComplianceCheck.png\" alt=\"Compliance Check\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 4, label =>
        {
            label.AddContent(0, "1. Click on the ");
            label.AddMarkupContent(1, "<b>Previous Results</b> tab and the following screen will then be displayed:");
        });
        builder.AddMarkupContent(5, "<img src=\"_content/BreatheLite.Razor/img/ComplianceCheckPastResults.png\" alt=\"Compliance Check Previous Results\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 6, "2. A list of previous results is displayed with timestamps and a clear pass/fail status for each device.");
    }

    /// <summary>
    /// Shows the warning note and then seven numbered steps, each followed by its screenshot, using
    /// sequences 0 to 15 in ascending order.
    /// </summary>
    private static void RenderAutomaticFirmwareUpdate(RenderTreeBuilder builder)
    {
        // The lambda supplies a fragment whose only frame is the shared note as markup, so its
        // bold tag renders as HTML.
        AddParagraph(builder, 0, label => label.AddMarkupContent(0, FirmwareNote));
        AddParagraph(builder, 1, "To update the device firmware, please follow the steps below:");
        AddParagraph(builder, 2, label =>
        {
            label.AddContent(0, "1. Within the app ");
            label.AddMarkupContent(1, "<b>Settings</b>, make sure the ");
            label.AddMarkupContent(2, "<b>Automatically Check for Firmware Updates</b> is enabled.");
        });
        builder.AddMarkupContent(3, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/CheckForFirmwareUpdatesEnabled.png\" alt=\"Compliance Check\" style=\"margin-top:10px; max-width: 300px;\">");
        AddParagraph(builder, 4, label =>
        {
            label.AddContent(0, "2. In the ");
            label.AddMarkupContent(1, "<b>Devices</b> section, you will see the devices that have a firmware update as shown below:");
        });
        builder.AddMarkupContent(5, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareUpdateNotification.png\" style=\"margin-top:10px; max-width: 300px;\">");
        AddParagraph(builder, 6, label =>
        {
            label.AddContent(0, "3. Click the device's ");
            AddIcon<Icons.Regular.Size24.MoreCircle>(label, 1);
            label.AddContent(2, " button and select ");
            // Two icons appear in this sentence, the menu button and the menu item; each is
            // rendered in its own region at a distinct sequence within the label fragment.
            AddIcon<Icons.Regular.Size24.DeveloperBoard>(label, 3);
            label.AddContent(4, " ");
            label.AddMarkupContent(5, "<b>Firmware Update</b> as shown below:");
        });
        builder.AddMarkupContent(7, "<img class=\"img-responsive\" src=\"/_content/BreatheLite.Razor/img/SelectFirmwareUpdate.png\" style=\"margin-top:10px; max-width: 300px;\">");
        AddParagraph(builder, 8, label =>
        {
            label.AddContent(0, "4. A new popup will then be displayed, click on the ");
            label.AddMarkupContent(1, "<b>Update</b> button to progress.");
        });
        builder.AddMarkupContent(9, "<img class=\"img-responsive\" src=\"/_content/BreatheLite.Razor/img/FirmwareUpdateReady.png\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 10, "5. The firmware will then be downloaded onto the device, as shown below:");
        builder.AddMarkupContent(11, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareDownloadProgress.png\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 12, "6. Once the firmware has been downloaded onto the device, the firmware will then be verified as shown below:");
        builder.AddMarkupContent(13, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareVerify.png\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 14, label =>
        {
            label.AddContent(0, "7. Once the firmware has been verified, it will then display whether it was updated successfully or not. Once finished, click on the ");
            label.AddMarkupContent(1, "<b>Close</b> button");
        });
        builder.AddMarkupContent(15, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareComplete.png\" style=\"margin-top:10px; max-width: 700px;\">");
    }

    /// <summary>
    /// Mirrors RenderAutomaticFirmwareUpdate with automatic checking disabled and an added step for
    /// browsing to the firmware file; its later steps and screenshots repeat those of the automatic
    /// section, so edits to them must be repeated there.
    /// </summary>
    private static void RenderManualFirmwareUpdate(RenderTreeBuilder builder)
    {
        AddParagraph(builder, 0, label => label.AddMarkupContent(0, FirmwareNote));
        AddParagraph(builder, 1, "To update the device firmware, please follow the steps below:");
        AddParagraph(builder, 2, label =>
        {
            label.AddContent(0, "1. Within the app ");
            label.AddMarkupContent(1, "<b>Settings</b>, make sure the ");
            label.AddMarkupContent(2, "<b>Automatically Check for Firmware Updates</b> is disabled.");
        });
        builder.AddMarkupContent(3, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/CheckForFirmwareUpdatesDisabled.png\" alt=\"Compliance Check\" style=\"margin-top:10px;\">");
        AddParagraph(builder, 4, label =>
        {
            label.AddContent(0, "2. Click the device's ");
            AddIcon<Icons.Regular.Size24.MoreCircle>(label, 1);
            label.AddContent(2, " button and select ");
            AddIcon<Icons.Regular.Size24.DeveloperBoard>(label, 3);
            label.AddContent(4, " ");
            label.AddMarkupContent(5, "<b>Firmware Update</b> as shown below:");
        });
        builder.AddMarkupContent(5, "<img src=\"_content/BreatheLite.Razor/img/SelectFirmwareUpdate.png\" alt=\"Select Firmware Update\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 6, "3. The firmware update dialog box will be displayed:");
        builder.AddMarkupContent(7, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareUpdate.png\" alt=\"Firmware Update Dialog\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 8, label =>
        {
            label.AddContent(0, "4. Next, select the ");
            label.AddMarkupContent(1, "<b>tdfu</b> file to upload to the device. To do this, click on the ");
            label.AddMarkupContent(2, "<b>Browse</b> section and a select file dialog will be displayed. Choose the tdfu file to upload. Once selected the following will be displayed:");
        });
        builder.AddMarkupContent(9, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareUpdateReady.png\" alt=\"Firmware Update Ready\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 10, "5. The firmware will be downloaded onto the device, as shown below:");
        builder.AddMarkupContent(11, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareDownloadProgress.png\" alt=\"Firmware Download Progress\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 12, "6. Once the firmware has been downloaded onto the device, the firmware will then be verified as shown below:");
        builder.AddMarkupContent(13, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareVerify.png\" alt=\"Firmware Verify\" style=\"margin-top:10px; max-width: 700px;\">");
        AddParagraph(builder, 14, label =>
        {
            label.AddContent(0, "7. Once the firmware has been verified, it will then display whether it was updated successfully or not. Once finished, click on the ");
            label.AddMarkupContent(1, "<b>Close</b> button");
        });
        builder.AddMarkupContent(15, "<img class=\"img-responsive\" src=\"_content/BreatheLite.Razor/img/FirmwareComplete.png\" alt=\"Firmware Download Complete\" style=\"margin-top:10px; max-width: 700px;\">");
    }

    /// <summary>
    /// Renders a card with an icon heading, a divider and the given body content.
    /// </summary>
    private static void AddSection<TIcon>(RenderTreeBuilder builder, int sequence, string title, RenderFragment body)
        where TIcon : Icon, new()
    {
        // The region scopes the numbers inside it, so every card can use 0 to 6 internally while
        // the caller tells cards apart only by the sequence passed in.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentCard>(0);
        builder.AddComponentParameter(1, "Style", "margin-bottom:20px;");
        // Card body order is the header stack (0 to 2), the divider (3 to 5) and the caller's body
        // (6); these numbers must stay ascending within this fragment for diffing.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(card =>
        {
            card.OpenComponent<FluentStack>(0);
            card.AddComponentParameter(1, "Orientation", Orientation.Horizontal);
            // A horizontal stack keeps the icon and title on one line.
            card.AddAttribute(2, "ChildContent", (RenderFragment)(header =>
            {
                AddIcon<TIcon>(header, 0);
                header.OpenComponent<FluentLabel>(1);
                header.AddComponentParameter(2, "Style", "margin-bottom: 10px;");
                header.AddComponentParameter(3, "Typo", Typography.Subject);
                header.AddComponentParameter(4, "Weight", FontWeight.Bold);
                // The closure captures title and adds it as encoded text, so any markup characters
                // in a title display literally.
                header.AddAttribute(5, "ChildContent", (RenderFragment)(heading => heading.AddContent(0, title)));
                header.CloseComponent();
            }));
            card.CloseComponent();

            // The divider follows the header stack in the same card fragment, so its sequences
            // continue at 3 rather than restarting.
            card.OpenComponent<FluentDivider>(3);
            card.AddComponentParameter(4, "Style", "width: 100%; margin-bottom: 10px;");
            // The presentation role marks the divider as decorative for assistive technology.
            card.AddComponentParameter(5, "Role", (DividerRole?)DividerRole.Presentation);
            card.CloseComponent();

            // AddContent with a RenderFragment runs the body delegate inside its own region at
            // sequence 6, so the Render* method writes into this card's builder and numbers its
            // frames from 0.
            card.AddContent(6, body);
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Plain-text overload that wraps the text in a fragment and delegates to the RenderFragment
    /// overload, so both forms produce the same label and margin.
    /// </summary>
    private static void AddParagraph(RenderTreeBuilder builder, int sequence, string text)
    {
        // AddContent encodes the string, so text passed here must not contain HTML; bold or linked
        // text needs the fragment overload with AddMarkupContent.
        AddParagraph(builder, sequence, label => label.AddContent(0, text));
    }

    /// <summary>
    /// Renders one FluentLabel with a 10px bottom margin as a paragraph; the caller's fragment
    /// becomes the label's child content and numbers its own frames from 0.
    /// </summary>
    private static void AddParagraph(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        // The region keeps the label's internal sequences 0 to 2 independent of the caller, which
        // supplies only its own ordering value.
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentLabel>(0);
        builder.AddComponentParameter(1, "Style", "margin-bottom: 10px;");
        // The content delegate is not invoked here; the label invokes it when it builds its own
        // output.
        builder.AddAttribute(2, "ChildContent", content);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a FluentIcon for TIcon; the new() constraint lets the helper create the icon value
    /// itself, so callers pass only the type.
    /// </summary>
    private static void AddIcon<TIcon>(RenderTreeBuilder builder, int sequence)
        where TIcon : Icon, new()
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<FluentIcon<TIcon>>(0);
        // A new icon instance is created every time the enclosing fragment renders.
        builder.AddComponentParameter(1, "Value", new TIcon());
        builder.CloseComponent();
        builder.CloseRegion();
    }
}

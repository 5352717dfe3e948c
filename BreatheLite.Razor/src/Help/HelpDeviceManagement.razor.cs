/*
 * Renders a fixed, read-only help page about managing devices, using Blazor's render tree API and
 * components from the Fluent UI Blazor library. BuildRenderTree opens one vertical stack and fills
 * it with a series of cards, each with the same shape: a horizontal header row of icon plus bold
 * title, a divider, then labels, inline icons and screenshots. Every icon goes through
 * CreateFluentIcon, which needs two sequence numbers per call. The component has no parameters,
 * fields or state, so each render produces the same tree. Every frame uses a fixed sequence
 * number, and those numbers must stay stable for Blazor's diffing to match frames between renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BreatheLite.Razor.Help
{
    /// <summary>
    /// A component with no parameters, no injected services and no lifecycle overrides. Its whole
    /// output comes from BuildRenderTree, so changing the page means editing the frame calls below
    /// and keeping every Open call paired with a Close call.
    /// </summary>
    public class HelpDeviceManagement : ComponentBase
    {
        /// <summary>
        /// Writes the page as a flat list of render frames. Blazor compares this list with the one
        /// from the previous render and uses each frame's sequence number to line frames up. Here
        /// every number is a literal, runs upward in source order from 0 to 499, and never repeats
        /// anywhere in the method, including the pairs passed to CreateFluentIcon. New content
        /// needs new literal numbers that keep this order. Numbers taken from a counter or loop
        /// variable would let the diff match the wrong frames.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Opens the outermost component. All cards hang off this one stack, and its
            // CloseComponent is the very last call in the method, so every frame written between
            // the two belongs inside it.
            __builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(0);
            // A vertical orientation places the cards one below another. The value is cast to
            // object so it matches the parameter overload, and the enum type must be the one the
            // stack's Orientation parameter declares, or the component rejects the value when
            // parameters are set.
            __builder.AddComponentParameter(1, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical);
            // The stack's content is passed as a RenderFragment delegate, not written inline. The
            // delegate runs when the stack renders its own content and receives a separate builder
            // (__builder2). All frames for the cards must go to that builder. Frames written to
            // the outer __builder would end up outside the stack.
            __builder.AddAttribute(2, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder2) =>
            {
                // Opens the introduction card. Unlike every later card it gets no Style parameter,
                // so it carries the card's default spacing and no 20px bottom margin.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(3);
                // The card's body is another RenderFragment with its own builder, __builder3.
                // Attributes such as this ChildContent must be added right after OpenComponent and
                // before any child frames. RenderTreeBuilder throws InvalidOperationException if
                // an attribute follows content.
                __builder2.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    // Opens the header row, which lays out the section icon and title side by
                    // side. The same header pattern (horizontal stack, 24px regular icon,
                    // Subject-sized bold label with a 10px bottom margin) repeats at the top of
                    // every card below.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(5);
                    __builder3.AddComponentParameter(6, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(7, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The header icon takes two sequence numbers: 8 for the icon component
                        // frame and 9 for its Value parameter frame. Every other call to
                        // CreateFluentIcon likewise uses a consecutive pair that no other call
                        // site uses.
                        CreateFluentIcon(__builder4, 8, 9, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PersonPhone());
                        // Inserts the whitespace between the icon and the title as a raw markup
                        // frame, so the rendered HTML keeps a space-like gap between the two
                        // inline items, much like the indentation in hand-written markup would.
                        __builder4.AddMarkupContent(10, "\n            ");
                        // The section title label. Typo and Weight make it a bold subject heading,
                        // and Style adds spacing below it inside the header row.
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(11);
                        __builder4.AddComponentParameter(12, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(13, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(14, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        // The title text goes through AddContent, which HTML-encodes the string.
                        // Any characters like < or & in a title would show literally, not as
                        // markup.
                        __builder4.AddAttribute(15, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(16, "Managing Devices");
                        })
                        );
                        // Closes the title label and, three lines later, the header stack. The
                        // closing order must mirror the opening order: label first, then stack.
                        // The renderer treats unclosed or mismatched frames as invalid output.
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    // Whitespace between the header row and the divider. Text frames like this one
                    // sit directly inside the card, so they also take a sequence number in the
                    // shared ascending series.
                    __builder3.AddMarkupContent(17, "\n        ");
                    // A full-width divider under each card's header. The 10px bottom margin gives
                    // the body text room below the rule. Every card repeats this divider with the
                    // same style and role.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(18);
                    __builder3.AddComponentParameter(19, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    // The Role parameter has a nullable DividerRole type, so the value is wrapped
                    // as DividerRole? before boxing to object. The divider then gets an explicit
                    // separator role, not whatever the component would choose when the parameter
                    // is left null.
                    __builder3.AddComponentParameter(20, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(21, "\n        ");
                    // The introduction body is two plain labels. They have no Style, so they use
                    // the label's default spacing, unlike the icon legend labels further down.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(22);
                    __builder3.AddAttribute(23, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Plain text via AddContent is encoded, so this sentence is shown exactly
                        // as written, apostrophes and punctuation included. Editing the wording
                        // needs no change to sequence numbers as long as the call itself stays.
                        __builder4.AddContent(24, "BreatheLITE centralises management of all your Jalmebex XD ONE and XD1+ devices, simplifying device set up, alarm configuration and profile management for site monitoring and reporting.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(25, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(26);
                    __builder3.AddAttribute(27, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(28, "Please follow the steps below to learn how to add and configure your devices.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                // Closes the introduction card. The markup frame after it supplies blank-line
                // whitespace between cards, which the same pattern repeats after every card.
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(29, "\n\n    ");
                // Opens the card on adding devices. From here on each card passes a 20px bottom
                // margin so cards in the vertical stack are spaced apart.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(30);
                __builder2.AddComponentParameter(31, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(32, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(33);
                    __builder3.AddComponentParameter(34, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(35, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The section icon uses the pair 36 and 37, which continues the series
                        // after the title label's numbers and leaves the icon frame before its
                        // Value frame.
                        CreateFluentIcon(__builder4, 36, 37, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PhoneAdd());
                        __builder4.AddMarkupContent(38, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(39);
                        __builder4.AddComponentParameter(40, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(41, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(42, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(43, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(44, "Adding a Device");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(45, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(46);
                    __builder3.AddComponentParameter(47, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(48, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(49, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(50);
                    __builder3.AddAttribute(51, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Mixed text: this run goes through AddContent and is encoded, while the
                        // next call uses AddMarkupContent so the <i> tags become real italic
                        // elements. The two frames render next to each other with no gap, so the
                        // trailing space in this string separates the words.
                        __builder4.AddContent(52, "The simplest way to add a device is to enable ");
                        // AddMarkupContent inserts the string as raw HTML without encoding. Any
                        // literal < or & meant as text in a markup frame would need to be written
                        // as HTML entities.
                        __builder4.AddMarkupContent(53, "<i>Automatic Device Discovery</i> in the App Settings. When this is enabled, devices will automatically be populated after five seconds as shown below:");
                    })
                    );
                    __builder3.CloseComponent();
                    // Raw markup carries both whitespace and a screenshot. The _content/<library>/
                    // prefix is the path under which Blazor serves a Razor class library's static
                    // web assets, so the PNG must sit in that library's wwwroot/img folder. If it
                    // is missing, the browser shows the alt text. width:100% with max-width:700px
                    // lets the image shrink in narrow layouts but never grow past 700px.
                    __builder3.AddMarkupContent(54, "\n        <img src=\"_content/BreatheLite.Razor/img/DevicesSection.png\" alt=\"Add Devices Section\" style=\"width:100%;max-width:700px;margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(55);
                    __builder3.AddAttribute(56, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(57, "If ");
                        // Three frames build one sentence: encoded text, then two markup runs with
                        // italic and bold tags. Each run gets its own number (57, 58, 59) in
                        // source order.
                        __builder4.AddMarkupContent(58, "<i>Automatic Device Discovery</i> is disabled, you can manually add a device by clicking the ");
                        __builder4.AddMarkupContent(59, "<b>Add Device</b> button in the Devices section as shown below:");
                    })
                    );
                    __builder3.CloseComponent();
                    // The second screenshot uses the same sizing rule as the first, capped at
                    // 700px wide.
                    __builder3.AddMarkupContent(60, "\n        <img src=\"_content/BreatheLite.Razor/img/AddDeviceButton.png\" alt=\"Add Device Button\" style=\"width:100%;max-width:700px;margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(61);
                    __builder3.AddAttribute(62, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(63, "After clicking the ");
                        // Markup is used here only for the <b> tag around the button name. The
                        // rest of the sentence is plain text carried in the same raw string.
                        __builder4.AddMarkupContent(64, "<b>Add Device</b> button, a popup will be displayed asking you to enter the devices serial number and model as shown below:");
                    })
                    );
                    __builder3.CloseComponent();
                    // The dialog screenshot is capped at 500px, smaller than the two section
                    // screenshots above, so the dialog is not drawn larger than its natural
                    // on-screen size on wide layouts.
                    __builder3.AddMarkupContent(65, "\n        <img src=\"_content/BreatheLite.Razor/img/AddDeviceDialog.png\" alt=\"Add Device Dialog\" style=\"width:100%;max-width:500px;margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(66);
                    __builder3.AddAttribute(67, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Encoded sentence start, followed by a markup frame for the bolded button
                        // name and the note. The trailing space here is what keeps the words
                        // apart.
                        __builder4.AddContent(68, "Enter the devices serial number into the text box and select the device model from the drop down. After entering the information, click on the ");
                        __builder4.AddMarkupContent(69, "<b>Save</b> button. Note: the device serial number can be found on the product label.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(70, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(71);
                    __builder3.AddAttribute(72, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Closing line of the adding-devices card. It mirrors the bold-in-markup
                        // pattern used across the card.
                        __builder4.AddContent(73, "Once the device has been added, it will be displayed in the ");
                        __builder4.AddMarkupContent(74, "<b>Devices</b> section.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(75, "\n\n    ");
                // Opens the device list card, which describes the tile shown for each device and
                // explains what each status icon means.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(76);
                __builder2.AddComponentParameter(77, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(78, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(79);
                    __builder3.AddComponentParameter(80, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(81, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Header icon for the list section, numbered 82 and 83 in the shared
                        // series.
                        CreateFluentIcon(__builder4, 82, 83, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.List());
                        __builder4.AddMarkupContent(84, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(85);
                        __builder4.AddComponentParameter(86, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(87, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(88, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(89, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(90, "Device List");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(91, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(92);
                    __builder3.AddComponentParameter(93, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(94, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(95, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(96);
                    __builder3.AddAttribute(97, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Encoded lead-in and markup with bold section name. The apostrophe in
                        // "it's" sits in the markup run and is emitted as-is in the HTML.
                        __builder4.AddContent(98, "Once a device is added to the app, it appears in the ");
                        __builder4.AddMarkupContent(99, "<b>Devices</b> section. The device will display one of the images below to indicate whether it's connected or disconnected.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(100, "\n        ");
                    // A nested horizontal stack so the connected and disconnected screenshots sit
                    // side by side, not one under the other. It opens a further builder level
                    // (__builder4) inside the card body.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(101);
                    __builder3.AddComponentParameter(102, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(103, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Both images come from a single markup frame. The newline and spaces
                        // between the two <img> tags give a whitespace gap between them on the
                        // row. These images have no width rules, so they render at their natural
                        // size.
                        __builder4.AddMarkupContent(104, "<img src=\"_content/BreatheLite.Razor/img/ConnectedDevice.png\" alt=\"Connected Device\" style=\"margin-top:10px;\">\n            <img src=\"_content/BreatheLite.Razor/img/DisconnectedDevice.png\" alt=\"Disconnected Device\" style=\"margin-top:10px;\">");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(105, "\n        ");
                    // From here the legend labels carry a 10px bottom margin so each explanation
                    // line is spaced from the next.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(106);
                    __builder3.AddComponentParameter(107, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(108, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Explains the two screenshots above. Its left-to-right order must match
                        // the order of the two <img> tags in the markup frame.
                        __builder4.AddContent(109, "On the left, is a connected device (full colour) and on the right is a disconnected device (greyscale).");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(110, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(111);
                    __builder3.AddComponentParameter(112, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(113, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Introduces the icon legend that follows. Each legend entry is a label
                        // whose content is an icon followed by a markup text run.
                        __builder4.AddContent(114, "For each device, the name is always displayed in the top left hand corner and below states what each icon means:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(115, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(116);
                    __builder3.AddComponentParameter(117, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(118, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The legend icon sits inside the label's own fragment, so it renders
                        // inline before the text. Its numbers (119, 120) come before the text
                        // frame's 121, keeping source order ascending.
                        CreateFluentIcon(__builder4, 119, 120, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        // The markup string starts with a space so the icon and the description do
                        // not touch. The em dash is a literal character in the string, not an HTML
                        // entity.
                        __builder4.AddMarkupContent(121, " Device Menu Options — Opens device settings, manage videos and other actions. See the section below for further details.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(122, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(123);
                    __builder3.AddComponentParameter(124, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(125, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Connection status legend entry, using the same plug icon that the manual
                        // connect steps show later.
                        CreateFluentIcon(__builder4, 126, 127, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PlugConnected());
                        __builder4.AddMarkupContent(128, " Connection status — Indicates whether the device is connected or disconnected.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(129, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(130);
                    __builder3.AddComponentParameter(131, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(132, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Battery legend entry. The text tells the user to hover for the
                        // percentage. That tooltip lives on the device tile elsewhere, not on this
                        // help icon.
                        CreateFluentIcon(__builder4, 133, 134, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Battery9());
                        __builder4.AddMarkupContent(135, " Battery — Shows current battery state. Hover to view the exact battery percentage.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(136, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(137);
                    __builder3.AddComponentParameter(138, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(139, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Compliance legend entry, using the clipboard icon that the menu list
                        // below also shows.
                        CreateFluentIcon(__builder4, 140, 141, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ClipboardCheckmark());
                        __builder4.AddMarkupContent(142, " Compliance check — Indicates if a compliance check is due. Hover to see the due date.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(143, "\n        ");
                    // The firmware entry is the last in the card and, unlike the other legend
                    // labels, has no Style parameter, so it lacks the extra 10px bottom margin.
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(144);
                    __builder3.AddAttribute(145, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 146, 147, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.DeveloperBoard());
                        __builder4.AddMarkupContent(148, " Firmware — Shows whether firmware is up to date. Hover to view the device's firmware version.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(149, "\n\n    ");
                // Opens the card listing the actions in the device menu. Each entry pairs an icon
                // with a one-line description, in the same layout as the status legend.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(150);
                __builder2.AddComponentParameter(151, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(152, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(153);
                    __builder3.AddComponentParameter(154, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(155, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The header uses the same MoreCircle icon that the text below tells the
                        // user to click. A new icon instance is created for every call and every
                        // render.
                        CreateFluentIcon(__builder4, 156, 157, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddMarkupContent(158, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(159);
                        __builder4.AddComponentParameter(160, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(161, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(162, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(163, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(164, "Device Menu Options");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(165, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(166);
                    __builder3.AddComponentParameter(167, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(168, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(169, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(170);
                    __builder3.AddComponentParameter(171, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(172, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // A sentence with an icon in the middle: encoded text, the icon component,
                        // then more encoded text. All three frames live in one label fragment,
                        // numbered 173 to 176, so they render inline in that order.
                        __builder4.AddContent(173, "To open the device menu, click the devices ");
                        CreateFluentIcon(__builder4, 174, 175, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(176, " button and a list of actions will be displayed:");
                    })
                    );
                    __builder3.CloseComponent();
                    // Screenshot of the opened menu, without width limits, so it appears at the
                    // image's own pixel size.
                    __builder3.AddMarkupContent(177, "\n        <img src=\"_content/BreatheLite.Razor/img/DeviceMenuOptions.png\" alt=\"Device Menu Options\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(178);
                    __builder3.AddAttribute(179, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Introduces the option list. This label has no margin style, unlike the
                        // entries that follow.
                        __builder4.AddContent(180, "Below is the list of options and their functions:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(181, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(182);
                    __builder3.AddComponentParameter(183, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(184, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Each menu entry below follows the same three-number pattern: two for the
                        // icon and one for the text frame. Adding an entry means taking three new
                        // numbers in ascending order.
                        CreateFluentIcon(__builder4, 185, 186, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings());
                        __builder4.AddMarkupContent(187, " Settings — Configure device preferences and options.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(188, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(189);
                    __builder3.AddComponentParameter(190, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(191, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Videos entry. The icon is the regular 24px video glyph, matching the
                        // size of every other icon on the page.
                        CreateFluentIcon(__builder4, 192, 193, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Video());
                        __builder4.AddMarkupContent(194, " Videos — Import and manage videos for this device.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(195, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(196);
                    __builder3.AddComponentParameter(197, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(198, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Compliance Check entry. Same clipboard icon as the legend, so the two
                        // sections stay visually consistent.
                        CreateFluentIcon(__builder4, 199, 200, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ClipboardCheckmark());
                        __builder4.AddMarkupContent(201, " Compliance Check — Run a compliance scan on the device or view past results.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(202, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(203);
                    __builder3.AddComponentParameter(204, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(205, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Download Data entry. The arrow icon here is the same one used as the
                        // Downloading Data card header further down.
                        CreateFluentIcon(__builder4, 206, 207, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ArrowCircleDown());
                        __builder4.AddMarkupContent(208, " Download Data — Download the latest device data.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(209, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(210);
                    __builder3.AddComponentParameter(211, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(212, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Firmware Update entry, reusing the developer board icon from the
                        // firmware status legend.
                        CreateFluentIcon(__builder4, 213, 214, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.DeveloperBoard());
                        __builder4.AddMarkupContent(215, " Firmware Update — Update the device firmware.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(216, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(217);
                    __builder3.AddComponentParameter(218, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(219, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Identify entry. Its search icon is also the header of the Identify a
                        // Device card.
                        CreateFluentIcon(__builder4, 220, 221, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.SearchSquare());
                        __builder4.AddMarkupContent(222, " Identify — Locate or identify the device.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(223, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(224);
                    __builder3.AddComponentParameter(225, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(226, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Clear Data entry, with the delete icon that heads the Manually Clear
                        // Data card.
                        CreateFluentIcon(__builder4, 227, 228, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Delete());
                        __builder4.AddMarkupContent(229, " Clear Data — Remove stored data from the device.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(230, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(231);
                    __builder3.AddComponentParameter(232, "Style", (object)"margin-bottom: 10px;");
                    __builder3.AddAttribute(233, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Archive entry, the last item in the menu list. It keeps the 10px margin,
                        // unlike the last legend item above.
                        CreateFluentIcon(__builder4, 234, 235, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Archive());
                        __builder4.AddMarkupContent(236, " Archive — Archive the device.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(237, "\n\n    ");
                // Opens the configuration card. It explains how to reach the settings dialog
                // through the menu.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(238);
                __builder2.AddComponentParameter(239, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(240, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(241);
                    __builder3.AddComponentParameter(242, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(243, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 244, 245, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings());
                        __builder4.AddMarkupContent(246, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(247);
                        __builder4.AddComponentParameter(248, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(249, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(250, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(251, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(252, "Configuring a Device");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(253, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(254);
                    __builder3.AddComponentParameter(255, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(256, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(257, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(258);
                    __builder3.AddAttribute(259, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Step text with two inline icons: menu button, then Settings. Numbers 260
                        // to 266 alternate between text frames and icon pairs in the order they
                        // appear.
                        __builder4.AddContent(260, "To configure a device, click on the devices ");
                        CreateFluentIcon(__builder4, 261, 262, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(263, " button and select ");
                        CreateFluentIcon(__builder4, 264, 265, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings());
                        __builder4.AddContent(266, " Settings. The following screen will be displayed");
                    })
                    );
                    __builder3.CloseComponent();
                    // Screenshot of the settings dialog, at natural size like the other
                    // menu-related images.
                    __builder3.AddMarkupContent(267, "\n        <img src=\"_content/BreatheLite.Razor/img/DeviceSettings.png\" alt=\"Device Settings\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(268);
                    __builder3.AddAttribute(269, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Encoded sentence followed by a markup run for the bolded Save button and
                        // the closing sentence about the notification.
                        __builder4.AddContent(270, "Make the required changes to the devices settings by changing the options in the dialog. Once all of the changes have been made, click the ");
                        __builder4.AddMarkupContent(271, "<b>Save</b> button to apply the new settings. A notification will then be displayed to show the device settings were successfully saved.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(272, "\n\n    ");
                // Opens the card on connecting by hand. Its header uses the plug icon that also
                // marks the connect menu option and the status indicator.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(273);
                __builder2.AddComponentParameter(274, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(275, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(276);
                    __builder3.AddComponentParameter(277, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(278, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 279, 280, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PlugConnected());
                        __builder4.AddMarkupContent(281, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(282);
                        __builder4.AddComponentParameter(283, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(284, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(285, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(286, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(287, "Manually Connecting to a Device");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(288, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(289);
                    __builder3.AddComponentParameter(290, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(291, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(292, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(293);
                    __builder3.AddAttribute(294, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(295, "If you have ");
                        // Markup run with the bolded setting name. It explains when the steps
                        // below can be skipped.
                        __builder4.AddMarkupContent(296, "<b>Automatic Device Detection</b> enabled, you can skip this step but if not, please follow these steps to manually connect to a device:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(297, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(298);
                    __builder3.AddAttribute(299, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Numbered steps are plain text prefixes ("1.", "2.") inside separate
                        // labels, not an HTML list. Renumbering steps is a text edit only.
                        __builder4.AddContent(300, "1. Click on the devices ");
                        CreateFluentIcon(__builder4, 301, 302, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(303, " button and select ");
                        CreateFluentIcon(__builder4, 304, 305, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PlugConnected());
                        __builder4.AddContent(306, " Connect.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(307, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(308);
                    __builder3.AddAttribute(309, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Step text with the plug icon embedded mid-sentence. The surrounding
                        // strings supply the spaces on each side of the icon.
                        __builder4.AddContent(310, "2. The app will then attempt to connect to the device. Once connected, the connection icon ");
                        CreateFluentIcon(__builder4, 311, 312, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PlugConnected());
                        __builder4.AddContent(313, " will turn green.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(314, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(315);
                    __builder3.AddAttribute(316, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Final step of the connect card, pointing the reader to the download
                        // section that follows.
                        __builder4.AddContent(317, "3. Once the device is connected, you can then change device settings or download data as shown in the next section.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(318, "\n\n    ");
                // Opens the data download card. It covers both the background download path and
                // the manual one.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(319);
                __builder2.AddComponentParameter(320, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(321, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(322);
                    __builder3.AddComponentParameter(323, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(324, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 325, 326, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ArrowCircleDown());
                        __builder4.AddMarkupContent(327, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(328);
                        __builder4.AddComponentParameter(329, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(330, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(331, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(332, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(333, "Downloading Data");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(334, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(335);
                    __builder3.AddComponentParameter(336, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(337, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(338, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(339);
                    __builder3.AddAttribute(340, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(341, "If you have ");
                        // Markup run naming the automatic download setting in bold and describing
                        // where the completion notice appears.
                        __builder4.AddMarkupContent(342, "<b>Automatic Data Download</b> enabled, the app will automatically download data in the background about a minute after connecting the device. A notification will appear in the Notification Centre when the download is complete.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(343, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(344);
                    __builder3.AddAttribute(345, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(346, "If you do not have this feature enabled, you can manually download the data by following these steps:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(347, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(348);
                    __builder3.AddAttribute(349, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Step one combines the menu icon and the download icon inline, in the
                        // same pattern as the other how-to cards.
                        __builder4.AddContent(350, "1. Click on the devices ");
                        CreateFluentIcon(__builder4, 351, 352, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(353, " button and select ");
                        CreateFluentIcon(__builder4, 354, 355, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.ArrowCircleDown());
                        __builder4.AddContent(356, " Download Data.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(357, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(358);
                    __builder3.AddAttribute(359, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(360, "2. The app will then attempt to connect to the device and download the data as shown below:");
                    })
                    );
                    __builder3.CloseComponent();
                    // Screenshot of the download progress dialog. The next step's text refers to
                    // it as "shown above", so it must stay before that label.
                    __builder3.AddMarkupContent(361, "\n        <img src=\"_content/BreatheLite.Razor/img/DeviceDownload.png\" alt=\"Device Data Download\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(362);
                    __builder3.AddAttribute(363, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(364, "3. The dialog box will display the progress of the data download as shown above.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(365, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(366);
                    __builder3.AddAttribute(367, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Last download step, with the Close button bolded through markup and a
                        // pointer to the data analysis area.
                        __builder4.AddContent(368, "4. Once all of the data has downloaded, click on the ");
                        __builder4.AddMarkupContent(369, "<b>Close</b> button to finish. To view the downloaded data, navigate to the Data Analysis section.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(370, "\n\n    ");
                // Opens the identify card. Its steps follow the same menu-button then option
                // pattern.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(371);
                __builder2.AddComponentParameter(372, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(373, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(374);
                    __builder3.AddComponentParameter(375, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(376, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 377, 378, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.SearchSquare());
                        __builder4.AddMarkupContent(379, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(380);
                        __builder4.AddComponentParameter(381, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(382, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(383, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(384, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(385, "Identify a Device");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(386, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(387);
                    __builder3.AddComponentParameter(388, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(389, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(390, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(391);
                    __builder3.AddAttribute(392, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Plain encoded text that explains when identifying a device is useful.
                        __builder4.AddContent(393, "If you have multiple devices connected to the computer and you want to know which one is which, you can use the Identify feature by following the steps below:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(394, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(395);
                    __builder3.AddAttribute(396, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Menu icon followed by the search icon that marks the Identify option.
                        // Numbers 397 to 403 keep the shared ascending order.
                        __builder4.AddContent(397, "1. Click on the devices ");
                        CreateFluentIcon(__builder4, 398, 399, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(400, " button and select ");
                        CreateFluentIcon(__builder4, 401, 402, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.SearchSquare());
                        __builder4.AddContent(403, " Identify.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(404, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(405);
                    __builder3.AddAttribute(406, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The apostrophe in "LED's" is inside an AddContent string, so it is
                        // encoded and shown literally.
                        __builder4.AddContent(407, "2. The LED's on the front of the selected device will then flash to identify itself.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(408, "\n\n    ");
                // Opens the card on clearing stored data by hand, headed by the delete icon.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(409);
                __builder2.AddComponentParameter(410, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(411, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(412);
                    __builder3.AddComponentParameter(413, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(414, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 415, 416, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Delete());
                        __builder4.AddMarkupContent(417, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(418);
                        __builder4.AddComponentParameter(419, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(420, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(421, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(422, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(423, "Manually Clear Data");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(424, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(425);
                    __builder3.AddComponentParameter(426, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(427, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(428, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(429);
                    __builder3.AddAttribute(430, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(431, "If you want to manually clear data from a device, follow these steps:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(432, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(433);
                    __builder3.AddAttribute(434, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Step one with the menu icon and the delete icon inline, as in the menu
                        // option list.
                        __builder4.AddContent(435, "1. Click on the devices ");
                        CreateFluentIcon(__builder4, 436, 437, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(438, " button and select ");
                        CreateFluentIcon(__builder4, 439, 440, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Delete());
                        __builder4.AddContent(441, " Clear Data.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(442, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(443);
                    __builder3.AddAttribute(444, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(445, "2. A confirmation dialog will appear:");
                    })
                    );
                    __builder3.CloseComponent();
                    // Screenshot of the confirmation prompt, placed between step two and step
                    // three.
                    __builder3.AddMarkupContent(446, "\n        <img src=\"_content/BreatheLite.Razor/img/ClearData.png\" alt=\"Clear Data Confirmation\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(447);
                    __builder3.AddAttribute(448, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // One sentence built from three frames: encoded "3. Click ", then two
                        // markup runs each bolding one button name.
                        __builder4.AddContent(449, "3. Click ");
                        __builder4.AddMarkupContent(450, "<b>Yes</b> to confirm the deletion of the device data or ");
                        __builder4.AddMarkupContent(451, "<b>No</b> to cancel.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(452, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(453);
                    __builder3.AddAttribute(454, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Closing step of the clear-data card. It describes the notice shown after
                        // the deletion succeeds.
                        __builder4.AddContent(455, "4. Once the data has been cleared, a notification will be displayed to confirm the data was successfully deleted.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(456, "\n\n    ");
                // Opens the final card, on archiving a device. It has the same header, divider and
                // steps layout as the cards before it.
                __builder2.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentCard>(457);
                __builder2.AddComponentParameter(458, "Style", (object)"margin-bottom:20px;");
                __builder2.AddAttribute(459, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentStack>(460);
                    __builder3.AddComponentParameter(461, "Orientation", (object)Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                    __builder3.AddAttribute(462, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        CreateFluentIcon(__builder4, 463, 464, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Archive());
                        __builder4.AddMarkupContent(465, "\n            ");
                        __builder4.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(466);
                        __builder4.AddComponentParameter(467, "Style", (object)"margin-bottom: 10px;");
                        __builder4.AddComponentParameter(468, "Typo", (object)Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                        __builder4.AddComponentParameter(469, "Weight", (object)Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                        __builder4.AddAttribute(470, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(471, "Archive a Device");
                        })
                        );
                        __builder4.CloseComponent();
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(472, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentDivider>(473);
                    __builder3.AddComponentParameter(474, "Style", (object)"width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(475, "Role", (object)new Microsoft.FluentUI.AspNetCore.Components.DividerRole?(Microsoft.FluentUI.AspNetCore.Components.DividerRole.Separator));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(476, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(477);
                    __builder3.AddAttribute(478, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Encoded text that explains that archiving takes a device off the active
                        // list while keeping its data.
                        __builder4.AddContent(479, "If you have a device that you no longer use, you can archive it to remove it from the active device list without deleting its data. To archive a device, follow these steps:");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(480, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(481);
                    __builder3.AddAttribute(482, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Step one with the menu icon and the archive icon inline, numbered 483 to
                        // 489.
                        __builder4.AddContent(483, "1. Click on the devices ");
                        CreateFluentIcon(__builder4, 484, 485, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.MoreCircle());
                        __builder4.AddContent(486, " button and select ");
                        CreateFluentIcon(__builder4, 487, 488, new Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Archive());
                        __builder4.AddContent(489, " Archive.");
                    })
                    );
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(490, "\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(491);
                    __builder3.AddAttribute(492, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(493, "2. A confirmation dialog will appear:");
                    })
                    );
                    __builder3.CloseComponent();
                    // Screenshot of the archive confirmation prompt, at natural size.
                    __builder3.AddMarkupContent(494, "\n        <img src=\"_content/BreatheLite.Razor/img/ArchiveDevice.png\" alt=\"Archive Device Confirmation\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentLabel>(495);
                    __builder3.AddAttribute(496, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Last step, again split into encoded text and two markup runs for the Yes
                        // and No buttons. Its last number, 499, is the highest in the method.
                        __builder4.AddContent(497, "3. Click ");
                        __builder4.AddMarkupContent(498, "<b>Yes</b> to confirm the archiving of the device or ");
                        __builder4.AddMarkupContent(499, "<b>No</b> to cancel.");
                    })
                    );
                    __builder3.CloseComponent();
                })
                );
                // Closes the archive card. The next CloseComponent closes the outer stack opened
                // at sequence 0, which leaves no frame open when the method returns.
                __builder2.CloseComponent();
            })
            );
            __builder.CloseComponent();
        }

        /// <summary>
        /// Writes one Fluent UI icon component into whichever builder it is given, so an icon can
        /// sit in a header row or inline inside a label's text. The caller supplies two sequence
        /// numbers because the method adds two frames: the component and its Value parameter.
        /// Passing numbers already used elsewhere in the same builder would confuse the diff. The
        /// new() constraint lets the generic icon component type be closed over any icon class with
        /// a public parameterless constructor.
        /// </summary>
        private static void CreateFluentIcon<TIcon>(RenderTreeBuilder builder, int sequence, int valueSequence, TIcon value)
            where TIcon : Microsoft.FluentUI.AspNetCore.Components.Icon, new()
        {
            // Opens FluentIcon<TIcon>, closed over the exact icon class passed in. A PhoneAdd
            // icon, for example, opens FluentIcon<PhoneAdd>.
            builder.OpenComponent<Microsoft.FluentUI.AspNetCore.Components.FluentIcon<TIcon>>(sequence);
            // Passes the icon instance as the Value parameter. This must come before
            // CloseComponent, and no child content may be added before it, or the builder throws.
            builder.AddComponentParameter(valueSequence, "Value", value);
            // Closes the icon component, so every call leaves the caller's builder at the same
            // nesting depth it started with.
            builder.CloseComponent();
        }
    }
}

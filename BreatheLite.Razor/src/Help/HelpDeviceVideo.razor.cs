/*
 * Renders a fixed help page that explains how to import, view and delete device videos, built
 * straight from RenderTreeBuilder calls with no parameters, fields or state. BuildRenderTree emits
 * one vertical FluentStack holding four FluentCards in order: Device Videos, Adding a Video,
 * Viewing a Video and Deleting a Video. Each card follows the same pattern: a horizontal stack
 * with an icon and a bold heading, then a divider, then a run of labels and screenshots. Every
 * card's content is a nested RenderFragment lambda that the child component invokes when it
 * renders itself, not when this method runs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;


namespace BreatheLite.Razor.Help
{
    /// <summary>
    /// Subclasses ComponentBase directly and overrides only BuildRenderTree, so it keeps the
    /// default lifecycle and renders the same output on every render.
    /// </summary>
    public class HelpDeviceVideo : ComponentBase
    {
        /// <summary>
        /// Each frame takes a literal sequence number, running 0 to 206 in source order. Blazor's
        /// diff uses these numbers to match frames between renders, so they must stay fixed
        /// literals. Computing them in a loop or reusing one for a different frame can make the
        /// diff pair up the wrong frames. When adding content, give new frames fresh numbers rather
        /// than renumbering the rest.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // The outer stack is opened here and closed only at the very end of the method. Every
            // OpenComponent needs a matching CloseComponent on the same builder, or the frame tree
            // is left unbalanced.
            __builder.OpenComponent<FluentStack>(0);
            // Component parameters must be added straight after OpenComponent and before any child
            // frames. Blazor rejects attribute frames that come after other content, so this order
            // has to be kept throughout the method.
            __builder.AddComponentParameter(1, "Orientation", Orientation.Vertical);
            // ChildContent is passed as a RenderFragment delegate. The stack calls it later with
            // its own builder (__builder2), which is why each nesting level uses a differently
            // named builder parameter instead of the outer one.
            __builder.AddComponentParameter(2, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
            {
                // First card: a short introduction to the video feature and the file limits.
                __builder2.OpenComponent<FluentCard>(3);
                // The 20px bottom margin on every card spaces the four sections evenly down the
                // vertical stack.
                __builder2.AddComponentParameter(4, "Style", "margin-bottom:20px;");
                // The card body is another fragment, so frames added to __builder3 land inside
                // this card and not beside it.
                __builder2.AddComponentParameter(5, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    // The horizontal stack puts the icon and the heading label on one row. This
                    // icon-plus-heading block is repeated for each card with a different icon and
                    // text.
                    __builder3.OpenComponent<FluentStack>(6);
                    __builder3.AddComponentParameter(7, "Orientation", Orientation.Horizontal);
                    __builder3.AddComponentParameter(8, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The generic type argument and the Value instance name the same icon
                        // type. Change both together, or the component type and the icon it draws
                        // will no longer match.
                        __builder4.OpenComponent<FluentIcon<Size24.VideoClip>>(9);
                        __builder4.AddComponentParameter(10, "Value", new Size24.VideoClip());
                        __builder4.CloseComponent();
                        // Markup whitespace frames carry the newlines and indentation between
                        // inline elements, so the rendered spacing between icon and label is kept.
                        __builder4.AddMarkupContent(11, "\n            ");
                        // Typography.Subject together with FontWeight.Bold styles this label as
                        // the card's heading; body labels below leave both unset and use the
                        // defaults.
                        __builder4.OpenComponent<FluentLabel>(12);
                        __builder4.AddComponentParameter(13, "Style", "margin-bottom: 10px;");
                        __builder4.AddComponentParameter(14, "Typo", Typography.Subject);
                        __builder4.AddComponentParameter(15, "Weight", FontWeight.Bold);
                        __builder4.AddComponentParameter(16, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            // AddContent encodes its string as plain text, so heading and body
                            // text are shown exactly as written, even if it contains characters
                            // such as < or &.
                            __builder5.AddContent(17, "Device Videos");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(18, "\n        ");
                    // The full-width divider separates the heading row from the card's body text.
                    __builder3.OpenComponent<FluentDivider>(19);
                    __builder3.AddComponentParameter(20, "Style", "width: 100%; margin-bottom: 10px;");
                    // The ARIA presentation role marks the divider as purely decorative, so
                    // assistive technology does not announce it as a separator.
                    __builder3.AddComponentParameter(21, "Role", (DividerRole?)DividerRole.Presentation);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(22, "\n        ");
                    // Each paragraph of help text is its own FluentLabel with a 10px bottom
                    // margin, which gives the gap between paragraphs.
                    __builder3.OpenComponent<FluentLabel>(23);
                    __builder3.AddComponentParameter(24, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(25, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(26, "BreatheLITE lets you seamlessly import MP4 videos from video cameras and view them overlaid with synchronised dust monitor data. You can pinpoint when and where particle spikes occur, inspect timestamps and sensor readings together.");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(27, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(28);
                    __builder3.AddComponentParameter(29, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(30, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The size and format limits in this sentence are only displayed text;
                        // nothing in this component checks or enforces them on imported files.
                        __builder4.AddContent(31, "Please note, only import .mp4 files that are under 2Gb in size. If you have a video that is not in this format, please use a free online converter to change it into the correct format.");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                // The double newline only affects whitespace between the cards; the visible gap
                // comes from the cards' margin style.
                __builder2.AddMarkupContent(32, "\n\n    ");
                // Second card: the step-by-step import procedure, alternating instruction labels
                // with screenshots.
                __builder2.OpenComponent<FluentCard>(33);
                __builder2.AddComponentParameter(34, "Style", "margin-bottom:20px;");
                __builder2.AddComponentParameter(35, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<FluentStack>(36);
                    __builder3.AddComponentParameter(37, "Orientation", Orientation.Horizontal);
                    __builder3.AddComponentParameter(38, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // A different icon type per card (clip, add, play/pause, off) is the only
                        // thing that visually separates the four headings besides their text.
                        __builder4.OpenComponent<FluentIcon<Size24.VideoAdd>>(39);
                        __builder4.AddComponentParameter(40, "Value", new Size24.VideoAdd());
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(41, "\n            ");
                        __builder4.OpenComponent<FluentLabel>(42);
                        __builder4.AddComponentParameter(43, "Style", "margin-bottom: 10px;");
                        __builder4.AddComponentParameter(44, "Typo", Typography.Subject);
                        __builder4.AddComponentParameter(45, "Weight", FontWeight.Bold);
                        __builder4.AddComponentParameter(46, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(47, "Adding a Video");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(48, "\n        ");
                    __builder3.OpenComponent<FluentDivider>(49);
                    __builder3.AddComponentParameter(50, "Style", "width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(51, "Role", (DividerRole?)DividerRole.Presentation);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(52, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(53);
                    __builder3.AddComponentParameter(54, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(55, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Inline icons sit between plain text frames inside one label, so the
                        // sentence reads with the button's glyph in place of a word.
                        __builder4.AddContent(56, "To add a video, click the device's ");
                        __builder4.OpenComponent<FluentIcon<Size24.MoreCircle>>(57);
                        __builder4.AddComponentParameter(58, "Value", new Size24.MoreCircle());
                        __builder4.CloseComponent();
                        __builder4.AddContent(59, " button and select ");
                        // AddMarkupContent inserts its string as raw HTML, which is how the <b>
                        // tags render as bold here. The same string passed to AddContent would
                        // show the tags literally, so keep tagged text in markup frames.
                        __builder4.AddMarkupContent(60, "<b>Videos</b> as shown below:");
                    }));
                    __builder3.CloseComponent();
                    // The screenshot is written as a raw img tag inside a markup frame. The
                    // _content/BreatheLite.Razor/ prefix is the static web asset path for files in
                    // that Razor class library's wwwroot, so renaming the library or moving the
                    // image breaks the link.
                    __builder3.AddMarkupContent(61, "\n        <img src=\"_content/BreatheLite.Razor/img/SelectVideo.png\" alt=\"Select Video\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(62);
                    __builder3.AddComponentParameter(63, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(64, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(65, "The video library dialog will open as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(66, "\n        <img src=\"_content/BreatheLite.Razor/img/VideoImport.png\" alt=\"Video Library\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(67);
                    __builder3.AddComponentParameter(68, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(69, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(70, "In the ");
                        __builder4.AddMarkupContent(71, "<b>Import Video</b> tab, Click the ");
                        // Two adjacent markup frames each supply one bolded button name, so both
                        // <b> runs render inside the same label.
                        __builder4.AddMarkupContent(72, "<b>Browse</b> button and an open file dialog will be displayed. Select the desired .mp4 video file to import it. The file will then being to be imported as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(73, "\n        <img src=\"_content/BreatheLite.Razor/img/ImportingVideo.png\" alt=\"Importing Video\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(74);
                    __builder3.AddComponentParameter(75, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(76, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(77, "Once the video uploaded to the app, the next step is to confirm whether the timestamp of the video is correct as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(78, "\n        <img src=\"_content/BreatheLite.Razor/img/VideoImportTimestamp.png\" alt=\"Confirm Video Timestamp\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(79);
                    __builder3.AddComponentParameter(80, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(81, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The timestamp is described as what lines the device readings up with the
                        // video, which is why this card gives the manual-edit steps before the
                        // save step.
                        __builder4.AddContent(82, "Getting the correct timestamp is vital for BreatheLITE to correctly overlay the device readings when a video is being viewed. If the timestamp is correct click on the ");
                        __builder4.AddMarkupContent(83, "<b>Save</b> button and the video import will be finished. If not, please follow the steps below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(84, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(85);
                    __builder3.AddComponentParameter(86, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(87, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(88, "Click on the ");
                        // The Edit icon stands in for the button's name in the sentence, in the
                        // same way as the MoreCircle icon in the steps above.
                        __builder4.OpenComponent<FluentIcon<Size24.Edit>>(89);
                        __builder4.AddComponentParameter(90, "Value", new Size24.Edit());
                        __builder4.CloseComponent();
                        __builder4.AddContent(91, " button and manually change the timestamp to the correct time.");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(92, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(93);
                    __builder3.AddComponentParameter(94, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(95, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(96, "Once the timestamp has been set correctly, click on the ");
                        __builder4.AddMarkupContent(97, "<b>Save</b> button to finish importing the video. A confirmation dialog will then be displayed to confirm the import as shown below:");
                    }));
                    __builder3.CloseComponent();
                    // This screenshot reuses the alt text of the earlier timestamp image, so both
                    // images are announced the same way by screen readers.
                    __builder3.AddMarkupContent(98, "\n        <img src=\"_content/BreatheLite.Razor/img/ConfirmVideoTimestamp.png\" alt=\"Confirm Video Timestamp\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(99);
                    __builder3.AddComponentParameter(100, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(101, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(102, "Click on the ");
                        __builder4.AddMarkupContent(103, "<b>Yes</b> button to complete the video import process. The video will then be available in the video library.");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(104, "\n\n    ");
                // Third card: two ways to view a video, with only the video library route shown
                // step by step here.
                __builder2.OpenComponent<FluentCard>(105);
                __builder2.AddComponentParameter(106, "Style", "margin-bottom:20px;");
                __builder2.AddComponentParameter(107, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<FluentStack>(108);
                    __builder3.AddComponentParameter(109, "Orientation", Orientation.Horizontal);
                    __builder3.AddComponentParameter(110, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // Heading icon for the viewing card, built with the same
                        // icon-plus-bold-label pattern as the other three cards.
                        __builder4.OpenComponent<FluentIcon<Size24.VideoPlayPause>>(111);
                        __builder4.AddComponentParameter(112, "Value", new Size24.VideoPlayPause());
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(113, "\n            ");
                        __builder4.OpenComponent<FluentLabel>(114);
                        __builder4.AddComponentParameter(115, "Style", "margin-bottom: 10px;");
                        __builder4.AddComponentParameter(116, "Typo", Typography.Subject);
                        __builder4.AddComponentParameter(117, "Weight", FontWeight.Bold);
                        __builder4.AddComponentParameter(118, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(119, "Viewing a Video");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(120, "\n        ");
                    __builder3.OpenComponent<FluentDivider>(121);
                    __builder3.AddComponentParameter(122, "Style", "width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(123, "Role", (DividerRole?)DividerRole.Presentation);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(124, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(125);
                    __builder3.AddComponentParameter(126, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(127, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The introduction names two viewing routes; the second is only pointed to
                        // by text in the last label of this card.
                        __builder4.AddContent(128, "There are two methods to view a device video, the first method is using the video library and the second method is using the data analysis. To view a video using the video library, please follow the steps below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(129, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(130);
                    __builder3.AddComponentParameter(131, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(132, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(133, "Click the device's ");
                        // The opening steps and the SelectVideo.png screenshot repeat the ones in
                        // the import card, so changes to that workflow need editing in each card
                        // that repeats them.
                        __builder4.OpenComponent<FluentIcon<Size24.MoreCircle>>(134);
                        __builder4.AddComponentParameter(135, "Value", new Size24.MoreCircle());
                        __builder4.CloseComponent();
                        __builder4.AddContent(136, " button and select ");
                        __builder4.AddMarkupContent(137, "<b>Videos</b> as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(138, "\n        <img src=\"_content/BreatheLite.Razor/img/SelectVideo.png\" alt=\"Select Video\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(139);
                    __builder3.AddComponentParameter(140, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(141, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(142, "The video library dialog will open as shown below:");
                    }));
                    __builder3.CloseComponent();
                    // VideoLibrary.png is shown here and again in the delete card.
                    __builder3.AddMarkupContent(143, "\n        <img src=\"_content/BreatheLite.Razor/img/VideoLibrary.png\" alt=\"Video Library\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(144);
                    __builder3.AddComponentParameter(145, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(146, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(147, "Click on the ");
                        __builder4.AddMarkupContent(148, "<b>Video Library</b> tab, and select the video you wish to view by clicking on the ");
                        __builder4.OpenComponent<FluentIcon<Size24.Play>>(149);
                        __builder4.AddComponentParameter(150, "Value", new Size24.Play());
                        __builder4.CloseComponent();
                        __builder4.AddContent(151, " button. The video will then be displayed as shown below:");
                    }));
                    __builder3.CloseComponent();
                    // The inline max-width of 700px stops this wider screenshot from stretching
                    // the card; images without it render at their natural width.
                    __builder3.AddMarkupContent(152, "\n        <img src=\"_content/BreatheLite.Razor/img/PlayingVideo.png\" alt=\"Video Details\" style=\"margin-top:10px;max-width: 700px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(153);
                    __builder3.AddComponentParameter(154, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(155, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The reference to the Data Analysis help section is bold text only, not a
                        // link, so readers find that section themselves.
                        __builder4.AddContent(156, "To view a video using the data analysis, open the data analysis please view the ");
                        __builder4.AddMarkupContent(157, "<b>Data Analysis</b> help section.");
                    }));
                    __builder3.CloseComponent();
                }));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(158, "\n\n    ");
                // Fourth card: deleting a video through the video library, repeating the opening
                // steps of the viewing card.
                __builder2.OpenComponent<FluentCard>(159);
                __builder2.AddComponentParameter(160, "Style", "margin-bottom:20px;");
                __builder2.AddComponentParameter(161, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<FluentStack>(162);
                    __builder3.AddComponentParameter(163, "Orientation", Orientation.Horizontal);
                    __builder3.AddComponentParameter(164, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        // The VideoOff icon heads the delete card.
                        __builder4.OpenComponent<FluentIcon<Size24.VideoOff>>(165);
                        __builder4.AddComponentParameter(166, "Value", new Size24.VideoOff());
                        __builder4.CloseComponent();
                        __builder4.AddMarkupContent(167, "\n            ");
                        __builder4.OpenComponent<FluentLabel>(168);
                        __builder4.AddComponentParameter(169, "Style", "margin-bottom: 10px;");
                        __builder4.AddComponentParameter(170, "Typo", Typography.Subject);
                        __builder4.AddComponentParameter(171, "Weight", FontWeight.Bold);
                        __builder4.AddComponentParameter(172, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder5) =>
                        {
                            __builder5.AddContent(173, "Deleting a Video");
                        }));
                        __builder4.CloseComponent();
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(174, "\n        ");
                    __builder3.OpenComponent<FluentDivider>(175);
                    __builder3.AddComponentParameter(176, "Style", "width: 100%; margin-bottom: 10px;");
                    __builder3.AddComponentParameter(177, "Role", (DividerRole?)DividerRole.Presentation);
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(178, "\n        ");
                    __builder3.OpenComponent<FluentLabel>(179);
                    __builder3.AddComponentParameter(180, "Style", "margin-bottom: 10px;");
                    __builder3.AddComponentParameter(181, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(182, "To delete a video, click the device's ");
                        __builder4.OpenComponent<FluentIcon<Size24.MoreCircle>>(183);
                        __builder4.AddComponentParameter(184, "Value", new Size24.MoreCircle());
                        __builder4.CloseComponent();
                        __builder4.AddContent(185, " button and select ");
                        __builder4.AddMarkupContent(186, "<b>Videos</b> as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(187, "\n        <img src=\"_content/BreatheLite.Razor/img/SelectVideo.png\" alt=\"Select Video\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(188);
                    __builder3.AddComponentParameter(189, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(190, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(191, "The video library dialog will open as shown below:");
                    }));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(192, "\n        <img src=\"_content/BreatheLite.Razor/img/VideoLibrary.png\" alt=\"Video Library\" style=\"margin-top:10px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(193);
                    __builder3.AddComponentParameter(194, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(195, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(196, "Click on the ");
                        __builder4.AddMarkupContent(197, "<b>Video Library</b> tab, and click the ");
                        // The Delete icon is placed inline, like the other button icons, so the
                        // sentence shows the glyph the user has to click.
                        __builder4.OpenComponent<FluentIcon<Size24.Delete>>(198);
                        __builder4.AddComponentParameter(199, "Value", new Size24.Delete());
                        __builder4.CloseComponent();
                        __builder4.AddContent(200, " button by the video you want to delete. A confirmation dialog will then be displayed:");
                    }));
                    __builder3.CloseComponent();
                    // Also capped at 700px wide, like the playing-video screenshot, to keep the
                    // dialog image within the card.
                    __builder3.AddMarkupContent(201, "\n        <img src=\"_content/BreatheLite.Razor/img/DeleteVideoConfirmation.png\" alt=\"Delete Video Confirmation\" style=\"margin-top:10px;max-width: 700px;\">\n        ");
                    __builder3.OpenComponent<FluentLabel>(202);
                    __builder3.AddComponentParameter(203, "Style", "margin-bottom:10px;");
                    __builder3.AddComponentParameter(204, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder4) =>
                    {
                        __builder4.AddContent(205, "To delete the video, click the ");
                        // This is the last frame in the fourth card's body; the lambda ends right
                        // after it, and the card and outer stack are closed below.
                        __builder4.AddMarkupContent(206, "<b>Yes</b> button and the video will be removed.");
                    }));
                    __builder3.CloseComponent();
                }));
                // Closes the fourth card on __builder2, the same builder that opened it, before
                // the outer fragment returns.
                __builder2.CloseComponent();
            }));
            // Closes the outer vertical stack opened at the start, balancing the first
            // OpenComponent on the top-level builder.
            __builder.CloseComponent();
        }
    }
}

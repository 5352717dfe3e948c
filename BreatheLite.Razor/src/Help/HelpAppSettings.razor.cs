/*
 * Renders a static help page that explains the app's settings screen. A vertical Fluent UI stack
 * holds seven cards. The first card introduces the settings screen and shows a screenshot of it.
 * The other six each describe one setting, with an icon and a bold heading, then a divider and
 * explanatory text. The render tree is built by hand through nested RenderFragment delegates. Each
 * fragment is run by its parent component when that component renders its ChildContent. There are
 * no parameters, fields or event handlers, so every render produces the same tree.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.FluentUI.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components.Icons.Regular;

namespace BreatheLite.Razor.Help;

/// <summary>
/// A component with no state and no [Parameter] properties. Its whole output comes from the
/// BuildRenderTree override below, so editing the help text means editing the string literals
/// there.
/// </summary>
public class HelpAppSettings : ComponentBase
{
    /// <summary>
    /// Builds the tree as a sequence of frames: each OpenComponent, then that component's
    /// parameters, then CloseComponent. The integer first argument of every call is a sequence
    /// number that Blazor's diff uses to match frames between renders. Here they run 0 to 200 in
    /// source order across all nested builders, and each is a literal. Any inserted frame needs its
    /// own fixed literal that is not computed at run time and does not duplicate another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Root element: one FluentStack. Every card below is added inside its ChildContent
        // fragment rather than directly on __builder, so the page renders as a single stacked
        // column.
        __builder.OpenComponent(0, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
        // Component parameters must be added right after OpenComponent and before any child frame.
        // That is why Orientation, and later Style, Typo and Weight, always come first within each
        // Open/Close pair.
        __builder.AddComponentParameter(1, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Vertical);
        // ChildContent is passed as a RenderFragment attribute, not as inline child frames. The
        // stack calls this lambda with its own builder (__builder2) when it renders. Frames added
        // here belong to the stack's output, not to this component's top-level sequence.
        __builder.AddAttribute(2, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            // Intro card. Unlike the six setting cards that follow, it sets no Style, so it gets
            // no explicit bottom margin; the spacing before the next card comes only from the
            // whitespace markup and the stack's own layout.
            __builder2.OpenComponent(3, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddAttribute(4, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                // Header row: a horizontal FluentStack puts the icon and the bold heading label
                // side by side. The same header pattern (icon, whitespace, Subject-typography bold
                // label) repeats at the top of every card.
                __builder3.OpenComponent(5, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(6, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(7, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // FluentIcon is generic over the icon class. The type argument and the Value
                    // instance on the next line both name Size24.Settings, the 24-pixel regular
                    // variant. When swapping an icon, both must be changed together.
                    __builder4.OpenComponent(8, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings>));
                    __builder4.AddComponentParameter(9, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings());
                    __builder4.CloseComponent();
                    // Whitespace text between the icon and the label. It is added as markup so it
                    // goes out as-is into the DOM, keeping a gap between the two inline items in
                    // the horizontal row.
                    __builder4.AddMarkupContent(10, "\n            ");
                    __builder4.OpenComponent(11, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    // Inline CSS applied to the label. Typo Subject with Weight Bold is the style
                    // every card heading uses; body labels further down set only Style.
                    __builder4.AddComponentParameter(12, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(13, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(14, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(15, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        // AddContent with a string HTML-encodes the text. Any angle brackets or
                        // ampersands typed into a heading would show up literally, unlike the
                        // AddMarkupContent calls used elsewhere.
                        __builder5.AddContent(16, "App Settings");
                    }
                    ));
                    // Closes the heading label. Each CloseComponent must pair with the most recent
                    // unclosed OpenComponent on the same builder. Here that is the label opened
                    // with sequence 11 on __builder4; the icon was already closed just after its
                    // Value was set.
                    __builder4.CloseComponent();
                }
                ));
                // Closes the header-row stack on __builder3. The divider and body text that follow
                // are siblings of the header row inside the card, not children of it.
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(17, "\n        ");
                // A full-width horizontal rule under the heading, repeated in every card with the
                // same style. The 10px bottom margin spaces it from the first body label.
                __builder3.OpenComponent(18, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(19, "Style", "width: 100%; margin-bottom: 10px;");
                // Role is a nullable DividerRole parameter. The value is wrapped in Nullable and
                // passed through RuntimeHelpers.TypeCheck, which returns it unchanged but pins the
                // argument's static type to the parameter's type. Presentation marks the divider
                // as decorative for assistive technology.
                __builder3.AddComponentParameter(20, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(21, "\n        ");
                // Body label that mixes plain text with an inline icon. Its ChildContent fragment
                // emits a text node, a FluentIcon component and another text node, so the gear
                // icon appears inside the sentence.
                __builder3.OpenComponent(22, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(23, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(24, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(25, "To access the app settings, click on the ");
                    // Same Settings icon as the card header, so the reader sees the exact glyph to
                    // click. It takes sequence numbers 26 and 27 between the two text nodes at 25
                    // and 28.
                    __builder4.OpenComponent(26, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings>));
                    __builder4.AddComponentParameter(27, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Settings());
                    __builder4.CloseComponent();
                    __builder4.AddContent(28, " icon located in the top-right corner of the main screen.");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(29, "\n        ");
                // Lead-in sentence for the screenshot that follows. It keeps the 10px bottom
                // margin like the other body labels.
                __builder3.OpenComponent(30, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(31, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(32, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(33, "When this icon is clicked, the following screen is displayed:");
                }
                ));
                __builder3.CloseComponent();
                // Raw HTML for the screenshot, written as markup because it is a plain img element
                // rather than a component. The path follows the _content/{library name}/
                // convention for static web assets from a Razor class library, so the file is
                // expected under that library's wwwroot/img folder. The surrounding newlines and
                // spaces are kept as whitespace text.
                __builder3.AddMarkupContent(34, "\n        <img src=\"_content/BreatheLite.Razor/img/AppSettings.png\" alt=\"Add Device Button\" style=\"margin-top:10px;\">\n        ");
                __builder3.OpenComponent(35, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                // This label and the next switch to a top margin of 10px instead of a bottom
                // margin, giving space below the image above it.
                __builder3.AddComponentParameter(36, "Style", "margin-top: 10px;");
                __builder3.AddAttribute(37, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // The sentence is split across two calls: this encoded text node, then a
                    // markup node. Only the markup part can carry the bold tag.
                    __builder4.AddContent(38, "When a setting is changed, please save the changes by clicking on the ");
                    // AddMarkupContent inserts the string as HTML without encoding, so the b
                    // element renders as bold text. Moving this string into AddContent would
                    // display the tags literally.
                    __builder4.AddMarkupContent(39, "<b>Save</b> button.");
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(40, "\n        ");
                __builder3.OpenComponent(41, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(42, "Style", "margin-top: 10px;");
                __builder3.AddAttribute(43, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Closing sentence of the intro card, pointing to the six setting cards that
                    // follow in the same outer stack.
                    __builder4.AddContent(44, "Below is a list of sections, describing what each setting does.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // Closes the intro card on __builder2. The remaining cards are all opened on
            // __builder2 as well, so they are siblings inside the root vertical stack.
            __builder2.CloseComponent();
            // Blank-line whitespace between cards, passed through as markup like the other spacing
            // strings.
            __builder2.AddMarkupContent(45, "\n\n    ");
            // First of six setting cards. Each has a 20px bottom margin and follows the same
            // internal order: header row, divider, then one or more body labels. Adding a new
            // setting means copying this block and giving its calls new unique sequence literals.
            __builder2.OpenComponent(46, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(47, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(48, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(49, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(50, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(51, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // SearchSparkle icon for the device-detection card. As in the intro header,
                    // the generic type argument and the Value instance name the same Size24 icon
                    // class.
                    __builder4.OpenComponent(52, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.SearchSparkle>));
                    __builder4.AddComponentParameter(53, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.SearchSparkle());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(54, "\n            ");
                    __builder4.OpenComponent(55, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(56, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(57, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(58, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(59, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        // Heading text for the section. It is encoded text, and it matches the
                        // setting name used in the body sentence below.
                        __builder5.AddContent(60, "Automatic Device Detection");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(61, "\n        ");
                __builder3.OpenComponent(62, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(63, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(64, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(65, "\n        ");
                __builder3.OpenComponent(66, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(67, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(68, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Single descriptive paragraph for this setting. It is the card's only body
                    // label, so nothing follows it before the card closes.
                    __builder4.AddContent(69, "When the Automatic Device Detection setting is enabled, the app will try to automatically detect compatible devices when they are connected to the computer. We recommend enabling this setting to simplify device management.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // Closes the device-detection card. Sequence numbers continue from 70 on the next
            // card, keeping every literal in this method distinct.
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(70, "\n\n    ");
            __builder2.OpenComponent(71, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(72, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(73, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(74, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(75, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(76, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // DesktopArrowDown icon for the automatic download card; the rest of the
                    // header matches the previous card, apart from its sequence numbers and
                    // heading text.
                    __builder4.OpenComponent(77, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.DesktopArrowDown>));
                    __builder4.AddComponentParameter(78, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.DesktopArrowDown());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(79, "\n            ");
                    __builder4.OpenComponent(80, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(81, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(82, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(83, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(84, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddContent(85, "Automatic Download");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(86, "\n        ");
                __builder3.OpenComponent(87, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(88, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(89, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(90, "\n        ");
                __builder3.OpenComponent(91, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(92, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(93, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Description of the automatic download setting. It is the card's only body
                    // label.
                    __builder4.AddContent(94, "When this is enabled, the app will automatically download device data for connected devices. This helps ensure that the app always has the latest device data without manual intervention.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(95, "\n\n    ");
            __builder2.OpenComponent(96, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(97, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(98, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(99, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(100, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(101, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // PhoneUpdate icon for the firmware-update card, set through both the type
                    // argument and the Value instance as before.
                    __builder4.OpenComponent(102, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PhoneUpdate>));
                    __builder4.AddComponentParameter(103, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.PhoneUpdate());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(104, "\n            ");
                    __builder4.OpenComponent(105, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(106, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(107, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(108, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(109, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddContent(110, "Check for Firmware Updates");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(111, "\n        ");
                __builder3.OpenComponent(112, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(113, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(114, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(115, "\n        ");
                __builder3.OpenComponent(116, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(117, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(118, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Description of the firmware-update setting. It is passed as encoded text, so
                    // it contains no markup.
                    __builder4.AddContent(119, "When this setting is enabled, the app will check for available firmware updates for connected devices. Keeping firmware up to date can improve device performance and add new features.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(120, "\n\n    ");
            __builder2.OpenComponent(121, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(122, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(123, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(124, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(125, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(126, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // AccessTime icon for the card about timestamps on the video chart.
                    __builder4.OpenComponent(127, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.AccessTime>));
                    __builder4.AddComponentParameter(128, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.AccessTime());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(129, "\n            ");
                    __builder4.OpenComponent(130, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(131, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(132, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(133, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(134, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddContent(135, "Show Timestamps on Video Chart");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(136, "\n        ");
                __builder3.OpenComponent(137, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(138, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(139, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(140, "\n        ");
                __builder3.OpenComponent(141, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(142, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(143, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Body text for the timestamp setting. The card ends after this single label.
                    __builder4.AddContent(144, "When this setting is enabled, timestamps will be displayed on the video chart to provide a clear timeline of events.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(145, "\n\n    ");
            __builder2.OpenComponent(146, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(147, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(148, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(149, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(150, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(151, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Options icon for the advanced data analysis card.
                    __builder4.OpenComponent(152, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Options>));
                    __builder4.AddComponentParameter(153, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.Options());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(154, "\n            ");
                    __builder4.OpenComponent(155, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(156, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(157, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(158, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(159, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddContent(160, "Advanced Data Analysis Mode");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(161, "\n        ");
                __builder3.OpenComponent(162, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(163, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(164, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(165, "\n        ");
                __builder3.OpenComponent(166, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(167, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(168, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // Description of how this setting changes the Data Analysis section: analysis
                    // across multiple devices over a selected period of time.
                    __builder4.AddContent(169, "When this setting is enabled, the Data Analysis section of the app will allow you to analyse data for multiple devices over a selected period of time.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            __builder2.CloseComponent();
            __builder2.AddMarkupContent(170, "\n\n    ");
            // Last setting card. It is the only setting card with a screenshot and a second body
            // label, mirroring the intro card's text, image, then text layout.
            __builder2.OpenComponent(171, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentCard));
            __builder2.AddComponentParameter(172, "Style", "margin-bottom:20px;");
            __builder2.AddAttribute(173, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                __builder3.OpenComponent(174, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentStack));
                __builder3.AddComponentParameter(175, "Orientation", global::Microsoft.FluentUI.AspNetCore.Components.Orientation.Horizontal);
                __builder3.AddAttribute(176, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // GlobeSync icon for the global settings card.
                    __builder4.OpenComponent(177, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentIcon<global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.GlobeSync>));
                    __builder4.AddComponentParameter(178, "Value", new global::Microsoft.FluentUI.AspNetCore.Components.Icons.Regular.Size24.GlobeSync());
                    __builder4.CloseComponent();
                    __builder4.AddMarkupContent(179, "\n            ");
                    __builder4.OpenComponent(180, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                    __builder4.AddComponentParameter(181, "Style", "margin-bottom: 10px;");
                    __builder4.AddComponentParameter(182, "Typo", global::Microsoft.FluentUI.AspNetCore.Components.Typography.Subject);
                    __builder4.AddComponentParameter(183, "Weight", global::Microsoft.FluentUI.AspNetCore.Components.FontWeight.Bold);
                    __builder4.AddAttribute(184, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder5) => {
                        __builder5.AddContent(185, "Use Global Settings");
                    }
                    ));
                    __builder4.CloseComponent();
                }
                ));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(186, "\n        ");
                __builder3.OpenComponent(187, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentDivider));
                __builder3.AddComponentParameter(188, "Style", "width: 100%; margin-bottom: 10px;");
                __builder3.AddComponentParameter(189, "Role", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(new global::System.Nullable<global::Microsoft.FluentUI.AspNetCore.Components.DividerRole>(global::Microsoft.FluentUI.AspNetCore.Components.DividerRole.Presentation)));
                __builder3.CloseComponent();
                __builder3.AddMarkupContent(190, "\n        ");
                __builder3.OpenComponent(191, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                __builder3.AddComponentParameter(192, "Style", "margin-bottom: 10px;");
                __builder3.AddAttribute(193, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    // The sentence ends with a colon because it introduces the screenshot emitted
                    // by the next markup call.
                    __builder4.AddContent(194, "When this setting is enabled, the app will apply the global settings universally across all devices, when a device is connected. This ensures a consistent configuration experience. When this is enabled the following is displayed:");
                }
                ));
                __builder3.CloseComponent();
                // Second screenshot, inserted as raw HTML with the same static-asset path
                // convention as the settings-screen image. Its alt text describes the global
                // settings option.
                __builder3.AddMarkupContent(195, "\n        <img src=\"_content/BreatheLite.Razor/img/GlobalSettings.png\" alt=\"Global Settings Option\" style=\"margin-top:10px;\">\n        ");
                __builder3.OpenComponent(196, typeof(global::Microsoft.FluentUI.AspNetCore.Components.FluentLabel));
                // A top margin separates this closing instruction from the image above, matching
                // the label after the first screenshot.
                __builder3.AddComponentParameter(197, "Style", "margin-top: 10px;");
                __builder3.AddAttribute(198, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                    __builder4.AddContent(199, "For each device setting, set the value to the required instance and then click the ");
                    // As in the intro card, the bold Save label needs markup content. The rest of
                    // the instruction is joined into the same markup string, so any text added
                    // here is also inserted unencoded.
                    __builder4.AddMarkupContent(200, "<b>Save</b> button. Then when a device is connected, these global settings will be applied to the device automatically.");
                }
                ));
                __builder3.CloseComponent();
            }
            ));
            // Closes the global settings card, the last child added to the root stack's
            // ChildContent fragment.
            __builder2.CloseComponent();
        }
        )
        );
        // Closes the root FluentStack opened with sequence 0. This is the only frame added
        // directly to this component's own builder, so the page has a single top-level component.
        __builder.CloseComponent();
    }
}

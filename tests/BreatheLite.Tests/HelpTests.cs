/*
 * Renders the Help page with the app's registrations and drives it through SelectHelpTopicAsync
 * and its in-page links. After each step it checks which topic component the page's
 * DynamicComponent holds.
 */
using BreatheLite.Razor.Help;
using BreatheLite.Razor.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Xunit;

namespace BreatheLite.Tests;

// The Help page through MauiProgram's registrations (see AppTests.Register): every topic its menu lists
// opens, and the links between topics select the topic they name.
[Collection("App")]
public class HelpTests
{
    private static IRenderedComponent<Help> RenderHelp(BunitContext bunit)
    {
        // A fresh database file name for each render keeps each test's data apart.
        AppTests.Register(bunit.Services, Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.db"), "1.0.0");
        // In Loose mode, JavaScript calls the page makes return default results instead of failing
        // the render.
        bunit.JSInterop.Mode = JSRuntimeMode.Loose;
        AppTests.Providers(bunit);
        return bunit.Render<Help>();
    }

    /// <summary>
    /// The result is null when the DynamicComponent holds no instance.
    /// </summary>
    private static Type? Shown(IRenderedComponent<Help> help) => help.FindComponent<DynamicComponent>().Instance.Instance?.GetType();

    [Fact]
    public async Task Every_topic_the_menu_lists_renders()
    {
        await using var bunit = new BunitContext();
        var help = RenderHelp(bunit);
        Assert.Equal(typeof(HelpGettingStarted), Shown(help));

        foreach (string topic in HelpTopics.MenuItems.Keys)
        {
            await help.InvokeAsync(() => help.Instance.SelectHelpTopicAsync(topic));
            // The component that HelpTopics maps to each menu key must be the one the page shows.
            Assert.True(HelpTopics.TryGetComponent(topic, out var type), topic);
            Assert.Equal(type, Shown(help));
            Assert.NotEmpty(help.FindComponent<DynamicComponent>().Markup.Trim());
        }

        // Data Analysis explains each chart option under its own name.
        await help.InvokeAsync(() => help.Instance.SelectHelpTopicAsync("dataAnalysis"));
        // Each option's list item must start with the option's name followed by a sentence that
        // names it again.
        Assert.All(new[] { "TWA", "Measured Average", "Monitoring Period Average" }, option => Assert.Contains(help.FindAll("li"), li => li.TextContent.StartsWith($"{option} The {option} is")));
    }

    [Fact]
    public async Task Getting_started_links_open_the_topics_they_name()
    {
        await using var bunit = new BunitContext();
        var help = RenderHelp(bunit);

        // Getting Started is the topic shown first, so its "here" link is on the page.
        help.FindAll("a").Single(a => a.TextContent == "here").Click();
        Assert.Equal(typeof(HelpDeviceMaintenance), Shown(help));

        // Return to the default topic so that its other link can be clicked.
        await help.InvokeAsync(() => help.Instance.SelectHelpTopicAsync(HelpTopics.DefaultTopicKey));
        help.FindAll("a").Single(a => a.TextContent == "Device Management").Click();
        Assert.Equal(typeof(HelpDeviceManagement), Shown(help));
    }
}

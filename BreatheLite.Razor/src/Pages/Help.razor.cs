using BreatheLite.Razor.Help;
using BreatheLite.Razor.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.FluentUI.AspNetCore.Components;

namespace BreatheLite.Razor.Pages;

[Layout(typeof(MainLayout))]
[Route("/help")]
public partial class Help : ComponentBase
{
    private FluentMenuButton menuButton = new();
    private string? selectedTopic;

    protected override void OnInitialized()
    {
        // Set default topic from constants
        selectedTopic = HelpTopics.DefaultTopicKey;
    }

    private async Task HandleOnMenuChanged(MenuChangeEventArgs args)
    {
        // Menu ids are not validated here; the markup renders nothing for an id with no registered
        // component.
        selectedTopic = args.Id;
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Allows external code to select a help topic without user interaction
    /// </summary>
    /// <param name="topicKey">The topic key to select</param>
    public async Task SelectHelpTopicAsync(string topicKey)
    {
        // Unknown keys are ignored, leaving the current topic shown and skipping the re-render.
        if (HelpTopics.IsValidTopic(topicKey))
        {
            selectedTopic = topicKey;
            // Marshalled through InvokeAsync because callers may reach this from outside the
            // renderer's context.
            await InvokeAsync(StateHasChanged);
        }
    }
}

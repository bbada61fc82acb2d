/*
 * Renders the pipeline service's command history as one span per entry, newest first, in a
 * scrollable column.
 */
using Infinity.Client.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Debug
{
    public class CommandHistory : ComponentBase
    {
        [Inject]
        private CommandPipelineService commandPipelineService { get; set; } = default!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-col overflow-x-auto overflow-y-auto h-[calc(100%_-_30px)]");
            // Newest commands first
            foreach (var command in commandPipelineService.CommandHistory.AsEnumerable().Reverse())
            {
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "mb-2");
                // AddContent renders the command as text, so any markup inside it is shown
                // literally rather than interpreted.
                builder.AddContent(4, command);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }
}

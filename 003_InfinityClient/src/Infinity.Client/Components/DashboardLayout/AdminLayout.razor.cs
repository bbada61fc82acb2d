/*
 * Renders a full-size div whose only content is a UserEditor, and passes on the Database parameter
 * this component received from its parent, so the Admin tab edits users against that same data.
 */
using Infinity.Client.Services;
using Infinity.Client.Components.Users;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components.DashboardLayout
{
    public class AdminLayout : ComponentBase
    {
        [Parameter]
        public Data Database { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "h-full w-full");
            builder.OpenComponent<UserEditor>(2);
            builder.AddComponentParameter(3, "Database", Database);
            builder.CloseComponent();
            builder.CloseElement();
        }
    }
}

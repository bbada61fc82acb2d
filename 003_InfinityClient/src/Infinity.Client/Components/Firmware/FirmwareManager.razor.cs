/*
 * Hosts the firmware page as a full-width, full-height flex column whose only content is the
 * AvailableFirmware list and uploader.
 */
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Firmware;

public class FirmwareManager : ComponentBase
{
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col w-full h-full");
        __builder.OpenComponent<Components.Firmware.AvailableFirmware>(2);
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}

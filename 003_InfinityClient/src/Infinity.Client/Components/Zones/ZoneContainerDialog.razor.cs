/*
 * Shows a fixed-size edit dialog where the user picks a Docker image and then pushes it to the
 * intercoms of a zone. The child image picker reports its choice through SelectedImageChanged into
 * SelectedImage. When the dialog's update button fires, OnUpdateClick gathers the zone's intercoms
 * and keeps the Docker host and client intercoms whose image differs. It then sends one update
 * command per kept intercom in a single batch.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Infinity.Client.Services;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Zones;

public class ZoneContainerDialog : ComponentBase
{
    [Inject] private DataService dataService { get; set; } = null!;
    [Inject] private StateService stateService { get; set; } = null!;
    [Inject] private ApiService apiService { get; set; } = null!;
    [Inject] IStringLocalizer<Resource> localizer { get; set; } = null!;

    /// <summary>
    /// An Id of "ALL" makes the update target every intercom with an empty SceneId instead of this
    /// zone's member list.
    /// </summary>
    [Parameter] public Shared.Dtos.Zone? Data { get; set; }
    [Parameter] public IDataObject? SelectedImage { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are literal constants, so Blazor's diff can match each frame to the
        // same source position across renders.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "w-[800px] h-[600px]");
        builder.OpenComponent<EditDialog>(2);
        builder.AddComponentParameter(3, "Class", "w-full h-full");
        builder.AddComponentParameter(4, "Title", localizer[Resource.editintercom].Value);
        builder.AddComponentParameter(5, "OnCancelClick", EventCallback.Factory.Create<Task>(this, new Action(OnCancelClick)));
        builder.AddComponentParameter(6, "OnUpdateClick", EventCallback.Factory.Create<Task>(this, new Func<Task>(OnUpdateClick)));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(childBuilder =>
        {
            childBuilder.OpenComponent<EditZoneContainerImageDialog>(8);
            childBuilder.AddComponentParameter(9, "SelectedImage", SelectedImage);
            // OnUpdateClick later reads the choice stored here; if nothing is chosen, or the value
            // is not a DockerImage, the update sends nothing.
            childBuilder.AddComponentParameter(10, "SelectedImageChanged", EventCallback.Factory.Create<IDataObject>(this, new Action<IDataObject>(value => SelectedImage = value)));
            childBuilder.CloseComponent();
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void OnCancelClick()
    {
    }

    private async Task OnUpdateClick()
    {
        if (Data is not null)
        {
            if (SelectedImage is DockerImage dockerImage)
            {
                var commands = new List<ApiCommand>();

                // ZoneMember records are built for the "ALL" case so both branches feed the same
                // loop, which needs only MemberId.
                foreach (var zoneMember in Data.Id == "ALL" ? dataService.Data.Intercoms.Where(x => string.IsNullOrEmpty(x.SceneId)).Select(x => new ZoneMember { CommandString = CommandStrings.Intercom, MemberId = x.Id }).ToList() : Data.Members.Where(x => x.CommandString == CommandStrings.Intercom).ToList())
                {
                    var intercom = dataService.Data.Intercoms.GetIntercom(zoneMember.MemberId);
                    if (intercom is not null)
                    {
                        if (intercom.Type == (int)IntercomType.FSII_DockerHost || intercom.Type == (int)IntercomType.FSII_DockerClient)
                        {
                            // Intercoms already on the chosen image are skipped. With two Docker
                            // intercoms where only one runs a different image, exactly one command
                            // is built.
                            if (intercom.DockerImageId != dockerImage.ImageID)
                            {
                                commands.Add(ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id).Update().AddParameter("DockerImageId", dockerImage.ImageID));
                            }
                        }
                    }
                }

                // The batch may be empty when no intercom qualifies.
                await apiService.SendCommandAsync(commands);
            }
        }
    }
}

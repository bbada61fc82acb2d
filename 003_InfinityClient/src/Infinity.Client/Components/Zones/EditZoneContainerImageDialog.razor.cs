/*
 * Lists intercom Docker images and the devices of the currently selected zones, so the user can
 * choose an image. On initialization it fetches and ranks the images, preselects the top one and
 * reports it through SelectedImageChanged. It then builds the device list from the zones in
 * StateService and the intercoms cached in DataService. The render tree is written by hand and
 * reads both lists on every render.
 */
using System.Net.Http.Json;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components.Zones;

public class EditZoneContainerImageDialog : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames; the device
    /// loop reuses 15 and 16 for every item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-col p-1");
        builder.AddMarkupContent(2, "<p class=\"text-yellow-600 font-semibold\">\n        ** Only images that appear on all docker instances can appear here.\n    </p>\n    ");
        builder.AddMarkupContent(3, "<p>\n        You can use this dialog to re-deploy the containers for all of the affected devices using the selected image.\n    </p>\n    ");
        builder.AddMarkupContent(4, "<p>Available images.</p>\n    ");

        builder.OpenComponent<VirtualList>(5);
        builder.AddComponentParameter(6, "Class", "flex grow overflow-y-auto m-1");
        builder.AddComponentParameter(7, "Items", (IEnumerable<IDataObject>)images);
        builder.AddComponentParameter(8, "SelectedItem", SelectedImage);
        builder.AddComponentParameter(9, "SelectedItemChanged",
            EventCallback.Factory.Create<IDataObject>(this, OnSelectedImageChanged));
        builder.CloseComponent();

        builder.AddMarkupContent(10, "\n    ");
        builder.AddMarkupContent(11, "<p>Affected devices.</p>\n    ");

        builder.OpenComponent<FlowList>(12);
        builder.AddComponentParameter(13, "Class", "p-3");
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(content =>
        {
            foreach (var device in devices)
            {
                content.OpenComponent<DtoVisualizer>(15);
                content.AddComponentParameter(16, "data", device);
                content.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.CloseElement();
    }

    [Inject]
    private HttpClient Http { get; set; } = default!;

    [Inject]
    private StateService stateService { get; set; } = default!;

    [Inject]
    private ApiService apiService { get; set; } = default!;

    [Inject]
    private DialogService dialogService { get; set; } = default!;

    [Inject]
    private DataService dataService { get; set; } = null!;

    [Parameter]
    public IDataObject? SelectedImage { get; set; }
    [Parameter]
    public EventCallback<IDataObject?> SelectedImageChanged { get; set; }

    /// <summary>
    /// Updates the local parameter and forwards the choice to the parent's two-way binding.
    /// </summary>
    private async Task OnSelectedImageChanged(IDataObject newValue)
    {
        SelectedImage = newValue;
        await SelectedImageChanged.InvokeAsync(newValue);
    }

    private void FirmwareClicked(IDataObject context, MouseEventArgs e)
    {
        stateService.SelectedFirmware = context;
    }

    private List<DockerImage> images { get; set; } = [];
    private List<IDataObject> devices = [];


    protected override async Task OnInitializedAsync()
    {
        await GetImages();
        // With no selected zone, devices stays empty; a zone with Id "ALL" overrides the rest and
        // shows every intercom of Type 6 or 7.
        if (stateService.SelectedZone?.OfType<Shared.Dtos.Zone>().ToList() is List<Shared.Dtos.Zone> zones && zones.Any())
        {
            if (zones.Any(z => z.Id == "ALL"))
            {
                devices = dataService.Data.Intercoms
                    .Where(intercom => intercom.Type == 6 || intercom.Type == 7)
                    .Cast<IDataObject>()
                    .ToList();
            }
            else
            {
                // Union of member ids across the selected zones, with duplicates collapsed and
                // null Members skipped; zones holding {a, b} and {b, c} give {a, b, c}.
                var memberIds = new HashSet<string>(
                    zones.Where(z => z.Members != null)
                        .SelectMany(z => z.Members!.Select(m => m.MemberId))
                );
                devices = dataService.Data.Intercoms
                    .Where(intercom =>
                        !string.IsNullOrEmpty(intercom.Id) &&
                        memberIds.Contains(intercom.Id!)
                    )
                    .Where(intercom => intercom.Type == 6 || intercom.Type == 7)
                    .Cast<IDataObject>()
                    .ToList();
            }
        }
        base.OnInitialized();
        // Renders again once the async loads finish, so the fetched images and devices appear.
        StateHasChanged();
    }


    private async Task GetImages()
    {
        // On a non-success status, images and the selection are left as they were.
        var response = await Http.GetAsync("api/docker/getallimages");
        if (response.IsSuccessStatusCode)
        {
            var dtoImages = await response.Content.ReadFromJsonAsync<List<DockerImage>>();

            // Keeps only images whose repository's last path segment is "intercom", ignoring case:
            // "registry/team/Intercom" matches, "intercom-old" does not.
            var names = dtoImages?
                .Where(x => !string.IsNullOrWhiteSpace(x.Repository) &&
                            (x.Repository.Split('/').LastOrDefault()?.Equals("intercom", StringComparison.OrdinalIgnoreCase) ?? false))
                .ToList();

            // Images tagged "latest" come first, then other tagged ones, then those with null
            // Tags, because a null bool? sorts below false; the newest CreatedAt leads within each
            // group.
            images = names?.OrderByDescending(x => x.Tags?.Any(tag => tag.Equals("latest", StringComparison.OrdinalIgnoreCase)))
                          .ThenByDescending(x => x.CreatedAt)
                          .ToList();
            // The top-ranked image becomes the default and is pushed to the parent; with no match
            // this is null.
            SelectedImage = images?.FirstOrDefault();
            await OnSelectedImageChanged(SelectedImage);
        }
    }
}

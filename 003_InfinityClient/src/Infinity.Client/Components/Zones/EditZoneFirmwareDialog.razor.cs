/*
 * Builds a two-tab dialog for the zones currently selected in StateService: a Firmware tab listing
 * firmware and the devices it applies to, and a Containers tab listing intercom Docker images and
 * the matching intercom devices. OnInitializedAsync starts loading images from the API and fills
 * the device lists from DataService according to the selected zones. Firmware clicks and tab
 * switches are written back to StateService, and the render methods read that state. Image
 * selection is a two-way bindable parameter, and it defaults to the first image after sorting.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Net.Http.Json;

namespace Infinity.Client.Components.Zones
{
    public class EditZoneFirmwareDialog : ComponentBase
    {
        [Inject]
        private HttpClient Http { get; set; } = default!;

        [Inject]
        private StateService stateService { get; set; } = default!;

        [Inject]
        private ApiService apiService { get; set; } = default!;

        [Inject]
        private DialogService dialogService { get; set; } = default!;

        [Inject]
        private DataService dataService { get; set; } = default!;

        /// <summary>
        /// All four lists start empty and stay empty when no zone is selected or the image request
        /// fails, so each tab then renders no rows.
        /// </summary>
        private List<Shared.Dtos.Firmware> firmwares = [];
        private List<IDataObject> firmwareDevices = [];
        private List<IDataObject> vipDevices = [];
        //new list for images
        private List<DockerImage> images = [];
        [Parameter]
        public IDataObject? SelectedImage { get; set; }
        [Parameter]
        public EventCallback<IDataObject> SelectedImageChanged { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<TabControl>(0);
            // Each sequence number must stay fixed and unique within its builder method, because
            // Blazor matches render-tree frames by these numbers when it diffs.
            __builder.AddComponentParameter(1, "SelectedTabChanged", EventCallback.Factory.Create<string>(this, SelectedTabChanged));
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)BuildTabs);
            __builder.CloseComponent();
        }

        private void BuildTabs(RenderTreeBuilder __builder2)
        {
            __builder2.OpenComponent<TabPage>(3);
            __builder2.AddComponentParameter(4, "Title", "Firmware");
            __builder2.AddAttribute(5, "ChildContent", (RenderFragment)BuildFirmwareTab);
            __builder2.CloseComponent();
            // The sequence jumps from 5 to 24 because the nested firmware-tab fragments use 6
            // through 23.
            __builder2.AddMarkupContent(24, "\n\n    ");
            __builder2.OpenComponent<TabPage>(25);
            __builder2.AddComponentParameter(26, "Title", "Containers");
            __builder2.AddAttribute(27, "ChildContent", (RenderFragment)BuildContainersTab);
            __builder2.CloseComponent();
        }

        private void BuildFirmwareTab(RenderTreeBuilder __builder3)
        {
            __builder3.OpenElement(6, "div");
            __builder3.AddAttribute(7, "class", "flex flex-col p-1");
            __builder3.AddMarkupContent(8, "<p class=\"mt-2\">Available firmware.</p>\n            ");
            __builder3.OpenComponent<FlowList>(9);
            __builder3.AddComponentParameter(10, "Class", "p-3");
            __builder3.AddAttribute(11, "ChildContent", (RenderFragment)BuildFirmwareList);
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(17, "\n            ");
            __builder3.AddMarkupContent(18, "<p>Affected devices.</p>\n            ");
            __builder3.OpenComponent<FlowList>(19);
            __builder3.AddComponentParameter(20, "Class", "p-3");
            __builder3.AddAttribute(21, "ChildContent", (RenderFragment)BuildFirmwareDevices);
            __builder3.CloseComponent();
            __builder3.CloseElement();
        }

        private void BuildFirmwareList(RenderTreeBuilder __builder4)
        {
            foreach (Shared.Dtos.Firmware firmware in firmwares)
            {
                __builder4.OpenElement(12, "div");
                __builder4.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => FirmwareClicked(firmware, e)));
                __builder4.OpenComponent<DtoVisualizer>(14);
                __builder4.AddComponentParameter(15, "data", firmware);
                // The highlight compares object identity, not values. It works because `firmwares`
                // holds the same instances that FirmwareClicked stores in SelectedFirmware.
                __builder4.AddComponentParameter(16, "IsSelected", ReferenceEquals(stateService.SelectedFirmware, firmware));
                __builder4.CloseComponent();
                __builder4.CloseElement();
            }
        }

        private void BuildFirmwareDevices(RenderTreeBuilder __builder4)
        {
            // Until a firmware is clicked, the affected-devices list is blank.
            if (stateService.SelectedFirmware is Shared.Dtos.Firmware selectedFirmware)
            {
                // Beltpack firmware matches only device Type 2, and any other firmware matches
                // Types 1, 3, 4 and 5. For example, a non-beltpack selection shows a Type 3 device
                // but hides a Type 2 one.
                int[] allowedTypes = selectedFirmware.IsBeltpack ? new[] { 2 } : new[] { 1, 3, 4, 5 };
                // Every entry in firmwareDevices must implement IDevice, or Cast throws when the
                // sequence is enumerated.
                foreach (IDevice device in firmwareDevices.Cast<IDevice>().Where(x => allowedTypes.Contains(x.Type)))
                {
                    __builder4.OpenComponent<DtoVisualizer>(22);
                    __builder4.AddComponentParameter(23, "data", device as IDataObject);
                    __builder4.CloseComponent();
                }
            }
        }

        private void BuildContainersTab(RenderTreeBuilder __builder3)
        {
            __builder3.OpenElement(28, "div");
            __builder3.AddAttribute(29, "class", "flex flex-col p-1");
            __builder3.AddMarkupContent(30, "<p class=\"text-yellow-600 font-semibold\">\n                ** Only images that appear on all docker instances can appear here.\n            </p>\n            ");
            __builder3.AddMarkupContent(31, "<p class=\"mt-2\">Available images.</p>\n            ");
            __builder3.OpenComponent<VirtualList>(32);
            __builder3.AddComponentParameter(33, "Class", "flex grow overflow-y-auto p-3");
            __builder3.AddComponentParameter(34, "Items", images);
            __builder3.AddComponentParameter(35, "SelectedItem", SelectedImage);
            // Routing the change through OnSelectedImageChanged keeps the local copy and the
            // parent's bound value the same.
            __builder3.AddComponentParameter(36, "SelectedItemChanged", EventCallback.Factory.Create<IDataObject>(this, OnSelectedImageChanged));
            __builder3.CloseComponent();
            __builder3.AddMarkupContent(37, "\n\n            ");
            __builder3.AddMarkupContent(38, "<p>Affected devices.</p>\n            ");
            __builder3.OpenComponent<FlowList>(39);
            __builder3.AddComponentParameter(40, "Class", "p-3");
            __builder3.AddAttribute(41, "ChildContent", (RenderFragment)((__builder4) =>
            {
                foreach (IDataObject device in vipDevices)
                {
                    __builder4.OpenComponent<DtoVisualizer>(42);
                    __builder4.AddComponentParameter(43, "data", device);
                    __builder4.CloseComponent();
                }
            }));
            __builder3.CloseComponent();
            __builder3.CloseElement();
        }

        private void FirmwareClicked(IDataObject context, MouseEventArgs e)
        {
            stateService.SelectedFirmware = context;
        }

        private void SelectedTabChanged(string tab)
        {
            // Only the exact title "Firmware" sets the flag, so switching to the Containers tab
            // clears it.
            stateService.IsSetFirmwareSelected = tab == "Firmware";
        }

        private async Task OnSelectedImageChanged(IDataObject? newValue)
        {
            SelectedImage = newValue;
            // Raising the callback lets a parent using @bind-SelectedImage see the new choice.
            await SelectedImageChanged.InvokeAsync(newValue);
        }

        private async Task GetImages()
        {
            HttpResponseMessage response = await Http.GetAsync($"api/docker/getallimages");
            // On a non-success status, `images` and the selection are left as they were.
            if (response.IsSuccessStatusCode)
            {
                var allImages = await response.Content.ReadFromJsonAsync<List<DockerImage>>();
                //only keep intercom images

                var infinimageNodeImages = allImages?
                    .Where(x =>
                        !string.IsNullOrWhiteSpace(x.Repository) &&
                        (x.Repository.Split('/').LastOrDefault()?.Equals("intercom", StringComparison.OrdinalIgnoreCase) ?? false))
                    .ToList();


                // Images tagged "latest" sort first, then newer CreatedAt first. An image with
                // null Tags yields a null key, which sorts below false. For example, with A
                // (latest, older), B (v2, newer) and C (no tags), the order is A, B, C.
                images = infinimageNodeImages?.OrderByDescending(x => x.Tags?.Any(tag => tag.Equals("latest", StringComparison.OrdinalIgnoreCase))).ThenByDescending(x => x.CreatedAt).ToList() ?? new List<DockerImage>();
                //make the first one the selected one
                SelectedImage = images.FirstOrDefault();
                // The default selection is pushed to the parent as well, so its bound value
                // matches the first row shown.
                await OnSelectedImageChanged(SelectedImage);
                // A re-render is requested so the list appears once the response has been
                // processed.
                StateHasChanged();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            // This is set at startup and is later kept in sync by SelectedTabChanged.
            stateService.IsSetFirmwareSelected = true;
            GetImages();
            //no await, go get them laaag

            var selectedZones = stateService.SelectedZone?.OfType<Infinity.Shared.Dtos.Zone>().ToList();

            if (selectedZones is not null && selectedZones.Any())
            {
                firmwares = dataService.Data.Firmwares.ToList();

                // A zone with Id "ALL" anywhere in the selection takes priority, and every
                // intercom and expansion panel is included regardless of the other zones.
                if (selectedZones.Any(z => z.Id == "ALL"))
                {
                    firmwareDevices = dataService.Data.Intercoms.Cast<IDataObject>().ToList();
                    firmwareDevices.AddRange(dataService.Data.ExpansionPanels.Cast<IDataObject>().ToList());
                }
                else
                {
                    // Members of all selected zones are merged, and duplicates collapse. For
                    // example, zone A {i1, i2} and zone B {i2, p1} give {i1, i2, p1}. Zones with
                    // null Members add nothing.
                    var memberIds = new HashSet<string>(selectedZones.Where(z => z.Members != null)
                                 .SelectMany(z => z.Members.Select(m => m.MemberId)));
                    // On this path, intercoms that have a SceneId are left out, as are entries
                    // with an empty Id.
                    firmwareDevices = dataService.Data.Intercoms
                        .Where(intercom => string.IsNullOrEmpty(intercom.SceneId) &&
                           !string.IsNullOrEmpty(intercom.Id) &&
                           memberIds.Contains(intercom.Id))
                        .Cast<IDataObject>()
                        .ToList();
                    firmwareDevices.AddRange(dataService.Data.ExpansionPanels
                       .Where(expansion =>
                          !string.IsNullOrEmpty(expansion.Id) &&
                          memberIds.Contains(expansion.Id))
                       .Cast<IDataObject>()
                       .ToList());
                }

                if (selectedZones.Any(z => z.Id == "ALL"))
                {
                    // Only intercoms of Type 6 or 7 are listed, and expansion panels are never
                    // included.
                    vipDevices = dataService.Data.Intercoms
                            .Where(intercom => intercom.Type == 6 || intercom.Type == 7)
                            .Cast<IDataObject>()
                            .ToList();
                }
                else
                {
                    var memberIds = new HashSet<string>(selectedZones.Where(z => z.Members != null)
                                              .SelectMany(z => z.Members.Select(m => m.MemberId)));
                    // Unlike the firmware list, this path does not filter on SceneId.
                    vipDevices = dataService.Data.Intercoms
                        .Where(intercom => !string.IsNullOrEmpty(intercom.Id) && memberIds.Contains(intercom.Id))
                        .Where(intercom => intercom.Type == 6 || intercom.Type == 7) // VIP intercom types only
                        .Cast<IDataObject>()
                        .ToList();
                }
            }

            await base.OnInitializedAsync();
        }
    }
}

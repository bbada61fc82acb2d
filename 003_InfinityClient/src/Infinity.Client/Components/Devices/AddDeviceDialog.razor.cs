/*
 * Shows a dialog for adding a device. The left column lists device templates in groups under a
 * short key, each group with an outline shape, and the right column shows input fields that change
 * with the chosen template. OnInitialized builds the container host list and the template
 * dictionary, and OnAfterRender selects the first "IC" template once the first frame exists. The
 * fields write into Name, IpAddress, LwrpPassword and isInputValid. OnAddClick reads those values
 * to build an add ApiCommand from the selected template, sends it through apiService and stores
 * its new id in stateService. OnAddAnotherClick runs the same add but keeps the dialog open.
 */
using Infinity.Client.Components.Buttons;
using Infinity.Client.Components.Devices.DeviceKeys;
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using System.Net;
using System.Net.Http.Json;

namespace Infinity.Client.Components.Devices
{
    /// <summary>
    /// The render tree is built by hand in BuildRenderTree rather than from markup. Every field
    /// below is component state that survives re-renders and is read again each time the next frame
    /// is built.
    /// </summary>
    public class AddDeviceDialog : ComponentBase
    {
        /// <summary>
        /// Used only by CheckIntercomNameAsync, which asks the server whether a name is taken while
        /// the user types.
        /// </summary>
        [Inject] private HttpClient http { get; set; }
        [Inject] private DialogService dialogService { get; set; }
        [Inject] private DataService dataService { get; set; }
        [Inject] private StateService stateService { get; set; }
        [Inject] UserService userService { get; set; }
        [Inject] ApiService apiService { get; set; }
        [Inject] IStringLocalizer<Resource> localizer { get; set; }

        [Parameter] public Shared.Dtos.Intercom Data { get; set; }
        /// <summary>
        /// The component overwrites this parameter itself, in OnAfterRender and in OnClick. Its
        /// runtime type and property values decide which fields BuildDialogContent shows and which
        /// parameters OnAddClick sends.
        /// </summary>
        [Parameter] public IDataObject SelectedItem { get; set; }
        private string Name { get; set; }
        private string Id { get; set; }
        private string IpAddress { get; set; }
        private string LwrpPassword { get; set; }
        private bool showPreviewInKeys { get; set; } = false;
        /// <summary>
        /// Set only by the IsValidatedChanged callbacks of the name or IP input fields. It starts
        /// false, so OnAddClick sends nothing until a validated field has reported true.
        /// </summary>
        private bool isInputValid { get; set; }
        /// <summary>
        /// Read only by the provisioning notice at the end of BuildDialogContent, which appears
        /// only while this is true for a Type 6 template.
        /// </summary>
        private bool provisionOnDocker { get; set; } = false;
        /// <summary>
        /// Starts as the "Offline" placeholder. Its Id decides whether OnAddClick attaches
        /// container parameters, and BuildDockerServerList uses it to highlight one tile.
        /// </summary>
        private DockerServer selectedDockerServer { get; set; }

        /// <summary>
        /// Bound to the password field's input type. Switching between "password" and "text" masks
        /// or reveals the typed characters.
        /// </summary>
        private string passwordInputType = "password";

        /// <summary>
        /// Returns the icon name "show" while the text is masked and "hide" while it is readable.
        /// </summary>
        string GetPasswordInputIcon() => passwordInputType == "password" ? "show" : "hide";
        void TogglePasswordVisibility() => passwordInputType = (passwordInputType == "password" ? "text" : "password");

        /// <summary>
        /// Checks if an intercom with the specified name already exists.
        /// </summary>
        /// <param name="name">Intercom name to check.</param>
        /// <returns>True if the name exists, false otherwise.</returns>
        public async Task<bool> CheckIntercomNameAsync(string name)
        {
            // The name is escaped so spaces or '&' cannot break the query string. For example,
            // "Desk 1" is sent as "Desk%201".
            string url = $"api/Validation/IntercomNameExists?name={Uri.EscapeDataString(name)}";
            HttpResponseMessage response = await http.GetAsync(url);

            // A non-success status is treated as "name is free". A success body has to parse as a
            // boolean ("true"/"false", in any case), otherwise bool.Parse throws a
            // FormatException.
            return response.IsSuccessStatusCode && bool.Parse(await response.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// Adapts the server check to the (IsValid, ErrorMessage) shape that the input field
        /// expects. The message is always returned, and the field should only show it when IsValid
        /// is false.
        /// </summary>
        private async Task<(bool IsValid, string ErrorMessage)> ValidateDeviceName(string deviceName)
        {
            // The name is checked exactly as typed, so a template such as "Desk{n}" is looked up
            // literally rather than in its expanded form.
            var nameExists = await CheckIntercomNameAsync(deviceName);
            return (!nameExists, "Device name used");
        }

        /// <summary>
        /// Opens the advanced container dialog for the selected host. Its OK callback copies the
        /// chosen image and CPU core into dockerImage and selectedCpuCore, which OnAddClick later
        /// turns into the DockerImageId and DockerCoreIndex parameters. This is reached only from
        /// the gear icon, which is drawn for a selected host that is not "Offline".
        /// </summary>
        protected void OnContainerAdvancedClick()
        {
            dialogService.ShowDialog(typeof(ContainerAdvancedDialog),
                "HostId", selectedDockerServer.Id,
                "OkClick", new Action<object>((sender) => {
                    // If the returned sender is not the expected dialog, or it holds no
                    // DockerImage, the earlier image and core choice stay untouched.
                    if (sender is ContainerAdvancedDialog dialog)
                    {
                        if (dialog.SelectedImage is Shared.Dtos.DockerImage container)
                        {
                            dockerImage = container;
                            selectedCpuCore = dialog.SelectedCPU;
                        }
                    }
                }));
        }

        /// <summary>
        /// Stays null until an image is picked in the advanced dialog, and then persists across
        /// host and template changes. While it is null, OnAddClick sends neither an image id nor a
        /// core index.
        /// </summary>
        private Shared.Dtos.DockerImage dockerImage;
        /// <summary>
        /// Null means no core was chosen. OnAddClick treats both null and -1 (Auto) as "send no
        /// core index".
        /// </summary>
        private int? selectedCpuCore = null;

        /// <summary>
        /// The first entry is the placeholder added in OnInitialized, followed by the hosts known
        /// to dataService.
        /// </summary>
        private List<DockerServer> dockerServers;

        protected override void OnInitialized()
        {
            dockerServers = new List<DockerServer>();
            // The placeholder is created without assigning an Id. As long as that Id stays null or
            // empty, OnAddClick's IsNullOrEmpty check treats choosing it as "no container host".
            dockerServers.Add(new DockerServer() { Name = "Offline" });
            // List.AddRange throws ArgumentNullException if the service's host collection is null,
            // so dataService.Data must be loaded before this dialog opens.
            dockerServers.AddRange(dataService.Data.DockerServers);
            // This always picks the "Offline" placeholder, because it was added first.
            selectedDockerServer = dockerServers.FirstOrDefault();

            // Each key is a group label shown in the left column and is also a key into images. A
            // key without a matching shape makes images[group.Key] throw KeyNotFoundException
            // during rendering.
            AvailableDeviceTypes = new()
            {
                {
                    "IC", new()
                    {
                        new Shared.Dtos.Intercom
                        {
                            // The templates are never saved themselves. OnAddClick lets the
                            // selected one write into a command and then replaces the command id.
                            // Several templates share an Id (MP 16 and every VIP use "Intercom"),
                            // so selection and highlighting compare object references, not Id.
                            Name = "MP 16",
                            Id = "Intercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 1, //Master
                            KeyCount = 16,
                            HasReplyKey = true,
                            Meta = "Infinity 16-Key Master Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "DS 16",
                            Id = "DesktopIntercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 4, //Desktop
                            KeyCount = 16,
                            HasReplyKey = true,
                            Meta = "Infinity 16-Key Desktop Station"
                        }
                    }
                },
                {
                    "EXP", new()
                    {
                        new Shared.Dtos.ExpansionPanel
                        {
                            // The only template of this type. OnAddClick sends its name as typed
                            // and never runs it through the "{n}" expansion.
                            Name = "MXP 20",
                            Id = "ExpansionPanel",
                            IsOnline = true,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 3, //Expansion
                            KeyCount = 20,
                            Meta = "Infinity 20-Key Expansion Panel"
                        }
                    }
                },
                {
                    "BP", new()
                    {
                        new Shared.Dtos.Intercom
                        {
                            // BP 2 and BP 4 share the Id "Beltpack" and differ only in Name,
                            // KeyCount and Meta. They stay distinct in the UI because SelectedItem
                            // holds the object reference.
                            Name = "BP 2",
                            Id = "Beltpack",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 2, //Beltpack
                            KeyCount = 2,
                            Meta = "Infinity 2 Channel Wired Beltpack"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "BP 4",
                            Id = "Beltpack",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 2, //Beltpack
                            KeyCount = 4,
                            Meta = "Infinity 4 Channel Wired Beltpack",
                        }
                    }
                },
                {
                    "VIP", new()
                    {
                        new Shared.Dtos.Intercom
                        {
                            // The VIP templates (Type 6) and the VCP templates (Type 7) are the
                            // only ones that get the container host list in BuildDialogContent and
                            // the container parameters in OnAddClick.
                            Name = "VIP 4",
                            Id = "Intercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 6, //Virtual Panel
                            KeyCount = 4,
                            HasReplyKey = true,
                            Meta = "Infinity Virtual Intercom Platform 4 Key Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VIP 8",
                            Id = "Intercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 6, //Virtual Panel
                            KeyCount = 8,
                            HasReplyKey = true,
                            Meta = "Infinity Virtual Intercom Platform 8 Key Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VIP 16",
                            Id = "Intercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 6, //Virtual Panel
                            KeyCount = 16,
                            HasReplyKey = true,
                            Meta = "Infinity Virtual Intercom Platform 16 Key Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VIP 36",
                            Id = "Intercom",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 6, //Virtual Panel
                            KeyCount = 36,
                            HasReplyKey = true,
                            Meta = "Infinity Virtual Intercom Platform 36 Key Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VCP 4",
                            Id = "Commentary",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 7, //Virtual Commentator
                            KeyCount = 4,
                            Meta = "Infinity Virtual Intercom Platform 4 Key Commentator Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VCP 8",
                            Id = "Commentary",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 7, //Virtual Commentator
                            KeyCount = 8,
                            Meta = "Infinity Virtual Intercom Platform 8 Key Commentator Panel"
                        },
                        new Shared.Dtos.Intercom
                        {
                            Name = "VCP 12",
                            Id = "Commentary",
                            IsOnline = true,
                            IsLink = false,
                            IsUnAuthorized = false,
                            IsFirmwareValid = true,
                            Type = 7, //Virtual Commentator
                            KeyCount = 12,
                            Meta = "Infinity Virtual Intercom Platform 12 Key Commentator Panel"
                        }
                    }
                },
                {
                    "Node", new()
                    {
                        new Shared.Dtos.Node
                        {
                            // A Node template with Id "Node" falls through to the generic branch
                            // of BuildDialogContent: a name field, plus IP and password fields
                            // only if those properties are not null.
                            Name = "Node",
                            Id = "Node",
                            IsOnline = true,
                            Meta = "A node"
                        }
                    }
                },
                {
                    "VP", new()
                    {
                        new VirtualPort
                        {
                            // Virtual ports get only the generic name field. OnAddClick sends
                            // IsManual and the typed Name for them.
                            Name = "Virtual Port",
                            Id = "VirtualPort",
                            Meta = "A virtual port"
                        }
                    }
                },
                {
                    "*", new()
                    {
                        new Shared.Dtos.Node
                        {
                            // The Id "ip" routes this template to the IP-only branch of
                            // BuildDialogContent. In OnAddClick, an address that parses as an IP
                            // switches the command string to CommandStrings.Node.
                            Name = "LWRP",
                            Id = "ip",
                            IsOnline = true,
                            IpAddress = "",
                            LwrpPassword = "",
                            Meta = "A device that understands the LWRP protocol but isn't on the local subnet."
                        },
                        new Shared.Dtos.WebLink
                        {
                            Name = "www",
                            Id = "web",
                            Meta = "A link that opens an external website."
                        }
                    }
                }
            };
            // Called after the template dictionary is filled, so the base class runs once all
            // component state exists.
            base.OnInitialized();
        }

        /// <summary>
        /// Null until OnInitialized runs, which is why OnAfterRender and BuildDialogContent both
        /// check it before use.
        /// </summary>
        private Dictionary<string, List<IDataObject>> AvailableDeviceTypes;

        // Maps the image keys to the respective image paths
        Dictionary<string, string> images = new() {
            { "IC", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z" },
            { "VIP", "M87.5,38.19c0,.1,0,.2,0,.31v7a5.5,5.5,0,0,1-5.66,5.33H5.67A5.51,5.51,0,0,1,0,45.45v-7a6.26,6.26,0,0,1,0-.63c0-3.15-.08-9.25,0-11.29C-.11,9.94,12.44-3.69,25.33,4.72c-.18.18-.88.65-1.51,1.15a.28.28,0,0,0,0,.41l.12.13a.29.29,0,0,0,.39,0c1.22-.93,1.33-1,1.74-1.3C38.68-5,58.76,1.2,66.93,12.3l-6.18,4.4c-.3.3.27.87.57.6a53.66,53.66,0,0,1,6.45-4.52c10-6.06,19.54,3.92,19.69,16.47C87.51,32.77,87.55,35.72,87.5,38.19Z" },
            { "BP", "M83,50 L7,50 C3,50,0,47,0,43 L0,16 C0,9,14,0,44,0 L46,0 C77,0,90,8,90,16 L90,43 C90,47,87,50,83,50 Z" },
            { "EXP", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z" },
            { "Node", "M90,5.67v39a5.68,5.68,0,0,1-5.67,5.67H79.68V45.86h-5v4.47H70V45.86h-5v4.47H60.18V45.86h-5v4.47H50.07V45.86h-5v4.47H40.28V45.86h-5v4.47H30.38V45.86h-5v4.47H5.67A5.68,5.68,0,0,1,0,44.66v-39A5.68,5.68,0,0,1,5.67,0H25.42V4.47h5V0h4.95V4.47h5V0h4.84V4.47h5V0h5.15V4.47h5V0h4.88V4.47h5V0h4.71V4.47h5V0h4.65A5.68,5.68,0,0,1,90,5.67Z" },
            { "VP", "M80,50 L10,50 C7,50,0,32,0,26 L0,25 C0,17,7,0,10,0 L80,0 C83,0,90,18,90,25 L90,25 C90,34,83,50,80,50 Z" },
            { "*", "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z" }
        };

        /// <summary>
        /// Turns a "{n}" template into the lowest unused number. For example, "Desk{n}" gives
        /// baseName "Desk", and existing "Desk0", "Desk1", "Desk3" and "Desktop" give suffixes 0,
        /// 1, 3 and "top". "top" fails to parse and is dropped, so the result is "Desk2". Only
        /// dataService.Data.Intercoms is consulted, and the number is always appended at the end.
        /// </summary>
        private string ExpandNameMacro(string nameTemplate)
        {
            // The check ignores case, so "{N}" also counts. nameTemplate must not be null, which
            // is why OnAddClick passes Name ?? string.Empty.
            if (!nameTemplate.Contains("{n}", StringComparison.OrdinalIgnoreCase)) return nameTemplate;

            // Remove {n} from the template to get the base name
            string baseName = nameTemplate.Replace("{n}", "", StringComparison.OrdinalIgnoreCase);

            // Find existing names that match the base name pattern
            var existingNumbers = dataService.Data.Intercoms
                .Where(i => i.Name != null && i.Name.StartsWith(baseName, StringComparison.OrdinalIgnoreCase))
                .Select(i => {
                    // An existing name equal to baseName gives an empty suffix. TryParse rejects
                    // it, so it maps to -1 and is filtered out below.
                    var suffix = i.Name.Substring(baseName.Length);
                    if (int.TryParse(suffix, out int num)) return num;
                    return -1;
                })
                .Where(num => num >= 0)
                .ToHashSet();

            // Find the first free integer
            int n = 0;
            while (existingNumbers.Contains(n)) n++;

            // With no matching names the set is empty, so "Desk{n}" becomes "Desk0". Every "{n}"
            // in the template was removed above, so "A{n}B" becomes "AB0".
            return baseName + n;
        }

        /// <summary>
        /// After the first render, selects the first "IC" template (MP 16). It then calls
        /// StateHasChanged, because assigning state in OnAfterRender does not trigger a render by
        /// itself. The firstRun guard keeps this from looping on every render.
        /// </summary>
        protected override void OnAfterRender(bool firstRun)
        {
            if (firstRun)
            {
                if (AvailableDeviceTypes != null)
                {
                    // This replaces any SelectedItem passed in as a parameter, and it throws if
                    // the "IC" group is missing or empty.
                    SelectedItem = AvailableDeviceTypes["IC"].First();
                }

                StateHasChanged();
            }
        }


        void OnToggleWebPreviewClick()
        {
            // One flag drives both the iframe preview in the dialog and the ShowPreviewInKeys
            // parameter that OnAddClick sends for web links.
            showPreviewInKeys = !showPreviewInKeys;
        }

        /// <summary>
        /// Only stores the reference and ignores the mouse arguments. The handler's re-render then
        /// moves the highlight and swaps the detail fields.
        /// </summary>
        void OnClick(IDataObject dataObject, MouseEventArgs e)
        {
            SelectedItem = dataObject;
        }

        /// <summary>
        /// True means OnAddClick closes the dialog after sending. OnAddAnotherClick clears it for
        /// the duration of one add.
        /// </summary>
        bool close = true;

        /// <summary>
        /// Does nothing itself. BuildRenderTree registers it as the cancel callback alongside
        /// AutoCloseOnButton3 set to true.
        /// </summary>
        void OnCancelClick()
        {
        }

		/// <summary>
		/// Runs the normal add with close cleared, so the dialog stays open for the next device. If
		/// OnAddClick throws, the reset below is not reached.
		/// </summary>
		async Task OnAddAnotherClick()
		{
			close = false;
			await OnAddClick();
			close = true; //set back for next click.

			//We added one, but if they had a name macro in it, keep it for the next add.
			//If it wasn't set to a macro, or is empty, provide them an empty name box.
			if (string.IsNullOrWhiteSpace(Name) || !Name.Contains("{n}", StringComparison.OrdinalIgnoreCase))
			{
				Name = string.Empty;
			}
		}

		/// <summary>
		/// Only templates that implement ICommandStringMappable can be sent. The template writes
		/// itself into the command through To, then each type-specific block adds its own
		/// parameters. A new id is stamped, container options are added where they apply, the id is
		/// published in stateService, and the command is sent.
		/// </summary>
		async Task OnAddClick()
        {
            // When validation has not passed, the click does nothing and gives no message.
            if (isInputValid && SelectedItem is ICommandStringMappable mappable)
            {
                ApiCommand command = new ApiCommand { CommandOperator = CommandOperators.Add, CommandString = mappable.CommandString };
                // Lets the template copy its own values into the command before the per-type
                // parameters below are added.
                SelectedItem?.To(command);

                if (SelectedItem is Shared.Dtos.Intercom intercom)
                {
                    command.AddParameter("IsManual", true);
                    // Only intercom names go through ExpandNameMacro. Expansion panels, virtual
                    // ports and nodes send Name as typed, including any literal "{n}".
                    string expandedName = ExpandNameMacro(Name ?? string.Empty);
                    command.AddParameter("Name", expandedName);
                }

                if (SelectedItem is Shared.Dtos.ExpansionPanel exp)
                {
                    command.AddParameter("IsManual", true);
                    command.AddParameter("Name", Name);
                }

                if (SelectedItem is VirtualPort vport)
                {
                    command.AddParameter("IsManual", true);
                    command.AddParameter("Name", Name);
                }

                if (SelectedItem is Shared.Dtos.Node node)
                {
                    command.AddParameter("IsManual", true);
                    command.AddParameter("Name", Name);

                    if (!string.IsNullOrEmpty(IpAddress) && IPAddress.TryParse(IpAddress, out _))
                    {
                        command.AddParameter("IpAddress", IpAddress);
                        command.CommandString = CommandStrings.Node;
                    }

                    if (!string.IsNullOrEmpty(IpAddress) && !IPAddress.TryParse(IpAddress, out _))
                    {
                        command.AddParameter("IpAddress", IpAddress);
                    }

                    // An empty password field sends no password parameter at all.
                    if (!string.IsNullOrEmpty(LwrpPassword))
                    {
                        command.AddParameter("LwrpPassword", LwrpPassword);
                    }
                }

                // For web links, the IpAddress field holds the URL typed into the Address box. No
                // IsManual parameter is added.
                if (SelectedItem is Shared.Dtos.WebLink webLink)
                {
                    command.AddParameter("Name", Name);
                    command.AddParameter("Address", IpAddress);
                    command.AddParameter("ShowPreviewInKeys", showPreviewInKeys);
                }

                // A fresh id is generated on every click, so repeated ADD ANOTHER clicks yield
                // separate devices with separate ids.
                command.Id = Infinity.Shared.Dtos.Data.GenerateId();
                // Whatever Meta value the command carries is replaced with null, so the template's
                // description text is not sent as a device value.
                command.Parameters["Meta"] = null;

                // Container parameters are added only when a host with a non-empty Id is selected
                // and the template is Type 6 or 7. If a host was chosen for a VIP and the user
                // then switches to MP 16, no container parameters are sent.
                if (selectedDockerServer != null && !string.IsNullOrEmpty(selectedDockerServer.Id)
                    && SelectedItem is Shared.Dtos.Intercom dockerIntercom && (dockerIntercom.Type == 6 || dockerIntercom.Type == 7))
                {
                    command.AddParameter("DockerServer", selectedDockerServer.Id);
                    command.AddParameter("ProvisionOnDocker", true);

                    if (dockerImage != null)
                    {
                        command.AddParameter("DockerImageId", dockerImage.ImageID);

                        // Only add DockerCoreIndex to the command if a specific core is selected (not Auto which is -1)
                        if (selectedCpuCore != null && selectedCpuCore != -1)
                            command.AddParameter("DockerCoreIndex", selectedCpuCore);
                    }
                }

                //So the Devices.razor UI can see the new device and select it once it is created.
                //The Items component that is shown when you add a new device will compare the item ID to this AddingItemId, and if so, select it.
                stateService.CurrentAddItemId = command.Id;

                // The send is awaited before closing. If it throws, the exception propagates,
                // CloseTopDialog is not reached and the dialog stays open.
                await apiService.SendCommandAsync(command);
                if (close) dialogService.CloseTopDialog();
            }
        }

        /// <summary>
        /// Wraps the content in a ThreeButtonDialog. Button 1 is ADD ONE, button 2 is ADD ANOTHER
        /// and button 3 is CANCEL, and only cancel auto-closes. The literal sequence numbers let
        /// the renderer match frames between renders, so each call site must keep a constant
        /// number.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ThreeButtonDialog>(0);
            builder.AddComponentParameter(1, "Title", "New device");
            builder.AddComponentParameter(2, "OnButton3Click", EventCallback.Factory.Create<Task>(this, new Action(OnCancelClick)));
            builder.AddComponentParameter(3, "Button3Text", "CANCEL");
            builder.AddComponentParameter(4, "AutoCloseOnButton3", true);
            builder.AddComponentParameter(5, "OnButton2Click", EventCallback.Factory.Create<Task>(this, new Func<Task>(OnAddAnotherClick)));
            builder.AddComponentParameter(6, "Button2Text", "ADD ANOTHER");
            builder.AddComponentParameter(7, "AutoCloseOnButton2", false);
            builder.AddComponentParameter(8, "OnButton1Click", EventCallback.Factory.Create<Task>(this, new Func<Task>(OnAddClick)));
            builder.AddComponentParameter(9, "Button1Text", "ADD ONE");
            builder.AddComponentParameter(10, "AutoCloseOnButton1", false);
            // The method group is cast to RenderFragment, so the dialog calls BuildDialogContent
            // whenever it renders its child content.
            builder.AddAttribute(11, "ChildContent", (RenderFragment)BuildDialogContent);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds two columns: the template groups on the left, and on the right the selected
        /// template's description, its input fields, an optional keys preview and an optional web
        /// preview.
        /// </summary>
        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "flex w-[1200px] p-2 gap-2");

            // Device type list
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex flex-col w-[40%] border-r-2 border-dashboard-item pr-4");
            if (AvailableDeviceTypes != null)
            {
                // Each group renders its shape with the key text laid over it, then one
                // DtoVisualizer per template, wrapped in a clickable div.
                foreach (var group in AvailableDeviceTypes)
                {
                    builder.OpenElement(16, "div");
                    builder.AddAttribute(17, "class", "mb-4 flex flex-row");

                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "flex flex-row mb-1");
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "flex place-items-start justify-center mr-1 mt-3");
                    builder.OpenElement(22, "svg");
                    builder.AddAttribute(23, "class", "w-[55px] h-[25px]");
                    builder.AddAttribute(24, "viewBox", "0 0 90 50.333");
                    builder.OpenElement(25, "g");
                    builder.AddAttribute(26, "class", "fill-blue-600");
                    builder.OpenElement(27, "path");
                    // Looks up the group's outline path by the same key used in
                    // AvailableDeviceTypes.
                    builder.AddAttribute(28, "d", images[group.Key]);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(29, "\n                                ");
                    builder.OpenElement(30, "p");
                    builder.AddAttribute(31, "class", "absolute");
                    builder.AddContent(32, group.Key);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(33, "\n\n                        ");

                    builder.OpenElement(34, "div");
                    builder.AddAttribute(35, "class", "flex flex-wrap gap-2");
                    foreach (var deviceType in group.Value)
                    {
                        builder.OpenElement(36, "div");
                        // C# gives each foreach iteration its own deviceType variable, so every
                        // handler captures its own template rather than the last one.
                        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnClick(deviceType, e)));
                        builder.OpenComponent<DtoVisualizer>(38);
                        builder.AddComponentParameter(39, "Data", deviceType);
                        // Both operands are typed as an interface, so == compares references, and
                        // exactly the clicked object is highlighted.
                        builder.AddComponentParameter(40, "IsSelected", SelectedItem == deviceType);
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            builder.AddMarkupContent(41, "\n\n        \n        ");

            // Details of the selected device type
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "flex flex-col flex-grow");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "flex-1 flex flex-col pl-4 gap-2");

            builder.OpenElement(46, "label");
            builder.AddAttribute(47, "class", "mb-3 break-words");
            // Shows the template's description. Nothing is shown before OnAfterRender selects an
            // item.
            builder.AddContent(48, SelectedItem?.Meta);
            builder.CloseElement();

            // Once OnInitialized has run, the host list always contains at least the placeholder,
            // so in practice the template type decides whether the list appears.
            if (SelectedItem is Shared.Dtos.Intercom virtualIntercom && (virtualIntercom.Type == 6 || virtualIntercom.Type == 7)
                && dockerServers != null && dockerServers.Count > 0)
            {
                builder.AddMarkupContent(49, "<h2>Provision on container</h2>\n                    ");
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "h-[80px]");
                builder.OpenComponent<FlowList>(52);
                builder.AddComponentParameter(53, "Class", "cursor-pointer select-none text-center");
                builder.AddAttribute(54, "ChildContent", (RenderFragment)BuildDockerServerList);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // A three-way branch. Web links get name, address and preview fields. The "ip" node
            // gets only an IP field. Everything else gets a name field with a server-side
            // duplicate check, plus IP or password fields for nodes whose properties are not null.
            if (SelectedItem is Shared.Dtos.WebLink)
            {
                builder.OpenComponent<InputField>(77);
                builder.AddComponentParameter(78, "Label", localizer[Resource.name].Value);
                // Web link names must be non-empty and shorter than 250 characters, but they are
                // not checked against existing intercom names.
                builder.AddComponentParameter(79, "ValidationRules", new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250, ValidationTemplates.NOT_EMPTY });
                builder.AddComponentParameter(80, "Value", Name);
                builder.AddComponentParameter(81, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Name = value));
                builder.AddComponentParameter(81, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => isInputValid = value));
                builder.CloseComponent();
                builder.AddMarkupContent(82, "\n                    ");

                // The address field reports no validation state, so isInputValid for a web link
                // follows the name field alone.
                builder.OpenComponent<InputField>(83);
                builder.AddComponentParameter(84, "Label", "Address");
                builder.AddComponentParameter(85, "ValidationRules", new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250 });
                builder.AddComponentParameter(86, "Value", IpAddress);
                builder.AddComponentParameter(87, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IpAddress = value));
                builder.CloseComponent();
                builder.AddMarkupContent(88, "\n                    ");

                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "h-[100px]");
                builder.AddMarkupContent(91, "<span>Show web preview in key area</span>\n                        ");
                builder.OpenComponent<ToggleButton>(92);
                builder.AddComponentParameter(93, "Text", "Show preview in keys");
                builder.AddComponentParameter(94, "Value", showPreviewInKeys);
                builder.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create(this, new Action(OnToggleWebPreviewClick)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else if (SelectedItem is Shared.Dtos.Node ipNode && ipNode.Id == "ip")
            {
                // isInputValid follows the VALID_IP rule here instead of a name rule, so a valid
                // address alone enables adding.
                builder.OpenComponent<InputField>(96);
                builder.AddComponentParameter(97, "Label", "IP");
                builder.AddComponentParameter(98, "InputType", "ip");
                builder.AddComponentParameter(99, "ValidationRules", new List<(string, string)> { ValidationTemplates.VALID_IP });
                builder.AddComponentParameter(100, "Value", IpAddress);
                builder.AddComponentParameter(101, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IpAddress = value));
                builder.AddComponentParameter(101, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => isInputValid = value));
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<InputField>(102);
                builder.AddComponentParameter(103, "Label", localizer[Resource.name].Value);
                builder.AddComponentParameter(104, "ValidationRules", new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250, ValidationTemplates.NOT_EMPTY });
                // Every change of the name triggers ValidateDeviceName, which makes a server round
                // trip through CheckIntercomNameAsync.
                builder.AddComponentParameter(105, "ExtraValidationAsync", new Func<string, Task<(bool, string)>>(ValidateDeviceName));
                builder.AddComponentParameter(106, "Value", Name);
                builder.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Name = value));
                builder.AddComponentParameter(107, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => isInputValid = value));
                builder.CloseComponent();

                // The "ip" node took the earlier branch, so this IP field applies to other Node
                // templates whose IpAddress is not null. Its validation result does not feed
                // isInputValid.
                if (SelectedItem is Shared.Dtos.Node addressNode && addressNode.IpAddress != null)
                {
                    builder.OpenComponent<InputField>(108);
                    builder.AddComponentParameter(109, "Label", localizer[Resource.ipaddress].Value);
                    builder.AddComponentParameter(110, "ValidationRules", new List<(string, string)> { ValidationTemplates.VALID_IP });
                    builder.AddComponentParameter(111, "Value", IpAddress);
                    builder.AddComponentParameter(112, "ValueChanged", EventCallback.Factory.Create<string>(this, value => IpAddress = value));
                    builder.CloseComponent();
                }

                // Shown only when the template's LwrpPassword is not null. The value is sent only
                // if the field is non-empty.
                if (SelectedItem is Shared.Dtos.Node passwordNode && passwordNode.LwrpPassword != null)
                {
                    builder.OpenComponent<InputField>(113);
                    builder.AddComponentParameter(114, "Label", localizer[Resource.password].Value);
                    builder.AddComponentParameter(115, "InputType", "Password");
                    builder.AddComponentParameter(116, "ValidationRules", new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250 });
                    builder.AddComponentParameter(117, "Value", LwrpPassword);
                    builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<string>(this, value => LwrpPassword = value));
                    builder.CloseComponent();
                }
            }

            // The template object itself is passed as both Device and KeyDevice, starting at key
            // 0, and drawn at 67% scale. For example, BP 2 (KeyCount 2) shows a two-key preview,
            // while a template with KeyCount 0 shows none.
            if (SelectedItem is IDevice device && SelectedItem is IHasKeys keyed && keyed.KeyCount > 0)
            {
                builder.OpenElement(119, "div");
                builder.AddAttribute(120, "class", "flex flex-grow overflow-hidden mt-3");
                builder.AddAttribute(121, "style", "position: relative;");
                builder.AddMarkupContent(122, "<h2>Keys preview</h2>\n                        ");
                builder.OpenElement(123, "div");
                builder.AddAttribute(124, "class", "mt-2");
                builder.AddAttribute(125, "style", "position: absolute; top: 0; left: 0; right: 0; bottom: 0; display: flex; justify-content: center; align-items: start;");
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "style", "transform: scale(0.67); transform-origin: center;");
                builder.OpenComponent<KeysPanel>(128);
                builder.AddComponentParameter(129, "Device", device);
                builder.AddComponentParameter(130, "KeyDevice", device);
                builder.AddComponentParameter(131, "KeyOffset", 0);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (SelectedItem is Shared.Dtos.WebLink && showPreviewInKeys)
            {
                builder.OpenElement(132, "iframe");
                builder.AddAttribute(133, "class", "border-1 border-white h-full");
                // The address is passed to the iframe as typed, and the frame appears only while
                // the preview toggle is on.
                builder.AddAttribute(134, "src", IpAddress);
                builder.CloseElement();
            }

            builder.CloseElement();

            // Tests only Type 6, so the VCP templates (Type 7) never show this notice.
            if (SelectedItem is Shared.Dtos.Intercom provisionedIntercom && provisionedIntercom.Type == 6 && provisionOnDocker)
            {
                builder.AddMarkupContent(135, "<span class=\"text-red-700\">Provisioning may take several minutes, the new device will be available when complete.</span>");
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one tile per host. The selected tile is highlighted and, unless its Name is
        /// "Offline", carries a gear icon that opens the advanced container dialog. Clicking any
        /// tile assigns selectedDockerServer, and the callback's re-render moves the highlight.
        /// </summary>
        private void BuildDockerServerList(RenderTreeBuilder builder)
        {
            foreach (var server in dockerServers)
            {
                if (selectedDockerServer == server)
                {
                    builder.OpenElement(55, "div");
                    builder.AddAttribute(56, "class", "relative bg-dashboard-item-highlight text-dashboard-item-highlight-foreground rounded-md m-1 w-dashboard-icon-width h-[70px]");
                    // Clicking the tile that is already selected assigns the same host again and
                    // changes nothing.
                    builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => { selectedDockerServer = server; }));
                    builder.OpenComponent<FlowList>(58);
                    builder.AddComponentParameter(59, "class", "h-full w-full flex items-center");
                    builder.AddAttribute(60, "ChildContent", (RenderFragment)(nameBuilder =>
                    {
                        nameBuilder.OpenElement(61, "div");
                        nameBuilder.AddAttribute(62, "class", "h-full w-full justify-center items-center");
                        nameBuilder.AddContent(63, server.Name);
                        nameBuilder.CloseElement();
                    }));
                    builder.CloseComponent();

                    // The placeholder is recognised by its Name, not its Id, so the gear is hidden
                    // on the "Offline" tile.
                    if (selectedDockerServer != null && selectedDockerServer.Name != "Offline")
                    {
                        builder.OpenElement(64, "div");
                        builder.AddAttribute(65, "class", "absolute bottom-1 right-1 p-1 cursor-pointer");
                        // Opens ContainerAdvancedDialog for selectedDockerServer, whose choices
                        // feed dockerImage and selectedCpuCore.
                        builder.AddAttribute(66, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Action(OnContainerAdvancedClick)));
                        // Static SVG markup for the gear icon. It is inserted as raw markup and
                        // has no bindings.
                        builder.AddMarkupContent(67, "<svg class=\"h-[20px] w-[20px]\" viewBox=\"0 0 128 128\" fill=\"white\"><path d=\"M64,112.2A48.3,48.3,0,0,0,74.76,111l11.78,10.78a61.91,61.91,0,0,0,16.21-9.37L99.3,96.8a48.13,48.13,0,0,0,10.78-18.63l15.22-4.81a62.58,62.58,0,0,0,0-18.71l-15.22-4.81A48.13,48.13,0,0,0,99.3,31.2l3.45-15.59A61.91,61.91,0,0,0,86.54,6.24L74.76,17a48,48,0,0,0-21.52,0L41.46,6.24a61.91,61.91,0,0,0-16.21,9.37L28.7,31.2A48.13,48.13,0,0,0,17.92,49.83L2.7,54.64a62.57,62.57,0,0,0,0,18.71l15.22,4.81A48.13,48.13,0,0,0,28.7,96.8l-3.45,15.59a61.91,61.91,0,0,0,16.21,9.37L53.24,111A48.3,48.3,0,0,0,64,112.2ZM42,64A22,22,0,1,1,64,86,22,22,0,0,1,42,64Z\"></path>\n                                                    <path d=\"M86.54,123.76a2,2,0,0,1-1.35-.52l-11-10.08a50.2,50.2,0,0,1-20.34,0l-11,10.08a2,2,0,0,1-2.08.39A63.83,63.83,0,0,1,24,113.94a2,2,0,0,1-.7-2l3.22-14.57A50.48,50.48,0,0,1,16.33,79.76L2.1,75.26A2,2,0,0,1,.73,73.66a64.57,64.57,0,0,1,0-19.31A2,2,0,0,1,2.1,52.74l14.23-4.5A50.5,50.5,0,0,1,26.52,30.62L23.3,16a2,2,0,0,1,.7-2A63.83,63.83,0,0,1,40.73,4.38a2,2,0,0,1,2.08.39l11,10.08a50.2,50.2,0,0,1,20.34,0l11-10.08a2,2,0,0,1,2.08-.39A63.83,63.83,0,0,1,104,14.06a2,2,0,0,1,.7,2l-3.22,14.57a50.48,50.48,0,0,1,10.19,17.62l14.23,4.5a2,2,0,0,1,1.38,1.61,64.58,64.58,0,0,1,0,19.31,2,2,0,0,1-1.37,1.61l-14.23,4.5a50.49,50.49,0,0,1-10.19,17.62L104.7,112a2,2,0,0,1-.7,2,63.83,63.83,0,0,1-16.73,9.67A2,2,0,0,1,86.54,123.76ZM27.48,111.59A59.83,59.83,0,0,0,41,119.43l10.85-9.93a2,2,0,0,1,1.79-.47,46.26,46.26,0,0,0,20.63,0,2,2,0,0,1,1.8.47L87,119.43a59.83,59.83,0,0,0,13.56-7.84L97.35,97.23a2,2,0,0,1,.49-1.79,46.4,46.4,0,0,0,10.33-17.86,2,2,0,0,1,1.31-1.32l14-4.43a60.56,60.56,0,0,0,0-15.66l-14-4.43a2,2,0,0,1-1.31-1.32A46.4,46.4,0,0,0,97.84,32.56a2,2,0,0,1-.49-1.79l3.17-14.36A59.83,59.83,0,0,0,87,8.57L76.11,18.5a2,2,0,0,1-1.8.47,46.26,46.26,0,0,0-20.63,0,2,2,0,0,1-1.79-.47L41,8.57a59.83,59.83,0,0,0-13.56,7.84l3.17,14.36a2,2,0,0,1-.49,1.79A46.41,46.41,0,0,0,19.84,50.42a2,2,0,0,1-1.31,1.32l-14,4.43a60.56,60.56,0,0,0,0,15.66l14,4.43a2,2,0,0,1,1.31,1.32A46.42,46.42,0,0,0,30.16,95.44a2,2,0,0,1,.49,1.79ZM64,88A24,24,0,1,1,88,64,24,24,0,0,1,64,88ZM64,44A20,20,0,1,0,84,64,20,20,0,0,0,64,44Z\"></path></svg>");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                else
                {
                    // Unselected tiles share the same click behaviour as the selected one but have
                    // no gear icon.
                    builder.OpenElement(68, "div");
                    builder.AddAttribute(69, "class", "bg-dashboard-item text-white rounded-md m-1 w-dashboard-icon-width h-[70px] justify-center");
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => { selectedDockerServer = server; }));
                    builder.OpenComponent<FlowList>(71);
                    builder.AddComponentParameter(72, "class", "h-full w-full flex items-center");
                    builder.AddAttribute(73, "ChildContent", (RenderFragment)(nameBuilder =>
                    {
                        nameBuilder.OpenElement(74, "div");
                        nameBuilder.AddAttribute(75, "class", "h-full w-full justify-center items-center");
                        nameBuilder.AddContent(76, server.Name);
                        nameBuilder.CloseElement();
                    }));
                    builder.CloseComponent();
                    builder.CloseElement();
                }
            }
        }
    }
}

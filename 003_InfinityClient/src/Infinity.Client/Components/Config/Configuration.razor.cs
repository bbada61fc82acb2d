/*
 * Builds a Blazor settings page by writing its render tree by hand, and carries the server
 * configuration in both directions through it. On initialization, and again each time
 * configService raises Connected, SetProperties fetches the stored config JSON, the effective
 * config and the network interface lists. It flattens the effective config into envOverrideValues
 * and fills the private string and bool fields through the Extract methods. The render methods
 * bind each field to an InputField or ToggleButton whose callbacks write straight back into those
 * fields. Save reads the fields back, checks the interface selection and the renderer channel
 * range, and after the user confirms, serializes them into sectioned JSON that mirrors the
 * sections the Extract methods read, then hands it to configService.SetConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Infinity.Shared;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR.Protocol;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using Infinity.Client.Services;
using Infinity.Client.Components.Buttons;
using Microsoft.JSInterop;
using System.Net.Http;
using System.Text;
using System.Runtime.InteropServices;
using System.Text.Json.Serialization.Metadata;

namespace Infinity.Client.Components.Config
{
    /// <summary>
    /// Page component with no [Parameter] members: everything it shows comes from injected services
    /// and is held in the private fields below until Save writes it out.
    /// </summary>
    public class Configuration : ComponentBase
    {

        #region Properties

        /// <summary>
        /// Used only after a first-time save, to delete the token cookie and to navigate the
        /// browser to the login page.
        /// </summary>
        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Its Authorized flag is cleared after a first-time save, together with the logout and the
        /// cookie removal.
        /// </summary>
        [Inject]
        private CommandPipelineService commandPipelineService { get; set; }

        /// <summary>
        /// Data.IsConfigRequired and Data.IsMigrating decide whether the administrator section is
        /// shown and which branch Save takes. Save also writes the renderer flags and, on first
        /// configuration, replaces Data entirely.
        /// </summary>
        [Inject]
        private DataService dataService { get; set; } = default!;

        /// <summary>
        /// Sends the logout command after a first-time save, and otherwise sends the scene hash
        /// once the config is stored.
        /// </summary>
        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DialogService dialogService { get; set; }

        /// <summary>
        /// Supplies the version text shown at the top. Save clears its selected group, IFB, party
        /// line and device, and switches it to the System tab after a normal save.
        /// </summary>
        [Inject]
        private StateService stateService { get; set; }

        /// <summary>
        /// The only source and sink of configuration here: GetConfig, GetEffectiveConfig and
        /// GetNetworkInterfaces feed SetProperties, SetConfig receives the saved JSON, and the
        /// Connected event triggers a reload.
        /// </summary>
        [Inject]
        private ConfigService configService { get; set; }

        private string currentSection = "";

        /// <summary>
        /// Raw config text as returned by GetConfig. Save overwrites it with the freshly serialized
        /// output before sending it.
        /// </summary>
        private string json { get; set; }

        /// <summary>
        /// Written by InputGroup through IsValidatedChanged and fed back both as InputGroup's
        /// IsValidated parameter and as the Save button's IsEnabled, so the validation rules on the
        /// fields gate the Save button.
        /// </summary>
        private bool allValid { get; set; }

        private bool balanceRenderersIsEnabled { get; set; }

        #region Docker Centralization Properties

        // Centralized Docker configuration fields
        private string DockerDashboardIp { get; set; }
        /// <summary>
        /// Docker ports are kept as strings because they bind to text InputFields. Save parses them
        /// with int.TryParse and, when the text is not an integer, falls back to 18000, 19000 and
        /// 25000 respectively.
        /// </summary>
        private string DockerBaseHttpPort { get; set; }
        private string DockerBaseLwrpPort { get; set; }
        private string DockerBaseRtccPort { get; set; }
        /// <summary>
        /// Starts false, matching SetDefaultValues. Save also copies it into dataService.Data
        /// before the config is sent.
        /// </summary>
        private bool EnableRendererAdverts { get; set; } = false;
        /// <summary>
        /// Starts true, matching SetDefaultValues, and is saved both into dataService.Data and
        /// under the Panels section.
        /// </summary>
        private bool UseBackupRenderers { get; set; } = true;

        // Docker hosts collection
        private ObservableCollection<DockerHost> DockerHosts { get; set; } = new ObservableCollection<DockerHost>();

        #endregion

        /// <summary>
        /// The connection string to the Infinity database
        /// </summary>
        private string ConnectionStringInfinity { get; set; }

        /// <summary>
        /// Log format
        /// Looks something like: {Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}
        /// </summary>
        private string LogFormat { get; set; }

        /// <summary>
        /// Log path
        /// </summary>
        private string LogPath { get; set; }

        /// <summary>
        /// Gets or sets the log level:
        /// Trace = 0,
        /// Debug = 1,
        /// Information = 2,
        /// Warning = 3,
        /// Error = 4,
        /// Critical = 5,
        /// None = 6
        /// </summary>
        private string DefaultLogLevel { get; set; }

        /// <summary>
        /// Gets or sets the log level:
        /// Trace = 0,
        /// Debug = 1,
        /// Information = 2,
        /// Warning = 3,
        /// Error = 4,
        /// Critical = 5,
        /// None = 6
        /// </summary>
        private string AspNetCoreLogLevel { get; set; }

        /// <summary>
        /// Show sources without channel numbers
        /// </summary>
        private bool ShowSourcesWithoutChannelNumbers { get; set; }

        /// <summary>
        /// Show destinations without channel numbers
        /// </summary>
        private bool ShowDestinationsWithoutChannelNumbers { get; set; }

        /// <summary>
        /// Show excluded devices in the route grids
        /// </summary>
        private bool ShowExcludedDevices { get; set; }

        /// <summary>
        /// Network interfaces to use for livewire multicast
        /// </summary>
        private string[] Livewire { get; set; }

        /// <summary>
        /// Network interfaces to use for the API
        /// </summary>
        private string[] Api { get; set; }

        /// <summary>
        /// Whether to ingest livewire advertisements to learn about available devices
        /// </summary>
        private bool IngestLivewireAdverts { get; set; }

        /// <summary>
        /// A Device connection timeout
        /// </summary>
        private string LwrpConnectionTimeout { get; set; }

        /// <summary>
        /// A Device receive response timeout
        /// </summary>
        private string LwrpReceiveTimeout { get; set; }

        /// <summary>
        /// A Device send response timeout
        /// </summary>
        private string LwrpSendTimeout { get; set; }

        /// <summary>
        /// A Device receive send delay
        /// </summary>
        private string LwrpSendDelay { get; set; }

        /// <summary>
        /// A web api call timeout
        /// </summary>
        private string WebApiTimeout { get; set; }

        /// <summary>
        /// The frequency to ping devices in milliseconds (constantly connected to over Lwrp)
        /// </summary>
        private string PingFrequency { get; set; }

        /// <summary>
        /// The amount of time to allow for a ping response in milliseconds (constantly connected to over Lwrp)
        /// </summary>
        private string PingTimeout { get; set; }

        /// <summary>
        /// Only editable in the Administrator section during first configuration. It is saved
        /// twice: as Networking.DefaultUsername and as AdminAccount.Username.
        /// </summary>
        private string NetworkingDefaultUsername { get; set; }

        /// <summary>
        /// Paired with NetworkingDefaultUsername. It is rendered as a password input and is also
        /// written out under AdminAccount.
        /// </summary>
        private string NetworkingDefaultPassword { get; set; }

        /// <summary>
        /// Allowed ip range
        /// </summary>
        private string AllowedIpRange { get; set; }

        /// <summary>
        /// Excluded ip ranges
        /// </summary>
        private string ExcludedIpRange { get; set; }

        /// <summary>
        /// ExtractPanels turns an empty value from the config into null, so a blank username loads
        /// as no value at all.
        /// </summary>
        private string PanelsDefaultUsername { get; set; }

        /// <summary>
        /// Normalized the same way as PanelsDefaultUsername: an empty string from the config
        /// becomes null.
        /// </summary>
        private string PanelsDefaultPassword { get; set; }

        /// <summary>
        /// Milliseconds held as text. The field uses NumberRules, and Save parses it with
        /// int.Parse, falling back to "60000" only when the field is null.
        /// </summary>
        private string IngestPeriod { get; set; }

        /// <summary>
        /// Offset text for the first renderer channel. Save rejects the configuration when the end
        /// value is smaller than this start value.
        /// </summary>
        private string RendererChannelRangeStart { get; set; }

        /// <summary>
        /// Offset text for the last renderer channel. When null, Save writes the fallback 30000.
        /// </summary>
        private string RendererChannelRangeEnd { get; set; }

        private string NodesDefaultUsername { get; set; }

        private string NodesDefaultPassword { get; set; }

        private string ExpansionDefaultUsername { get; set; }

        private string ExpansionDefaultPassword { get; set; }

        /// <summary>
        /// Set only by ParseJsonDocument, to the message of the exception thrown while parsing the
        /// stored config.
        /// </summary>
        private string ErrorText { get; set; }

        private string DatabasePath { get; set; }

        private string TransactionLogPath { get; set; }

        /// <summary>
        /// Kept as a long, but read from a JSON string and written back as a string, so the config
        /// file stores it in quotes.
        /// </summary>
        private long TransactionLogMaxLength { get; set; }

        private string AllowedHosts { get; set; }

        /// <summary>
        /// Filled by GetNetworkInterfaces. Each interface's IsSelected flag is the selection state
        /// that ExtractNetworking sets and Save reads. The field is null until the first load
        /// completes, which the render code checks for.
        /// </summary>
        private NetworkInterface[] LivewireNetworkInterfaces { get; set; }

        /// <summary>
        /// Same role as LivewireNetworkInterfaces, but for the API selection. It is filled by its
        /// own GetNetworkInterfaces call.
        /// </summary>
        private NetworkInterface[] ApiNetworkInterfaces { get; set; }

        #endregion

        #region Rendering

        /// <summary>
        /// The sequence numbers are literal constants because Blazor's diffing matches frames by
        /// sequence number. Reordering them or computing them at run time would make the renderer
        /// rebuild or mismatch elements. The outer div holds an InputGroup that wraps every
        /// setting, followed by a right-aligned Save button.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dashboard-background text-white p-4 mb-10 h-[100px] flex-grow");
            builder.AddMarkupContent(2, "<h1 class=\"text-2xl font-bold mb-4\">Configuration</h1>");

            builder.OpenComponent<InputGroup>(3);
            builder.AddComponentParameter(4, "IsValidated", allValid);
            // Because the callback is created with this component as its receiver, invoking it
            // re-renders this page, so the new allValid reaches both InputGroup and the Save
            // button's IsEnabled.
            builder.AddComponentParameter(5, "IsValidatedChanged", EventCallback.Factory.Create<bool>(this, value => allValid = value));
            // RenderSettings is passed as a method group cast to RenderFragment, so it runs when
            // InputGroup renders its child content, not during this method.
            builder.AddAttribute(6, "ChildContent", (RenderFragment)RenderSettings);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "flex justify-end mt-2");
            builder.OpenComponent<DashboardButton>(9);
            builder.AddComponentParameter(10, "Text", "Save");
            // Save itself only validates and opens the confirmation dialog. The actual write
            // happens in the dialog callback.
            builder.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, Save));
            builder.AddComponentParameter(12, "IsEnabled", allValid);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Numbering restarts at 0 because this fragment is rendered as InputGroup's child content,
        /// not in the sequence space of BuildRenderTree.
        /// </summary>
        private void RenderSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "min-w-dashboard-icon-width w-fit text-dashboard-item-highlight-foreground mb-4");
            builder.AddContent(2, "Current application version: ");
            // A null version renders as empty text rather than being skipped, so the label is
            // always present.
            builder.AddContent(3, stateService.ApplicationVersion ?? "");
            builder.CloseElement();

            // Basic settings
            builder.AddMarkupContent(4, "<h2 class=\"text-l font-bold my-4\">Basic Settings</h2>");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "pl-4");
            builder.AddMarkupContent(7, "<label class=\"block\">AoIP</label>");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "overflow-x-auto");

            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "flex flex-row flex-shrink-0");
            // When the list is null or empty, for example before SetProperties has finished, an
            // empty row is rendered instead.
            if (LivewireNetworkInterfaces != null && LivewireNetworkInterfaces.Any())
            {
                foreach (var nic in LivewireNetworkInterfaces)
                {
                    // Reusing sequence 12 on every iteration is allowed because
                    // RenderNetworkInterface wraps its output in a region. Passing
                    // nic.IsMulticastReady disables the toggle and adds a "No multicast" label for
                    // interfaces that are not multicast ready. C# foreach gives each iteration its
                    // own nic variable, so each lambda flips the interface it was created for.
                    RenderNetworkInterface(builder, 12, nic, () => LivewireButtonClick(nic), nic.IsMulticastReady);
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(13, "<label class=\"block mt-4\">API</label>");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "flex flex-row");
            if (ApiNetworkInterfaces != null && ApiNetworkInterfaces.Any())
            {
                foreach (var nic in ApiNetworkInterfaces)
                {
                    // API toggles pass true for the ready flag, so they are never disabled and
                    // never show the multicast warning.
                    RenderNetworkInterface(builder, 16, nic, () => ApiButtonClick(nic), true);
                }
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();

            // Administrator account, only asked for on first configuration
            if (dataService.Data.IsConfigRequired && !dataService.Data.IsMigrating)
            {
                builder.AddMarkupContent(17, "<h2 class=\"text-l font-bold my-4\">Administrator User Account</h2>");
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "pl-4 my-4");
                // RequiredRules adds NOT_EMPTY to the length rule, so a blank administrator
                // username or password makes InputGroup report the form invalid.
                RenderInputField(builder, 20, "Networking:DefaultUsername", "Default Username", NetworkingDefaultUsername, value => NetworkingDefaultUsername = value, RequiredRules());
                // The trailing "password" argument becomes InputField's InputType. Fields without
                // it omit that parameter and keep InputField's own default.
                RenderInputField(builder, 21, "Networking:DefaultPassword", "Default Password", NetworkingDefaultPassword, value => NetworkingDefaultPassword = value, RequiredRules(), "password");
                builder.CloseElement();
            }

            // Panels
            builder.AddMarkupContent(22, "<h2 class=\"text-l font-bold my-4\">Panels</h2>");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "pl-4 my-4");
            // LengthRules only limits the length, so an empty panel username is accepted here.
            // ExtractPanels later turns an empty loaded value into null.
            RenderInputField(builder, 25, "Panels:DefaultUsername", "Default Username", PanelsDefaultUsername, value => PanelsDefaultUsername = value, LengthRules());
            RenderInputField(builder, 26, "Panels:DefaultPassword", "Default Password", PanelsDefaultPassword, value => PanelsDefaultPassword = value, LengthRules(), "password");
            builder.CloseElement();

            // Nodes
            builder.AddMarkupContent(27, "<h2 class=\"text-l font-bold my-4\">Nodes</h2>");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "pl-4 my-4");
            RenderInputField(builder, 30, "Nodes:DefaultUsername", "Default Username", NodesDefaultUsername, value => NodesDefaultUsername = value, LengthRules());
            RenderInputField(builder, 31, "Nodes:DefaultPassword", "Default Password", NodesDefaultPassword, value => NodesDefaultPassword = value, LengthRules(), "password");
            builder.CloseElement();

            // Expansion panels
            builder.AddMarkupContent(32, "<h2 class=\"text-l font-bold my-4\">Expansion Panels</h2>");
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "pl-4 my-4");
            RenderInputField(builder, 35, "Expansions:DefaultUsername", "Default Username", ExpansionDefaultUsername, value => ExpansionDefaultUsername = value, LengthRules());
            RenderInputField(builder, 36, "Expansions:DefaultPassword", "Default Password", ExpansionDefaultPassword, value => ExpansionDefaultPassword = value, LengthRules(), "password");
            builder.CloseElement();

            // Advanced
            builder.OpenComponent<Collapsible>(37);
            builder.AddComponentParameter(38, "Title", "Advanced");
            builder.AddAttribute(39, "ChildContent", (RenderFragment)RenderAdvancedSettings);
            builder.CloseComponent();

            // Docker
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "my-4");
            // The Docker section is wrapped in an extra div with vertical margin and uses its own
            // Collapsible, independent of the Advanced one.
            builder.OpenComponent<Collapsible>(42);
            builder.AddComponentParameter(43, "Title", "Docker");
            builder.AddAttribute(44, "ChildContent", (RenderFragment)RenderDockerSettings);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Only fields with an input here can be edited. Values such as PingFrequency and
        /// PingTimeout, which are loaded by ExtractNetworking but not rendered, pass through to
        /// Save exactly as loaded.
        /// </summary>
        private void RenderAdvancedSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pl-4");

            builder.AddMarkupContent(2, "<h2 class=\"text-l font-bold my-4\">Networking</h2>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pl-4 my-4");
            // Every timeout uses NumberRules, since Save converts these strings with int.Parse
            // when building the Networking section.
            RenderInputField(builder, 5, "Networking:LwrpConnectionTimeout", "LWRP Connection Timeout (milliseconds)", LwrpConnectionTimeout, value => LwrpConnectionTimeout = value, NumberRules());
            RenderInputField(builder, 6, "Networking:LwrpReceiveTimeout", "LWRP Receive Timeout (milliseconds)", LwrpReceiveTimeout, value => LwrpReceiveTimeout = value, NumberRules());
            RenderInputField(builder, 7, "Networking:LwrpSendTimeout", "LWRP Send Timeout (milliseconds)", LwrpSendTimeout, value => LwrpSendTimeout = value, NumberRules());
            RenderInputField(builder, 8, "Networking:LwrpSendDelay", "LWRP Send Delay (milliseconds)", LwrpSendDelay, value => LwrpSendDelay = value, NumberRules());
            RenderInputField(builder, 9, "Networking:WebApiTimeout", "Web API timeout (milliseconds)", WebApiTimeout, value => WebApiTimeout = value, NumberRules());
            // ExcludedIpRange carries only the IP range rule and no length rule. The label's
            // example shows the accepted forms: single addresses separated by commas and a
            // dash-separated range.
            RenderInputField(builder, 10, "Networking:ExcludedIpRange", "Excluded IP Range (example: 192.168.0.1, 192.168.0.2, 192.168.0.3-192.168.0.10)", ExcludedIpRange, value => ExcludedIpRange = value, IpRangeRules());
            builder.CloseElement();

            builder.AddMarkupContent(11, "<h2 class=\"text-l font-bold my-4\">Panels</h2>");
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "pl-4 my-4");
            RenderInputField(builder, 14, "Panels:IngestPeriod", "Ingest Period (milliseconds)", IngestPeriod, value => IngestPeriod = value, NumberRules());
            // Start and End are validated independently as numbers here. Their relative order is
            // checked only in Save.
            RenderInputField(builder, 15, "Panels:RendererChannelRangeStart", "Livewire Renderer Channel Range Start (offset from 239.192.0.0 IPv4 multicast address base)", RendererChannelRangeStart, value => RendererChannelRangeStart = value, NumberRules());
            RenderInputField(builder, 16, "Panels:RendererChannelRangeEnd", "Livewire Renderer Channel Range End (offset from 239.192.0.0 IPv4 multicast address base)", RendererChannelRangeEnd, value => RendererChannelRangeEnd = value, NumberRules());

            builder.AddMarkupContent(17, "<p>Enable renderer adverts:</p>");
            // Each toggle receives the current field value and a handler that flips that field.
            // The flipped value is what Save reads.
            RenderToggleButton(builder, 18, EnableRendererAdverts, EnableRendererAdvertsButtonClick);

            builder.AddMarkupContent(19, "<p>Show excluded devices:</p>");
            RenderToggleButton(builder, 20, ShowExcludedDevices, ShowExcludedDevicesButtonClick);

            // The markup states that this flag only influences renderers allocated later. Nothing
            // in this component reallocates existing ones.
            builder.AddMarkupContent(21, "<p>\n                        Use backup renderers: Changing this option does not affect existing renderers. Use \"Rebalance renderers\" on the Renderers page to reallocate existing renderers.\n                    </p>");
            RenderToggleButton(builder, 22, UseBackupRenderers, UseBackupRenderersButtonClick);
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// Lays out the Docker base settings, an Add Host button and one bordered block per entry
        /// in DockerHosts.
        /// </summary>
        private void RenderDockerSettings(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "pl-4");

            builder.AddMarkupContent(2, "<h2 class=\"text-l font-bold my-4\">Base Docker Settings</h2>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "pl-4 my-4");
            // DashboardIp has no validation rules, so any text, including empty, is accepted. Save
            // writes an empty string when the field is null.
            RenderInputField(builder, 5, "Networking:Docker:DashboardIp", "Dashboard address to use unicast device advertisement instead of default multicast.", DockerDashboardIp, value => DockerDashboardIp = value);
            // The base HTTP port also seeds new hosts in AddDockerHost and serves as the fallback
            // port for hosts without their own port in Save.
            RenderInputField(builder, 6, "Networking:Docker:BaseHttpPort", "Base HTTP Port", DockerBaseHttpPort, value => DockerBaseHttpPort = value, NumberRules());
            RenderInputField(builder, 7, "Networking:Docker:BaseLwrpPort", "Base LWRP Port", DockerBaseLwrpPort, value => DockerBaseLwrpPort = value, NumberRules());
            RenderInputField(builder, 8, "Networking:Docker:BaseRtccPort", "Base RTCC Port", DockerBaseRtccPort, value => DockerBaseRtccPort = value, NumberRules());
            builder.CloseElement();

            builder.AddMarkupContent(9, "<h2 class=\"text-l font-bold my-4\">Docker Hosts</h2>");
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "pl-4 my-4");
            builder.OpenComponent<DashboardButton>(12);
            builder.AddComponentParameter(13, "class", "btn btn-primary mb-2");
            // AddDockerHost mutates DockerHosts. The EventCallback's receiver then triggers a
            // re-render that draws the new block.
            builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, AddDockerHost));
            builder.AddComponentParameter(15, "Text", "Add Host");
            builder.CloseComponent();

            // Each host gets sequence 16 but its own region inside RenderDockerHost, so the
            // repeated sequence number does not clash.
            foreach (var host in DockerHosts)
            {
                RenderDockerHost(builder, 16, host);
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// The lambdas capture the DockerHost object itself, so edits are written straight into the
        /// instance held by DockerHosts, and Save later reads that instance. The host fields carry
        /// no validation rules. An unparsable port is instead replaced at save time.
        /// </summary>
        private void RenderDockerHost(RenderTreeBuilder builder, int sequence, DockerHost host)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "border p-2 mb-2");
            RenderInputField(builder, 2, "Networking:Docker:Hosts:Name", "Name", host.Name, value => host.Name = value);
            RenderInputField(builder, 3, "Networking:Docker:Hosts:HostUrl", "Host URL", host.HostUrl, value => host.HostUrl = value);
            RenderInputField(builder, 4, "Networking:Docker:Hosts:BaseHttpPort", "Base HTTP Port", host.BaseHttpPort, value => host.BaseHttpPort = value);
            builder.OpenComponent<DashboardButton>(5);
            builder.AddComponentParameter(6, "class", "btn btn-danger mt-2");
            // Removal captures the same host reference, so the matching block disappears on the
            // next render.
            builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, () => RemoveDockerHost(host)));
            builder.AddComponentParameter(8, "Text", "Remove Host");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders one selectable interface: a toggle bound to nic.IsSelected, then the interface
        /// name and its IP address in parentheses. isMulticastReady serves both as the toggle's
        /// enabled flag and as the trigger for the red warning label.
        /// </summary>
        private void RenderNetworkInterface(RenderTreeBuilder builder, int sequence, NetworkInterface nic, Action onClick, bool isMulticastReady)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "flex flex-row p-1 min-w-[250px] flex-shrink-0");
            // The click handler passed in flips nic.IsSelected. The toggle only displays the value
            // it is given.
            RenderToggleButton(builder, 2, nic.IsSelected, onClick, isMulticastReady);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex flex-col");
            if (!isMulticastReady)
            {
                builder.AddMarkupContent(5, "<label class=\"text-red-700\">No multicast</label>");
            }
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, "class", "min-w-[170px] text-left pl-4");
            builder.AddContent(8, nic.Name);
            builder.CloseElement();
            builder.OpenElement(9, "label");
            builder.AddAttribute(10, "class", "min-w-[170px] text-left pl-4");
            builder.AddContent(11, $"({nic.IPAddress})");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// IsEnabled is added only when false, so enabled toggles rely on ToggleButton's own
        /// default for that parameter. The component is wrapped in a region so callers can reuse
        /// one sequence number inside loops.
        /// </summary>
        private void RenderToggleButton(RenderTreeBuilder builder, int sequence, bool value, Action onClick, bool isEnabled = true)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ToggleButton>(0);
            if (!isEnabled)
            {
                builder.AddComponentParameter(1, "IsEnabled", false);
            }
            builder.AddComponentParameter(2, "Value", value);
            // AutoToggle is always passed as true, and the OnClick callback is always wired to the
            // caller's handler.
            builder.AddComponentParameter(3, "AutoToggle", true);
            builder.AddComponentParameter(4, "OnClick", EventCallback.Factory.Create(this, onClick));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// key is the colon-separated config path, in the same form that PopulateOverrideValues
        /// builds, and is used to decorate the label and watermark when the effective config
        /// supplies a non-empty value for it. The optional rule list and input type are added only
        /// when provided.
        /// </summary>
        private void RenderInputField(RenderTreeBuilder builder, int sequence, string key, string label, string value, Action<string> valueChanged, List<(string, string)> validationRules = null, string inputType = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<InputField>(0);
            if (inputType != null)
            {
                builder.AddComponentParameter(1, "InputType", inputType);
            }
            // Example: if the effective config holds "30000" at "Panels:IngestPeriod", the label
            // becomes "Ingest Period (milliseconds) (env)" and the watermark shows "30000".
            builder.AddComponentParameter(2, "Label", GetEnvOverrideText(key, label));
            builder.AddComponentParameter(3, "Watermark", GetEnvOverrideWatermarkValue(key));
            // Omitting the parameter when the list is null leaves InputField with its own default
            // rules instead of passing null explicitly.
            if (validationRules != null)
            {
                builder.AddComponentParameter(4, "ValidationRules", validationRules);
            }
            builder.AddComponentParameter(5, "Value", value);
            // valueChanged writes the new text into the page field or the host property. Because
            // this component is the callback's receiver, the page re-renders afterwards.
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Each call returns a new list, so every field gets its own instance built from the shared
        /// ValidationTemplates tuples.
        /// </summary>
        private static List<(string, string)> LengthRules() => new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250 };

        /// <summary>
        /// Length limit plus NOT_EMPTY. Used only for the administrator credentials.
        /// </summary>
        private static List<(string, string)> RequiredRules() => new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250, ValidationTemplates.NOT_EMPTY };

        /// <summary>
        /// Length limit plus IS_NUMBER. Used for every millisecond, port and channel field that
        /// Save later converts to an int.
        /// </summary>
        private static List<(string, string)> NumberRules() => new List<(string, string)> { ValidationTemplates.LENGTH_LESS_250, ValidationTemplates.IS_NUMBER };

        /// <summary>
        /// Only the IP range template, used for ExcludedIpRange.
        /// </summary>
        private static List<(string, string)> IpRangeRules() => new List<(string, string)> { ValidationTemplates.VALID_IP_RANGE };

        #endregion

        #region Methods

         /// <summary>
         /// Flips the selection that Save reads when it builds the Livewire array from the selected
         /// interfaces' names.
         /// </summary>
         private void LivewireButtonClick(NetworkInterface nic)
         {
            nic.IsSelected = !nic.IsSelected;
         }

        /// <summary>
        /// The flipped value is saved under UserInterface.ShowExcludedDevices.
        /// </summary>
        private void ShowExcludedDevicesButtonClick()
        {
            this.ShowExcludedDevices = !this.ShowExcludedDevices; 
        }

        /// <summary>
        /// Saved under Panels and also copied into dataService.Data when the save is confirmed.
        /// </summary>
        private void EnableRendererAdvertsButtonClick()
        {
            this.EnableRendererAdverts = !this.EnableRendererAdverts; 
        }

        /// <summary>
        /// Saved under Panels and also copied into dataService.Data when the save is confirmed.
        /// </summary>
        private void UseBackupRenderersButtonClick()
        {
            this.UseBackupRenderers = !this.UseBackupRenderers; 
        }

        /// <summary>
        /// Same flip as LivewireButtonClick, applied to an entry of the API interface list.
        /// </summary>
        private void ApiButtonClick(NetworkInterface nic)
        {
            nic.IsSelected = !nic.IsSelected;
        }

        void SourcesWithoutButtonClick()
        {
            this.ShowSourcesWithoutChannelNumbers = !this.ShowSourcesWithoutChannelNumbers;
        }

        void DestinationsWithoutButtonClick()
        {
            this.ShowDestinationsWithoutChannelNumbers = !this.ShowDestinationsWithoutChannelNumbers;
        }

        void IngestAdvertsClick()
        {
            this.IngestLivewireAdverts = !this.IngestLivewireAdverts;
        }


        #endregion

        #region Methods

        /// <summary>
        /// Subscribes before the first load so that a reconnection reloads everything through
        /// SetProperties. Those reloads can run outside the renderer's synchronization context,
        /// which is why SetProperties ends with InvokeAsync.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            configService.Connected += async () => await SetProperties();

            await SetProperties();
        }

        private void OnValidationStatusChanged(bool isValid)
        {
        }


        /// <summary>
        /// Walks the effective config recursively and records each scalar under its colon-joined
        /// path. Example: {"Networking":{"LwrpSendDelay":100}} stores "Networking:LwrpSendDelay" →
        /// "100". Arrays are neither descended into nor stored, so no key is ever produced for an
        /// array or for anything inside one.
        /// </summary>
        private void PopulateOverrideValues(JsonElement element, string parentPath)
        {
            if (element.ValueKind == JsonValueKind.Object)
            {
                foreach (var property in element.EnumerateObject())
                {
                    // The root call passes an empty parentPath, so top-level names are stored
                    // without a leading colon.
                    var path = string.IsNullOrEmpty(parentPath) ? property.Name : $"{parentPath}:{property.Name}";
                    PopulateOverrideValues(property.Value, path);
                }
            }
            else if (element.ValueKind != JsonValueKind.Array)
            {
                // For strings, ToString yields the unquoted content; for numbers, the raw text;
                // for booleans, "True" or "False"; for JSON null, an empty string, which the
                // lookups below then treat as no override. Trim strips any quote characters left
                // at either end.
                envOverrideValues[parentPath] = element.ToString()?.Trim('"') ?? "";
            }
        }

        /// <summary>
        /// Returns null both when the key is absent and when its value is empty, so InputField then
        /// receives a null watermark.
        /// </summary>
        private string GetEnvOverrideWatermarkValue(string key)
        {
            if (envOverrideValues.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Appends " (env)" to the label under the same condition that makes
        /// GetEnvOverrideWatermarkValue return a value, so the label suffix and the watermark
        /// appear together.
        /// </summary>
        private string GetEnvOverrideText(string key, string originalValue)
        {
            if (envOverrideValues.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value))
            {
                return $"{originalValue} (env)";
            }
            return originalValue;
        }

        /// <summary>
        /// Flattened view of the effective config, keyed by colon path. SetProperties clears and
        /// rebuilds it on every load.
        /// </summary>
        private readonly Dictionary<string, string> envOverrideValues = new Dictionary<string, string>();

        private async Task BalanceRenderersClick()
        {
            await apiService.SendCommandAsync(ApiCommandHelpers.Remove(ApiCommandHelpers.Renderer(ApiCommand.Create(), "*")));
            dataService.Data.Renderers.Clear();
            dialogService.ShowMessageBox("Renderers", "Rebalance complete");
        }

        private void SetCurrentSection(string section)
        {
            currentSection = section;
        }



        /// <summary>
        /// Load order matters: the override map and both interface lists are filled before the
        /// stored config is parsed, because ExtractNetworking marks saved interfaces as selected
        /// and the labels read the override map.
        /// </summary>
        private async Task SetProperties()
        {
            this.json = await configService.GetConfig();
            var effectiveConfig = await configService.GetEffectiveConfig();
            var effectiveDocument = JsonDocument.Parse(effectiveConfig);
            // Clearing first ensures that a key missing from the new effective config does not
            // keep its "(env)" label from an earlier load.
            envOverrideValues.Clear();
            PopulateOverrideValues(effectiveDocument.RootElement, "");
            // Both lists come from separate GetNetworkInterfaces calls, and each list's IsSelected
            // flags are set from its own saved name or address array.
            this.LivewireNetworkInterfaces = await configService.GetNetworkInterfaces();
            this.ApiNetworkInterfaces = await configService.GetNetworkInterfaces();

            // Returns null for missing or empty text and for text that fails to parse. In either
            // case, every field is reset by SetDefaultValues instead of being read from the
            // config.
            var jsonDocument = ParseJsonDocument(this.json);
            if (jsonDocument == null)
            {
                this.SetDefaultValues();
                StateHasChanged();
                return;
            }

            // The root is serialized back to text and deserialized into one JsonElement per
            // top-level section, such as "Networking" or "Panels", which the Extract methods then
            // look up by name. A root that is the JSON literal null yields a null dictionary and
            // takes the defaults branch below.
            var jsonDict = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(jsonDocument.RootElement.ToString());

            if (jsonDict == null)
            {
                this.SetDefaultValues();
                StateHasChanged();
                return;
            }

            // Each Extract method only assigns a field when its key is present, so a key missing
            // from the config leaves that field as it was, either from an earlier load or null on
            // the first load. Defaults are applied only in the two fallback branches above.
            this.ExtractConnectionStrings(jsonDict);
            this.ExtractLogging(jsonDict);
            this.ExtractUserInterface(jsonDict);
            this.ExtractNetworking(jsonDict);
            this.ExtractPanels(jsonDict);
            this.ExtractNodes(jsonDict);
            this.ExtractExpansions(jsonDict);
            this.ExtractDatabase(jsonDict);
            this.ExtractAllowedHosts(jsonDict);

            // Marshals the re-render onto the renderer's context, which is needed when this method
            // runs from the Connected handler.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Copies the Docker section into the page fields. Ports are converted to text for the
        /// InputFields, and the host list is rebuilt from the array.
        /// </summary>
        private void ExtractDockerSettings(JsonElement dockerProperty)
        {
            // A JSON null Docker section leaves all Docker fields and the host list unchanged.
            if (dockerProperty.ValueKind == JsonValueKind.Null) return;

            // Extract base Docker configuration
            if (dockerProperty.TryGetProperty("DashboardIp", out var dashboardIp))
                DockerDashboardIp = dashboardIp.GetString();

            // GetInt32 requires a JSON number, so a port stored as a string such as "18000" throws
            // InvalidOperationException instead of being read.
            if (dockerProperty.TryGetProperty("BaseHttpPort", out var baseHttpPort))
                DockerBaseHttpPort = baseHttpPort.GetInt32().ToString();

            if (dockerProperty.TryGetProperty("BaseLwrpPort", out var baseLwrpPort))
                DockerBaseLwrpPort = baseLwrpPort.GetInt32().ToString();

            if (dockerProperty.TryGetProperty("BaseRtccPort", out var baseRtccPort))
                DockerBaseRtccPort = baseRtccPort.GetInt32().ToString();

            // Extract Docker hosts
            if (dockerProperty.TryGetProperty("Hosts", out var hostsElement) && hostsElement.ValueKind == JsonValueKind.Array)
            {
                // Clearing before refilling keeps a reload from duplicating hosts already shown.
                DockerHosts.Clear();
                foreach (var hostElement in hostsElement.EnumerateArray())
                {
                    // Id, lowercase "name" and lowercase "host" are read with GetProperty, which
                    // throws KeyNotFoundException when one is missing. These keys match those that
                    // Save writes. BaseHttpPort is optional and stays null when absent, which
                    // shows an empty field and makes Save fall back to the base port.
                    var host = new DockerHost
                    {
                        Id = hostElement.GetProperty("Id").GetString(),
                        Name = hostElement.GetProperty("name").GetString(),
                        HostUrl = hostElement.GetProperty("host").GetString(),
                        BaseHttpPort = hostElement.TryGetProperty("BaseHttpPort", out var hostHttpPort)
                           ? hostHttpPort.GetInt32().ToString()
                           : null
                    };
                    DockerHosts.Add(host);
                }
            }
        }


        /// <summary>
        /// Detached copy of the Docker element from the most recent ExtractNetworking call,
        /// produced with Clone so it does not depend on the lifetime of the document it came from.
        /// </summary>
        private JsonElement? dockerSettings;

        /// <summary>
        /// New hosts get a fresh GUID Id and inherit the current base port text. For example, with
        /// DockerBaseHttpPort set to "18000", the new block starts with 18000 in its port field.
        /// </summary>
        private void AddDockerHost()
        {
            DockerHosts.Add(new DockerHost { Id = Guid.NewGuid().ToString(), Name = "", HostUrl = "", BaseHttpPort = DockerBaseHttpPort });
        }

        /// <summary>
        /// Removes by reference, so only the exact instance captured by that host's Remove button
        /// is taken out.
        /// </summary>
        private void RemoveDockerHost(DockerHost host)
        {
            DockerHosts.Remove(host);
        }
        /// <summary>
        /// An empty or null input returns null without touching ErrorText. A parse failure returns
        /// null after storing the exception message in ErrorText.
        /// </summary>
        private JsonDocument ParseJsonDocument(string json)
        {
            try
            {
                return string.IsNullOrEmpty(json) ? null : JsonDocument.Parse(json);
            }
            catch (Exception ex)
            {
                ErrorText = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Reads the Networking section: interface selections, Docker settings, timeouts and
        /// credentials. Like the other Extract methods, it leaves a field unchanged when its key is
        /// absent.
        /// </summary>
        private void ExtractNetworking(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Networking";

            // Unlike the other Extract methods, this one also tolerates a null dictionary.
            if (jsonDict == null || !jsonDict.ContainsKey(key)) return;

            var innerJson = jsonDict[key];

            // Load selections
            if (innerJson.TryGetProperty("Livewire", out var livewiresJsons))
                Livewire = livewiresJsons.EnumerateArray().Select(x => x.GetString()).OfType<string>().ToArray();

            // A saved entry matches an interface by name, ignoring case, or by an exact IPAddress
            // string. So a saved "ETH0" selects an interface named "eth0". Save always writes
            // names, so addresses only match entries written by something else.
            if (Livewire != null && LivewireNetworkInterfaces != null)
            {
                foreach (var intf in LivewireNetworkInterfaces)
                {
                    if (Livewire.Contains(intf.Name, StringComparer.OrdinalIgnoreCase) ||
                        Livewire.Contains(intf.IPAddress))
                    {
                        // Selections are only switched on here. An interface that is already
                        // selected and not listed in the config keeps its flag.
                        intf.IsSelected = true;
                    }
                }
            }

            // Same handling as Livewire, applied to the API interface list.
            if (innerJson.TryGetProperty("Api", out var apisJsons))
                Api = apisJsons.EnumerateArray().Select(x => x.GetString()).OfType<string>().ToArray();

            if (Api != null && ApiNetworkInterfaces != null)
            {
                foreach (var intf in ApiNetworkInterfaces)
                {
                    if (Api.Contains(intf.Name, StringComparer.OrdinalIgnoreCase) ||
                        Api.Contains(intf.IPAddress))
                    {
                        intf.IsSelected = true;
                    }
                }
            }

            // Extract Docker settings - note the capital D
            var networkingJson = innerJson.GetRawText();
            // Only a present Docker property is read. A config without one keeps the Docker fields
            // from SetDefaultValues or from the previous load.
            if (innerJson.TryGetProperty("Docker", out var dockerProperty))
            {
                // Store the entire Docker configuration
                dockerSettings = dockerProperty.Clone();

                // Extract Docker settings if it exists
                if (dockerSettings != null)
                {
                    // Delegates to ExtractDockerSettings, which handles a JSON null value by
                    // returning early.
                    ExtractDockerSettings(dockerSettings.Value);
                }
            }

            // Load other settings
            if (innerJson.TryGetProperty("IngestLivewireAdverts", out var ingestLivewireAdverts))
                IngestLivewireAdverts = ingestLivewireAdverts.GetBoolean();

            // Only JSON numbers are read, and other kinds leave the field unchanged. GetInt32
            // still throws for fractional numbers or numbers beyond Int32, such as 5000.5.
            if (innerJson.TryGetProperty("LwrpConnectionTimeout", out var lwrpConnectionTimeout) &&
     lwrpConnectionTimeout.ValueKind == JsonValueKind.Number)
            {
                var value = lwrpConnectionTimeout.GetInt32();
                LwrpConnectionTimeout = value.ToString() ?? "";
            }

            if (innerJson.TryGetProperty("LwrpReceiveTimeout", out var lwrpReceiveTimeout) &&
                lwrpReceiveTimeout.ValueKind == JsonValueKind.Number)
            {
                var value = lwrpReceiveTimeout.GetInt32();
                LwrpReceiveTimeout = value.ToString() ?? "";
            }

            if (innerJson.TryGetProperty("LwrpSendTimeout", out var lwrpSendTimeout) &&
                lwrpSendTimeout.ValueKind == JsonValueKind.Number)
            {
                var value = lwrpSendTimeout.GetInt32();
                LwrpSendTimeout = value.ToString() ?? "";
            }

            if (innerJson.TryGetProperty("WebApiTimeout", out var webApiTimeout) &&
                webApiTimeout.ValueKind == JsonValueKind.Number)
            {
                var value = webApiTimeout.GetInt32();
                WebApiTimeout = value.ToString() ?? "";
            }

            if (innerJson.TryGetProperty("LwrpSendDelay", out var lwrpSendDelay) &&
                lwrpSendDelay.ValueKind == JsonValueKind.Number)
            {
                var value = lwrpSendDelay.GetInt32();
                LwrpSendDelay = value.ToString() ?? "";
            }

            // PingFrequency and PingTimeout are loaded the same way, but they have no input
            // fields, so Save writes back the loaded text, or 5000 when nothing was loaded.
            if (innerJson.TryGetProperty("PingFrequency", out var pingFrequency) &&
                pingFrequency.ValueKind == JsonValueKind.Number)
            {
                var value = pingFrequency.GetInt32();
                PingFrequency = value.ToString() ?? "";
            }

            if (innerJson.TryGetProperty("PingTimeout", out var pingTimeout) &&
                pingTimeout.ValueKind == JsonValueKind.Number)
            {
                var value = pingTimeout.GetInt32();
                PingTimeout = value.ToString() ?? "";
            }

            // These are the administrator credentials shown in the first-configuration section.
            // Save also mirrors them into AdminAccount.
            if (innerJson.TryGetProperty("DefaultUsername", out var networkingDefaultUsername))
                NetworkingDefaultUsername = networkingDefaultUsername.GetString();

            if (innerJson.TryGetProperty("DefaultPassword", out var networkingDefaultPassword))
                NetworkingDefaultPassword = networkingDefaultPassword.GetString();

            if (innerJson.TryGetProperty("AllowedIpRange", out var allowedIpRange))
                AllowedIpRange = allowedIpRange.GetString();

            // GetString throws when the value is neither a JSON string nor null, for example a
            // number.
            if (innerJson.TryGetProperty("ExcludedIpRange", out var excludedIpRange))
                ExcludedIpRange = excludedIpRange.GetString();
        }

        /// <summary>
        /// Reads only ConnectionStrings.Infinity. The connection string has no input field and is
        /// written back by Save unchanged.
        /// </summary>
        private void ExtractConnectionStrings(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "ConnectionStrings";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("Infinity", out var connectionStringInfinity))
                    ConnectionStringInfinity = connectionStringInfinity.GetString();

            }
        }

        /// <summary>
        /// Reads three nested objects. The "Microsoft_AspNetCore" key, with an underscore, matches
        /// the anonymous property name that Save serializes.
        /// </summary>
        private void ExtractLogging(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Logging";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("LogFormatting", out var logFormatting))
                {
                    if (logFormatting.TryGetProperty("LogFormat", out var logFormat))
                        LogFormat = logFormat.GetString();
                }

                if (innerJson.TryGetProperty("LogFiles", out var logFilesConfig))
                {
                    if (logFilesConfig.TryGetProperty("Path", out var logPathValue))
                        LogPath = logPathValue.GetString();
                }

                if (innerJson.TryGetProperty("LogLevel", out var logLevelElement))
                {
                    if (logLevelElement.TryGetProperty("Default", out var defaultLogLevelElement))
                        DefaultLogLevel = defaultLogLevelElement.GetString();

                    // DefaultLogLevel and AspNetCoreLogLevel are stored as strings, so a numeric
                    // level in the JSON would make GetString throw.
                    if (logLevelElement.TryGetProperty("Microsoft_AspNetCore", out var aspnetElement))
                        AspNetCoreLogLevel = aspnetElement.GetString();
                }
            }
        }

        /// <summary>
        /// Reads three boolean flags, each with GetBoolean, which throws on any JSON kind other
        /// than true or false.
        /// </summary>
        private void ExtractUserInterface(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "UserInterface";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("ShowSourcesWithoutChannelNumbers", out var showSourcesWitoutChannelNumbers))
                    ShowSourcesWithoutChannelNumbers = showSourcesWitoutChannelNumbers.GetBoolean();

                if (innerJson.TryGetProperty("ShowDestinationsWithoutChannelNumbers", out var showDestinationsWithoutChannelNumbers))
                    ShowDestinationsWithoutChannelNumbers = showDestinationsWithoutChannelNumbers.GetBoolean();

                if (innerJson.TryGetProperty("ShowExcludedDevices", out var showExcludedDevices))
                    this.ShowExcludedDevices = showExcludedDevices.GetBoolean();
            }
        }

        /// <summary>
        /// Reads the Panels section: credentials, renderer flags, the ingest period and the
        /// renderer channel range.
        /// </summary>
        private void ExtractPanels(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Panels";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("DefaultUsername", out var defaultUsernameProp))
                    PanelsDefaultUsername = defaultUsernameProp.GetString();

                // Normalization runs even when the key is absent, so an empty value left from an
                // earlier load also becomes null. Example: "DefaultUsername": "" loads as null,
                // and Save then writes JSON null.
                PanelsDefaultUsername = string.IsNullOrEmpty(PanelsDefaultUsername) ? null : PanelsDefaultUsername;

                if (innerJson.TryGetProperty("DefaultPassword", out var defaultPasswordProp))
                    PanelsDefaultPassword = defaultPasswordProp.GetString();

                if (innerJson.TryGetProperty("EnableRendererAdverts", out var enableRendererAdvertsProp))
                    this.EnableRendererAdverts = enableRendererAdvertsProp.GetBoolean();

                if (innerJson.TryGetProperty("UseBackupRenderers", out var useBackupRenderersProp))
                    this.UseBackupRenderers = useBackupRenderersProp.GetBoolean();


                // Same normalization for the password, applied after the renderer flags are read.
                // The order between these steps does not affect the result.
                PanelsDefaultPassword = string.IsNullOrEmpty(PanelsDefaultPassword) ? null : PanelsDefaultPassword;

                // Same number guard as the networking timeouts: non-number values are ignored, and
                // non-integer numbers make GetInt32 throw.
                if (innerJson.TryGetProperty("IngestPeriod", out var ingestPeriodProp) &&
               ingestPeriodProp.ValueKind == JsonValueKind.Number)
                {
                    var value = ingestPeriodProp.GetInt32();
                    IngestPeriod = value.ToString() ?? "";
                }

                // The range is a nested object with Start and End. Each bound is read only if it
                // is a JSON number, so a bound stored in any other form keeps its previous value.
                if (innerJson.TryGetProperty("RendererChannelRange", out var rendererChannelRange))
                {
                    if (rendererChannelRange.TryGetProperty("Start", out var rendererChannelStart) &&
                        rendererChannelStart.ValueKind == JsonValueKind.Number)
                    {
                        var value = rendererChannelStart.GetInt32();
                        RendererChannelRangeStart = value.ToString() ?? "";
                    }

                    if (rendererChannelRange.TryGetProperty("End", out var rendererChannelEnd) &&
                        rendererChannelEnd.ValueKind == JsonValueKind.Number)
                    {
                        var value = rendererChannelEnd.GetInt32();
                        RendererChannelRangeEnd = value.ToString() ?? "";
                    }
                }
            }
        }

        /// <summary>
        /// Reads the Nodes section's credentials as plain strings, without normalizing empty
        /// values.
        /// </summary>
        private void ExtractNodes(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Nodes";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("DefaultUsername", out var defaultUsernameProp))
                    NodesDefaultUsername = defaultUsernameProp.GetString();

                if (innerJson.TryGetProperty("DefaultPassword", out var defaultPasswordProp))
                    NodesDefaultPassword = defaultPasswordProp.GetString();
            }
        }

        /// <summary>
        /// Same shape as ExtractNodes, but for the Expansions section.
        /// </summary>
        private void ExtractExpansions(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Expansions";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("DefaultUsername", out var defaultUsernameProp))
                    ExpansionDefaultUsername = defaultUsernameProp.GetString();

                if (innerJson.TryGetProperty("DefaultPassword", out var defaultPasswordProp))
                    ExpansionDefaultPassword = defaultPasswordProp.GetString();
            }
        }

        /// <summary>
        /// Reads the database paths and the transaction log size limit.
        /// </summary>
        private void ExtractDatabase(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "Database";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                if (innerJson.TryGetProperty("Path", out var databasePath))
                    DatabasePath = databasePath.GetString();

                if (innerJson.TryGetProperty("TransactionLogPath", out var transactionLogPath))
                    TransactionLogPath = transactionLogPath.GetString();

                // The size limit is read only when it is a JSON string, matching the string form
                // Save writes. long.Parse throws FormatException for text that is not an integer.
                // Example: "10000000" loads as 10000000, while an empty string is skipped and
                // leaves the current value.
                if (innerJson.TryGetProperty("TransactionLogMaxLength", out var transactionLogMaxLength) &&
                    transactionLogMaxLength.ValueKind == JsonValueKind.String)
                {
                    var transactionLogMaxLengthValue = transactionLogMaxLength.GetString();
                    if (!string.IsNullOrEmpty(transactionLogMaxLengthValue))
                    {
                        TransactionLogMaxLength = long.Parse(transactionLogMaxLengthValue);
                    }
                }
            }
        }

        /// <summary>
        /// AllowedHosts is a top-level scalar, not an object, so the section element itself is read
        /// with GetString. That throws when the value is not a string or null.
        /// </summary>
        private void ExtractAllowedHosts(Dictionary<string, JsonElement> jsonDict)
        {
            const string key = "AllowedHosts";

            if (jsonDict.ContainsKey(key))
            {
                var innerJson = jsonDict[key];

                var allowedHosts = innerJson;

                AllowedHosts = allowedHosts.GetString();
            }
        }

        /// <summary>
        /// Runs only when the stored config is missing, unparsable or a JSON null root. Assigning a
        /// new ObservableCollection drops any existing hosts, and the interface lists and their
        /// selections are left as they are.
        /// </summary>
        private void SetDefaultValues()
        {
            // Initialize Docker configuration
            DockerDashboardIp = "";
            DockerBaseHttpPort = "18000";
            DockerBaseLwrpPort = "19000";
            DockerBaseRtccPort = "25000";
            DockerHosts = new ObservableCollection<DockerHost>();

            ConnectionStringInfinity = "";
            LogFormat = "{Timestamp:HH:mm:ss.fff} [{Level:u3}] {Message:lj}{NewLine}{Exception}";
            LogPath = "log.log";
            DefaultLogLevel = "Warning";
            AspNetCoreLogLevel = "Warning";
            ShowSourcesWithoutChannelNumbers = true;
            ShowDestinationsWithoutChannelNumbers = true;
            IngestLivewireAdverts = true;
            LwrpConnectionTimeout = "5000";
            LwrpReceiveTimeout = "5000";
            LwrpSendTimeout = "5000";
            LwrpSendDelay = "100";
            PingFrequency = "5000";
            PingTimeout = "5000";
            NetworkingDefaultUsername = "admin";
            NetworkingDefaultPassword = "";
            AllowedIpRange = "";
            WebApiTimeout = "3000";
            ExcludedIpRange = "";
            PanelsDefaultUsername = "user";
            PanelsDefaultPassword = "";
            IngestPeriod = "60000";
            RendererChannelRangeStart = "29000";
            RendererChannelRangeEnd = "30000";
            NodesDefaultUsername = "user";
            NodesDefaultPassword = "";
            ExpansionDefaultUsername = "user";
            ExpansionDefaultPassword = "";
            DatabasePath = "db.dat";
            TransactionLogPath = "transactions.log";
            TransactionLogMaxLength = 10000000;
            AllowedHosts = "*";
            ShowExcludedDevices = false;
            EnableRendererAdverts = false;
            UseBackupRenderers = true;
        }

        /// <summary>
        /// Validation happens before the confirmation dialog. Any failed check shows a message box
        /// and returns without saving. The Docker dictionary is built first, from the current field
        /// values, and the dialog callback captures it.
        /// </summary>
        private void Save()
        {

            // The saved arrays hold interface names only, never addresses. A null interface list
            // leaves the array null, which the check below rejects.
            Livewire = LivewireNetworkInterfaces?.Where(x => x.IsSelected).Select(x => x.Name).ToArray();
            Api = ApiNetworkInterfaces?.Where(x => x.IsSelected).Select(x => x.Name).ToArray();

            // Create Docker configuration for centralized settings
            var dockerSettings = new Dictionary<string, object>
            {
                ["DashboardIp"] = DockerDashboardIp ?? string.Empty,
                ["BaseHttpPort"] = int.TryParse(DockerBaseHttpPort, out int httpPort) ? httpPort : 18000,
                ["BaseLwrpPort"] = int.TryParse(DockerBaseLwrpPort, out int lwrpPort) ? lwrpPort : 19000,
                ["BaseRtccPort"] = int.TryParse(DockerBaseRtccPort, out int rtccPort) ? rtccPort : 25000,
                ["Hosts"] = DockerHosts?.Select(h => new Dictionary<string, object>
                {
                    ["Id"] = h?.Id ?? string.Empty,
                    ["name"] = h?.Name ?? string.Empty,
                    ["host"] = h?.HostUrl ?? string.Empty,
                    ["BaseHttpPort"] = int.TryParse(h?.BaseHttpPort, out int hostPort) ? hostPort :
                                      int.TryParse(DockerBaseHttpPort, out int basePort) ? basePort : 18000
                }).ToList() ?? new List<Dictionary<string, object>>()
            };

            // At least one AoIP and one API interface must be selected, in that order of checking.
            // So, with neither selected, only the AoIP message is shown.
            if (Livewire == null || Livewire.Length == 0)
            {
                dialogService.ShowMessageBox("Configuration", "You must select at least one Aoip interface.");
                return;
            }

            if (Api == null || Api.Length == 0)
            {
                dialogService.ShowMessageBox("Configuration", "You must select at least one Api interface.");
                return;
            }

            // The range is compared only when both fields have text. Example: Start "30000" with
            // End "29000" is rejected, while equal values pass because only end < start fails.
            // int.Parse throws FormatException on non-numeric text, which the NumberRules on these
            // fields report to InputGroup as invalid input.
            if (!string.IsNullOrEmpty(RendererChannelRangeStart) && !string.IsNullOrEmpty(RendererChannelRangeEnd))
            {
                var range1 = int.Parse(RendererChannelRangeStart);
                var range2 = int.Parse(RendererChannelRangeEnd);

                if (range2 < range1)
                {
                    dialogService.ShowMessageBox("Configuration", "Renderer channel end must be greater than renderer channel start.");
                    return;
                }
            }

            // Everything below runs only after the user confirms, inside an async callback, so the
            // checks above and this work happen in separate steps.
            dialogService.ShowAreYouSure("Are you sure you want to save these values?", async () =>
            {

                // Clearing these selections before the config changes means no view keeps pointing
                // at a group, IFB, party line or device chosen under the old settings.
                this.stateService.SelectedGroup = null;
                this.stateService.SelectedIfb = null;
                this.stateService.SelectedPartyLine = null;
                this.stateService.SelectedDevice = null;

                dialogService.CloseTopDialog();

                var dataConfiguration = new Dictionary<string, object>();
                // The renderer flags are pushed into the shared data immediately, before the
                // config is sent to the server.
                this.dataService.Data.EnableRendererAdverts = this.EnableRendererAdverts;
                this.dataService.Data.UseBackupRenderers = this.UseBackupRenderers;

                // Create the configuration object before serialization
                dataConfiguration["ConnectionStrings"] = new
                {
                    Infinity = ConnectionStringInfinity

                };

                // Only the AspNetCore log level is written under LogLevel. A null LogPath is
                // written as an empty string.
                dataConfiguration["Logging"] = new
                {
                    LogFormatting = new
                    {
                        LogFormat = LogFormat
                    },
                    LogFiles = new
                    {
                        Path = LogPath ?? ""
                    },
                    LogLevel = new
                    {
                        Microsoft_AspNetCore = AspNetCoreLogLevel
                    }
                };

                dataConfiguration["UserInterface"] = new
                {
                    ShowSourcesWithoutChannelNumbers = ShowSourcesWithoutChannelNumbers,
                    ShowDestinationsWithoutChannelNumbers = ShowDestinationsWithoutChannelNumbers,
                    ShowExcludedDevices = this.ShowExcludedDevices
                };


                // The ?? fallbacks apply only to null fields, for example a null LwrpSendDelay
                // becomes 100. An empty or non-numeric string makes int.Parse throw
                // FormatException. The Docker value is the dictionary built at the start of Save,
                // with its port fallbacks already applied.
                dataConfiguration["Networking"] = new
                {
                    Docker = dockerSettings,
                    Livewire = Livewire,
                    Api = Api,
                    IngestLivewireAdverts = IngestLivewireAdverts,
                    LwrpConnectionTimeout = int.Parse(LwrpConnectionTimeout ?? "5000"),
                    LwrpReceiveTimeout = int.Parse(LwrpReceiveTimeout ?? "5000"),
                    LwrpSendTimeout = int.Parse(LwrpSendTimeout ?? "5000"),
                    LwrpSendDelay = int.Parse(LwrpSendDelay ?? "100"),
                    PingFrequency = int.Parse(PingFrequency ?? "5000"),
                    PingTimeout = int.Parse(PingTimeout ?? "5000"),
                    DefaultUsername = NetworkingDefaultUsername,
                    DefaultPassword = NetworkingDefaultPassword,
                    AllowedIpRange = AllowedIpRange,
                    ExcludedIpRange = ExcludedIpRange,
                    WebApiTimeout = int.Parse(WebApiTimeout ?? "3000")
                };

                // The channel range is written as a nested Start and End object, matching what
                // ExtractPanels reads. Null credentials serialize as JSON null.
                dataConfiguration["Panels"] = new
                {
                    DefaultUsername = PanelsDefaultUsername,
                    DefaultPassword = PanelsDefaultPassword,
                    IngestPeriod = int.Parse(IngestPeriod ?? "60000"),
                    EnableRendererAdverts = EnableRendererAdverts,
                    UseBackupRenderers = UseBackupRenderers,
                    RendererChannelRange = new
                    {
                        Start = int.Parse(RendererChannelRangeStart ?? "29000"),
                        End = int.Parse(RendererChannelRangeEnd ?? "30000")
                    }
                };

                // The Nodes credentials are written as they are, with no fallback, so null values
                // become JSON null.
                dataConfiguration["Nodes"] = new
                {
                    DefaultUsername = NodesDefaultUsername,
                    DefaultPassword = NodesDefaultPassword
                };

                dataConfiguration["Expansions"] = new
                {
                    DefaultUsername = ExpansionDefaultUsername,
                    DefaultPassword = ExpansionDefaultPassword
                };

                // The size limit is written as a string to match ExtractDatabase, which only
                // accepts the string form.
                dataConfiguration["Database"] = new
                {
                    Path = DatabasePath ?? "",
                    TransactionLogPath = TransactionLogPath ?? "",
                    TransactionLogMaxLength = TransactionLogMaxLength.ToString()
                };

                dataConfiguration["AllowedHosts"] = AllowedHosts ?? "";

                // Repeats the networking credentials as a separate AdminAccount section, with null
                // replaced by an empty string.
                dataConfiguration["AdminAccount"] = new
                {
                    Username = NetworkingDefaultUsername ?? "",
                    Password = NetworkingDefaultPassword ?? ""
                };

                // Serialize the configuration
                var serializationOptions = new JsonSerializerOptions
                {
                    WriteIndented = true,
                };
                // With no naming policy set, the anonymous and dictionary member names serialize
                // exactly as written, including the mixed-case host keys "name" and "host" and
                // "Microsoft_AspNetCore".
                json = JsonSerializer.Serialize(dataConfiguration, serializationOptions);

                if (!string.IsNullOrWhiteSpace(json))
                {
                    // The config is sent only when serialization produced non-blank text.
                    await configService.SetConfig(json);

                    // After first configuration, the session is torn down. The shared data is
                    // replaced, the user is cleared and logged out, the pipeline is marked
                    // unauthorized, the token cookie is deleted, and the browser opens ./login in
                    // the same window.
                    var firstTime = dataService.Data.IsConfigRequired;
                    if (firstTime)
                    {
                        dataService.Data.IsConfigRequired = false;

                        dataService.Data = new();
                        apiService.CurrentUser = null;
                        await apiService.SendCommandAsync(ApiCommandHelpers.Logout(ApiCommandHelpers.Security(ApiCommand.Create())));
                        var externalUrl = $"./login";
                        commandPipelineService.Authorized = false;
                        // The cookie is removed through the cookieInterop JavaScript helper, and
                        // the navigation then calls window.open with "_self" so the page itself is
                        // replaced.
                        await JSRuntime.InvokeVoidAsync("cookieInterop.deleteCookie", "Infinity.Dashboard.jwtToken");
                        await JSRuntime.InvokeVoidAsync("open", externalUrl, "_self");

                    }
                    else
                    {
                        // On later saves, the session stays. The hash for the selected scene is
                        // sent, with a null Id when no scene is selected, the System tab is shown,
                        // and a confirmation message appears.
                        await apiService.SendHash(this.stateService.SelectedScene?.Id);
                        this.stateService.CurrentApplicationTab = ApplicationTabs.System;
                        dialogService.ShowMessageBox("Config", "Configuration saved.");
                    }
                }
            });
        }
        #endregion
    }
}

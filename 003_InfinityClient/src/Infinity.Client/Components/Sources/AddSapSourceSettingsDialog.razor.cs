/*
 * Renders the SAP tab of the add-input dialog: a name field bound to the shared Data source and,
 * when DataService holds any SAP sources, a searchable list of them. The list is rebuilt on every
 * render from dataService.Data.SapSources, filtered by SearchCriteria and sorted by name. Clicking
 * an entry stores it as SelectedItem, copies its name into Data.Name and reports it through
 * SelectedItemChanged so the parent keeps it. The component subscribes to DataService.StateChange
 * when initialized and unsubscribes when disposed.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;

namespace Infinity.Client.Components.Sources
{
    public class AddSapSourceSettingsDialog : ComponentBase, IDisposable
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "flex flex-grid w-full h-full p-3");
            if (((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).Data != null)
            {
                __builder.OpenElement(2, "div");
                __builder.AddAttribute(3, "class", "flex flex-col gap-1 w-full");
                __builder.OpenElement(4, "div");
                __builder.AddAttribute(5, "class", "flex flex-row");
                __builder.OpenElement(6, "label");
                __builder.AddAttribute(7, "class", "min-w-[180px] text-right pr-4");
                __builder.AddAttribute(8, "for", "name");
                __builder.AddContent(9, ((global::Microsoft.Extensions.Localization.IStringLocalizer)this.localizer)[global::Infinity.Client.ResourceFiles.Resource.name]);
                __builder.CloseElement();
                __builder.AddMarkupContent(10, "\n                ");
                __builder.OpenElement(11, "input");
                __builder.AddAttribute(12, "type", "text");
                __builder.AddAttribute(13, "class", "w-full text-dashboard-input");
                __builder.AddAttribute(14, "id", "name");
                __builder.AddAttribute(15, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).Data.Name, null));
                // Unlike the Manual tab, this name field binds on input, so Data.Name changes with
                // each keystroke. Both tabs edit one Data object, so the other tab shows the new
                // name when it renders.
                __builder.AddAttribute(16, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).Data.Name = __value, ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).Data.Name, null));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.CloseElement();
                // The search box and the list appear only when SapSources is non-null and has at
                // least one entry.
                if (((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).dataService.Data.SapSources != null && System.Linq.Enumerable.Any(((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).dataService.Data.SapSources))
                {
                    // A non-empty search keeps sources whose lowercased name contains the
                    // lowercased criteria, treating a null name as empty. For example, 'cam'
                    // matches 'Studio Camera 2'. A null or empty criteria keeps every source, and
                    // either way the result is ordered by Name.
                    var sourceList = ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SearchCriteria?.Length > 0
                        ? ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).dataService.Data.SapSources.Where(x => (x.Name ?? "").ToLower().Contains(((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SearchCriteria.ToLower())).OrderBy(x => x.Name).ToList()
                        : ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).dataService.Data.SapSources.OrderBy(x => x.Name).ToList();
                    var count = sourceList?.Count;
                    __builder.OpenElement(17, "div");
                    __builder.AddAttribute(18, "class", "flex flex-row");
                    __builder.AddMarkupContent(19, "<label class=\"min-w-[180px] text-right pr-4\" for=\"selectname\">Select SAP source</label>\n                    ");
                    __builder.OpenElement(20, "input");
                    __builder.AddAttribute(21, "class", "bg-dashboard-search-background w-[200px]");
                    __builder.AddAttribute(22, "placeholder", ((global::Microsoft.Extensions.Localization.IStringLocalizer)this.localizer)[global::Infinity.Client.ResourceFiles.Resource.search]);
                    __builder.AddAttribute(23, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SearchCriteria, null));
                    // This writes SearchCriteria on each keystroke, and the re-render that follows
                    // filters the list again.
                    __builder.AddAttribute(24, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SearchCriteria = __value, ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SearchCriteria, null));
                    __builder.SetUpdatesAttributeName("value");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(25, "\n                ");
                    __builder.OpenElement(26, "div");
                    __builder.AddAttribute(27, "class", "flex flex-row");
                    __builder.OpenComponent<FlowList>(28);
                    __builder.AddAttribute(29, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                        if (sourceList != null)
                        {
                            // Every entry reuses sequence numbers 30 to 34 with no key, so the
                            // renderer matches entries by position. After the filter changes,
                            // existing DtoVisualizer instances receive different sources.
                            foreach (var sapSource in sourceList)
                            {
                                __builder2.OpenElement(30, "div");
                                // The lambda captures this iteration's sapSource, so each entry's
                                // click passes its own source to OnClick.
                                __builder2.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, new Action<MouseEventArgs>((e) => ((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).OnClick(sapSource))));
                                __builder2.OpenComponent<global::Infinity.Client.Components.DtoVisualizer>(32);
                                __builder2.AddComponentParameter(33, "Data", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Infinity.Shared.Dtos.IDataObject>(sapSource));
                                // The highlight uses reference equality. An entry shows as
                                // selected only while the list holds the same instance that was
                                // clicked.
                                __builder2.AddComponentParameter(34, "IsSelected", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(((global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog)this).SelectedItem == sapSource));
                                __builder2.CloseComponent();
                                __builder2.CloseElement();
                            }
                        }
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        #pragma warning restore 1998

        [Parameter] public Shared.Dtos.Source? Data { get; set; }

        [Parameter] public IDataObject? SelectedItem { get; set; }

        [Parameter] public EventCallback<IDataObject> SelectedItemChanged { get; set; }

        private string? SearchCriteria { get; set; }

        protected override void OnInitialized()
        {
            // Subscribing lets DataService changes, such as a new SAP list, redraw this component
            // even without an event of its own.
            dataService.StateChange += StateHasChanged;
        }

        void IDisposable.Dispose()
        {
            // This removes the handler added in OnInitialized, so the service stops holding and
            // calling this component once it is disposed.
            dataService.StateChange -= StateHasChanged;
        }

        private void OnClick(IDataObject selectedSource)
        {
            // Clicks on entries that are not SapSource are ignored, and nothing happens while Data
            // is null.
            if (selectedSource is Shared.Dtos.SapSource sapSource && Data != null)
            {
                SelectedItem = selectedSource;
                // This replaces any name already typed into Data.Name with the SAP source's name.
                // The user can still edit it afterwards in the name field.
                Data.Name = sapSource.Name;
                // Through its binding, the parent stores this value in its SelectedSapSource,
                // which decides how AddSourceDialog sends the new source.
                SelectedItemChanged.InvokeAsync(SelectedItem);
            }
        }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private DataService dataService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<Resource> localizer { get; set; } = null!;
    }
}

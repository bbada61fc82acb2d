/*
 * Hosts the add-input dialog: an AddCancelDialog wrapping a tab control with a Manual tab and a
 * SAP tab, both editing the same Source created in OnInitialized. The SAP tab's selection is bound
 * two-way to SelectedSapSource. When Add is clicked, OnAddClickAsync sends an Add command through
 * ApiService. It sends either the manually entered source as it is or, if a SAP source was picked,
 * the source after taking that entry's multicast address and Id.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Source = Infinity.Shared.Dtos.Source;

namespace Infinity.Client.Components.Sources
{
    public class AddSourceDialog : ComponentBase
    {
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<global::Infinity.Client.Components.Dialogs.AddCancelDialog>(0);
            __builder.AddComponentParameter(1, "Title", (object)"Add new input");
            __builder.AddComponentParameter(2, "OnCancelClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>((object)this, new System.Action(((global::Infinity.Client.Components.Sources.AddSourceDialog)this).OnCancelClick))));
            // Add is wired to an async handler, so the dialog receives a Task-returning callback
            // and can await the send.
            __builder.AddComponentParameter(3, "OnAddClick", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Threading.Tasks.Task>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Threading.Tasks.Task>((object)this, new System.Func<System.Threading.Tasks.Task>(((global::Infinity.Client.Components.Sources.AddSourceDialog)this).OnAddClickAsync))));
            __builder.AddAttribute(4, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.OpenElement(5, "div");
                __builder2.AddAttribute(6, "class", "min-w-[600px]");
                __builder2.OpenComponent<global::Infinity.Client.Components.TabControl>(7);
                __builder2.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.OpenComponent<global::Infinity.Client.Components.TabPage>(9);
                    __builder3.AddComponentParameter(10, "Title", (object)"Manual");
                    __builder3.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Infinity.Client.Components.Sources.AddManualSourceSettingsDialog>(12);
                        // The Manual tab receives the same Data instance as the SAP tab below.
                        // Edits in one tab are visible in the other, and switching tabs resets
                        // nothing.
                        __builder4.AddComponentParameter(13, "Data", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Infinity.Shared.Dtos.Source>(((global::Infinity.Client.Components.Sources.AddSourceDialog)this).Data));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                    __builder3.AddMarkupContent(14, "\n            ");
                    __builder3.OpenComponent<global::Infinity.Client.Components.TabPage>(15);
                    __builder3.AddComponentParameter(16, "Title", (object)"SAP");
                    __builder3.AddAttribute(17, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder4) => {
                        __builder4.OpenComponent<global::Infinity.Client.Components.Sources.AddSapSourceSettingsDialog>(18);
                        __builder4.AddComponentParameter(19, "Data", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Infinity.Shared.Dtos.Source>(((global::Infinity.Client.Components.Sources.AddSourceDialog)this).Data));
                        __builder4.AddComponentParameter(20, "SelectedItem", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Infinity.Shared.Dtos.IDataObject>(((global::Infinity.Client.Components.Sources.AddSourceDialog)this).SelectedSapSource));
                        // This is a two-way binding: a click in the SAP tab assigns
                        // SelectedSapSource, and the re-render of this dialog passes the new value
                        // back down as SelectedItem.
                        __builder4.AddComponentParameter(21, "SelectedItemChanged", (object)global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Infinity.Shared.Dtos.IDataObject>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Infinity.Shared.Dtos.IDataObject>((object)this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback((object)this, __value => ((global::Infinity.Client.Components.Sources.AddSourceDialog)this).SelectedSapSource = __value, ((global::Infinity.Client.Components.Sources.AddSourceDialog)this).SelectedSapSource))));
                        __builder4.CloseComponent();
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        [Parameter] public Shared.Dtos.Source? Data { get; set; }

        [Parameter] public IDataObject? SelectedSapSource { get; set; }

        protected override void OnInitialized()
        {
            // This runs after the first parameters are set, so the new Source replaces any Data
            // supplied at that point. The defaults are a generated Id, enabled, manual, not
            // temporary, a VOX threshold of -48 dB, a 1 s delay, gating off and the tally on.
            Data = new Shared.Dtos.Source
            {
                Id = global::Infinity.Shared.Dtos.Data.GenerateId(),
                Enabled = true,
                IsManual = true,
                IsTemp = false,
                VoxThreshold = -48,
                VoxDelay = 1,
                VoxGating = false,
                VoxIndicaton = true
            };
            base.OnInitialized();
        }

        /// <summary>
        /// The body is empty, so cancelling leaves Data and SelectedSapSource as they are in this
        /// instance.
        /// </summary>
        private void OnCancelClick()
        {
        }

        private async Task OnAddClickAsync()
        {
            if (Data != null)
            {
                // The branch depends only on SelectedSapSource, not on which tab is visible, so a
                // SAP entry picked earlier still wins after switching back to Manual. A selection
                // of any other IDataObject type matches neither branch, and nothing is sent.
                if (SelectedSapSource == null)
                {
                    // On the manual path, Data is sent with the Id generated in OnInitialized, and
                    // CurrentAddItemId is not set. The command is built from a fresh ApiCommand,
                    // the Source helper keyed by Data.Id and the Add helper carrying Data.
                    await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Source(ApiCommand.Create(), Data.Id), Data));
                }
                else if (SelectedSapSource is Shared.Dtos.SapSource sapSource)
                {
                    // On the SAP path, the SAP entry's multicast address and Id overwrite the
                    // typed address and the generated Id. The Id is recorded in
                    // stateService.CurrentAddItemId before the same kind of Add command is sent.
                    Data.MulticastAddress = sapSource.MulticastAddress;
                    Data.Id = sapSource.Id;
                    stateService.CurrentAddItemId = Data.Id;
                    await apiService.SendCommandAsync(ApiCommandHelpers.Add(ApiCommandHelpers.Source(ApiCommand.Create(), Data.Id), Data));
                }
            }
        }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private StateService stateService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private DataService dataService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private ApiService apiService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private IStringLocalizer<Resource> localizer { get; set; } = null!;
    }
}

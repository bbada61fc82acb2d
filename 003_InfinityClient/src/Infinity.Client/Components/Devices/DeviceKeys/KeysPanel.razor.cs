/*
 * Renders a device's key grid from a layout matrix and lets the user select keys. The layout comes
 * from DeviceLayoutService when Device implements IHasKeys, and each cell value decides what is
 * drawn. Positive values are key indices, offset by KeyOffset and looked up on KeyDevice in its
 * scene. -10 is the program key, while -1 and -100 are blank spacers. Existing keys are selectable
 * and double-clickable, and missing ones appear as empty placeholder keys. Clicks write
 * StateService.SelectedKey, which is also read to highlight the selected visualizer, and double
 * clicks are forwarded through OnDoubleClick.
 */
namespace Infinity.Client.Components.Devices.DeviceKeys
{
    using System;
    using Infinity.Client.ResourceFiles;
    using Infinity.Client.Services;
    using Infinity.Shared;
    using Infinity.Shared.Dtos;
    using Infinity.Shared.Enums;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.Extensions.Localization;

    public class KeysPanel : ComponentBase
    {
        [Inject] private IStringLocalizer<Resource> localizer { get; set; } = default!;

        [Inject] private ApiService apiService { get; set; } = default!;

        [Inject] private DialogService dialogService { get; set; } = default!;

        [Inject] private StateService stateService { get; set; } = default!;

        [Inject] private DataService dataService { get; set; } = default!;

        [Inject] private DeviceLayoutService deviceLayoutService { get; set; } = default!;

        [Parameter]
        public int TabIndex { get; set; }

        /// <summary>
        /// Supplies the layout and the row gap; the keys themselves are read from KeyDevice.
        /// </summary>
        [Parameter]
        public IDevice
        Device { get; set; }

        [Parameter]
        public IDevice
        KeyDevice { get; set; }

        /// <summary>
        /// Added to every layout index before lookup. For example, layout cell 5 with KeyOffset 12
        /// looks up key index 17.
        /// </summary>
        [Parameter]
        public int KeyOffset { get; set; }

        [Parameter]
        public Action<Shared.Dtos.Key> OnDoubleClick { get; set; }

        /// <summary>
        /// A rows-by-columns matrix of cell codes, fetched again on each render. It is reassigned
        /// only when Device is non-null and implements IHasKeys, so otherwise it keeps its last
        /// value.
        /// </summary>
        private int[,] keyLayout { get; set; } = default!;

        /// <summary>
        /// width and height are updated only when a non-null layout is fetched.
        /// </summary>
        private int width = 0;
        private int height = 0;

        public void OnClick(Shared.Dtos.Key key)
        {
            stateService.SelectedKey = key;
        }

        /// <summary>
        /// Selects the Intercom object itself rather than a Key. The program-source visualizer
        /// compares SelectedKey against Device to show its highlight. Nothing happens when Device
        /// is not an Intercom.
        /// </summary>
        public void OnClickProgramSource()
        {
            if (Device is Shared.Dtos.Intercom intercom)
            {
                stateService.SelectedKey = intercom;
            }
        }

        protected void OnKeyDoubleClick(Shared.Dtos.Key key)
        {
            // With no handler assigned, a double click does nothing.
            OnDoubleClick?.Invoke(key);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            if ((Device != null))
            {
                if ((Device is IHasKeys keyDevice))
                {
                    keyLayout = deviceLayoutService.GetDeviceLayout(keyDevice);
                    if ((keyLayout != null))
                    {
                        // Dimension 0 is rows and dimension 1 is columns, so a 2x8 layout gives
                        // height 2 and width 8.
                        height = keyLayout.GetLength(0);
                        width = keyLayout.GetLength(1);
                    }
                }
            }

            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "id", "panelKeys");
            __builder.AddAttribute(2, "class", "p-1");
            if ((Device != null
                        && KeyDevice != null
                        && keyLayout != null))
            {
                // The scene comes from KeyDevice when it is a scene member, otherwise it stays
                // null. It is used for both the key lookups and the placeholder keys.
                string sceneId = null;

                if ((KeyDevice is ISceneMember sm))
                {
                    sceneId = sm.SceneId;
                }

                __builder.OpenElement(3, "div");
                // Sprout devices get gap-10 between rows and every other type gets gap-1.
                __builder.AddAttribute(4, "class", $"flex flex-col gap-{(Device.Type == DeviceType.Sprout ? 10 : 1)}");
                for (var rowIndex = 0
; rowIndex < height
; rowIndex++)
                {
                    __builder.OpenElement(5, "div");
                    __builder.AddAttribute(6, "class", "flex flex-row gap-1");
                    for (var columnIndex = 0
; columnIndex < width
; columnIndex++)
                    {
                        //////////////////////
                        // KEY AVAILABLE
                        //////////////////////
                        var idx = keyLayout[rowIndex, columnIndex];
                        var targetIndex = idx + KeyOffset;
                        // Only positive indices and the -10 program marker produce keys; every
                        // other value goes to the spacer switch below.
                        if (idx > 0
                                    || idx == -10)
                        {
                            //////////////////////
                            // PROGRAM KEY
                            //////////////////////
                            if (idx == -10)
                            {
                                // A -10 cell on a KeyDevice that is not an Intercom falls through
                                // to the ordinary key lookup below, with index -10 plus KeyOffset.
                                if (KeyDevice is Shared.Dtos.Intercom intercom)
                                {
                                    //////////////////////
                                    // PROGRAM SOURCE
                                    //////////////////////
                                    if ((intercom is not null) && !string.IsNullOrEmpty(intercom.ProgramSource))
                                    {
                                        // The program source is looked up by id in the intercom's
                                        // own SceneId. When none is found, the cell is skipped
                                        // entirely, so nothing is drawn there and later cells in
                                        // the row move left.
                                        var programSource = dataService.Data.Sources.GetSource(intercom.ProgramSource, intercom.SceneId);
                                        if (programSource is null)
                                        {
                                            continue;
                                        }

                                        // A Key built only for display, tagged as a Program key
                                        // and carrying the source's Id as its assignment.
                                        var psKey = new Shared.Dtos.Key
                                        {
                                            Index = targetIndex,
                                            IntercomId = KeyDevice.Id,
                                            SceneId = sceneId,
                                            AssignmentId = programSource.Id,
                                            Type = KeyTypes.Program,
                                        };

                                        __builder.OpenElement(7, "div");
                                        __builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => { OnClickProgramSource(); }));
                                        __builder.OpenComponent<DtoVisualizer>(9);
                                        __builder.AddComponentParameter(10, "Data", psKey);
                                        // The highlight shows when the selected object is Device
                                        // itself, which OnClickProgramSource sets.
                                        __builder.AddComponentParameter(11, "IsSelected", stateService.SelectedKey == Device);
                                        __builder.AddComponentParameter(12, "MetaTags", "ProgramSource");
                                        __builder.CloseComponent();
                                        __builder.CloseElement();
                                        // continue skips the ordinary key lookup for this cell.
                                        continue;
                                    }

                                    //////////////////////
                                    // EMPTY PROGRAM KEY
                                    //////////////////////
                                    var emptyProgramKey = new Shared.Dtos.Key
                                    {
                                        Index = targetIndex,
                                        IntercomId = KeyDevice.Id,
                                        SceneId = sceneId,
                                    };

                                    // An intercom with no program source gets a plain placeholder
                                    // key with no click handler.
                                    __builder.OpenComponent<DtoVisualizer>(13);
                                    __builder.AddComponentParameter(14, "Data", emptyProgramKey);
                                    __builder.CloseComponent();
                                    continue;
                                }
                            }

                            //////////////////////
                            // KEY
                            //////////////////////
                            var targetKey = dataService.Data.Keys.GetKeyByIntercomAndIndex(KeyDevice.Id, targetIndex, sceneId);
                            // Looks up the key by KeyDevice id, offset index and scene. A found
                            // key gets both click selection and double-click forwarding.
                            if ((targetKey != null))
                            {
                                __builder.OpenElement(15, "div");
                                // targetKey is declared inside the loop body, so each cell's
                                // closures refer to their own key.
                                __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => { OnClick(targetKey); }));
                                __builder.AddAttribute(17, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, (e) => { OnKeyDoubleClick(targetKey); }));
                                __builder.OpenComponent<DtoVisualizer>(18);
                                __builder.AddComponentParameter(19, "Data", targetKey);
                                __builder.AddComponentParameter(20, "IsSelected", stateService.SelectedKey == targetKey);
                                __builder.CloseComponent();
                                __builder.CloseElement();
                            }
                            else
                            {
                                //////////////////////
                                // EMPTY KEY
                                //////////////////////
                                var key = new Shared.Dtos.Key
                                {
                                    Index = targetIndex,
                                    IntercomId = KeyDevice.Id,
                                    SceneId = sceneId,
                                };

                                // The placeholder key has no handlers, so empty slots cannot be
                                // selected here.
                                __builder.OpenComponent<DtoVisualizer>(21);
                                __builder.AddComponentParameter(22, "Data", key);
                                __builder.CloseComponent();
                            }
                        }
                        else
                        {
                            //////////////////////
                            // KEY NOT AVAILABLE
                            //////////////////////
                            switch (idx)
                            {
                                // Values other than -1 and -100 that are not keys, such as 0, draw
                                // nothing and so take up no slot.
                                case -1:
                                    __builder.AddMarkupContent(23, "<div class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                                    break;
                                case -100:
                                    // Every -100 cell emits an element with this same id.
                                    __builder.AddMarkupContent(24, "<div id=\"key-reply\" class=\"min-w-dashboard-icon-width min-h-dashboard-icon-height\"></div>");
                                    break;
                            }
                        }
                    }

                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
    }
}

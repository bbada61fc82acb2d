/*
 * Draws one intercom device as a dashboard tile and accepts drops onto it. OnParametersSet caches
 * Data as an Intercom. UpdateAfterParametersSet picks the icon outline by device type and the
 * accent badge from status flags, then asks for a render. BuildRenderTree draws one or two icon
 * layers, depending on whether expansion panels are attached, followed by the device name and the
 * link and firmware-update badges. Dropping another intercom opens a dialog that asks whether to
 * copy or merge it, while dropping an expansion panel sends an adopt command straight to the API.
 */
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Infinity.Shared.Helpers;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Devices
{
    public partial class Intercom : ItemBase, IDtoRenderer<Shared.Dtos.Intercom>
    {
        /// <summary>
        /// DataService supplies the shared device data used to look up the panels of intercoms that
        /// belong to a scene.
        /// </summary>
        [Inject]
        DataService dataService { get; set; } = null!;

        [Inject]
        ApiService apiService { get; set; } = null!;

        /// <summary>
        /// DragDropService holds the item currently being dragged; OnDrop reads it rather than the
        /// event arguments.
        /// </summary>
        [Inject]
        DragDropService dragDropService { get; set; } = null!;

        [Inject]
        StateService stateService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; } = null!;

        /// <summary>
        /// Shows the copy/merge/cancel choice when one intercom is dropped onto another.
        /// </summary>
        [Inject]
        DialogService dialogService { get; set; } = null!;

        /// <summary>
        /// Data cast to an intercom. It is null when Data is missing or of another type, which
        /// makes BuildRenderTree render nothing and leaves SetIconData without a match.
        /// </summary>
        Shared.Dtos.Intercom intercom = null;
        /// <summary>
        /// Runs on every parameter update, so the cached intercom follows Data before the next
        /// render.
        /// </summary>
        protected override void OnParametersSet()
        {
            intercom = Data as Shared.Dtos.Intercom;
            base.OnParametersSet();
        }

        /// <summary>
        /// Outline path chosen by SetIconData. A type that matches no case keeps the previous
        /// value, which is null before any match.
        /// </summary>
        string iconData;
        /// <summary>
        /// SVG path data for the icon outlines; SetIconData assigns one of these to iconData
        /// according to the device type.
        /// </summary>
        const string panelPath = "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z";
        const string virtualPanelPath = "M87.5,38.19c0,.1,0,.2,0,.31v7a5.5,5.5,0,0,1-5.66,5.33H5.67A5.51,5.51,0,0,1,0,45.45v-7a6.26,6.26,0,0,1,0-.63c0-3.15-.08-9.25,0-11.29C-.11,9.94,12.44-3.69,25.33,4.72c-.18.18-.88.65-1.51,1.15a.28.28,0,0,0,0,.41l.12.13a.29.29,0,0,0,.39,0c1.22-.93,1.33-1,1.74-1.3C38.68-5,58.76,1.2,66.93,12.3l-6.18,4.4c-.3.3.27.87.57.6a53.66,53.66,0,0,1,6.45-4.52c10-6.06,19.54,3.92,19.69,16.47C87.51,32.77,87.55,35.72,87.5,38.19Z";
        const string beltpackPath = "M83,50 L7,50 C3,50,0,47,0,43 L0,16 C0,9,14,0,44,0 L46,0 C77,0,90,8,90,16 L90,43 C90,47,87,50,83,50 Z";

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Returns before opening any element, so a missing or non-intercom Data produces no
            // markup at all.
            if (Data == null || intercom == null)
                return;

            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
            // Excluded devices render at half opacity. Formatting with the invariant culture
            // writes "0.5" rather than "0,5" under comma-decimal cultures, which CSS would reject.
            builder.AddAttribute(2, "style", "opacity:" + (intercom.IsIpExcluded ? 0.5 : 1d).ToString(System.Globalization.CultureInfo.InvariantCulture));
            builder.AddAttribute(3, "data-devicetype", "Intercom");
            // These attributes mark the tile as a drop target carrying its id and type; the drop
            // event itself is routed to OnDrop.
            builder.AddAttribute(4, "data-id", Data.Id);
            builder.AddAttribute(5, "dropzone", "can-drop");
            builder.AddAttribute(6, "data-type", "Intercom");
            builder.AddAttribute(7, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));

            // Starts from the intercom's own panel list. For an intercom with a SceneId, the entry
            // that DataService returns for the same id (with a null second argument) takes over
            // when it exists.
            bool hasExpansions = intercom.ExpansionPanels.Any();
            if (!string.IsNullOrEmpty(intercom.SceneId))
            {
                var liveIntercom = dataService.Data.Intercoms.GetIntercom(intercom.Id, null);
                if (liveIntercom != null)
                    hasExpansions = liveIntercom.ExpansionPanels.Any();
            }

            if (hasExpansions)
            {
                // With expansions attached, the icon is drawn twice at offset positions. This back
                // layer passes no accent parameters, so only the front layer carries the badge.
                builder.OpenComponent<ItemIcon>(8);
                builder.AddComponentParameter(9, "Class", "absolute border-dashboard-background border-2 left-[3px] -top-[2px] w-dashboard-icon-width h-dashboard-icon-height");
                builder.AddComponentParameter(10, "IsSelected", IsSelected);
                builder.AddComponentParameter(11, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(12, "ForegroundColour", ForegroundColour);
                builder.AddAttribute(13, "ChildContent", (RenderFragment)(iconBuilder =>
                {
                    iconBuilder.OpenElement(14, "path");
                    iconBuilder.AddAttribute(15, "d", iconData);
                    iconBuilder.CloseElement();
                }));
                builder.CloseComponent();

                // The front layer is shifted the other way and carries the accent text and colours
                // set by SetColourData.
                builder.OpenComponent<ItemIcon>(16);
                builder.AddComponentParameter(17, "Class", "absolute border-dashboard-background rounded border-2 -left-[2px] top-[2px] w-dashboard-icon-width h-dashboard-icon-height");
                builder.AddComponentParameter(18, "HideAccents", HideAccents);
                builder.AddComponentParameter(19, "IsSelected", IsSelected);
                builder.AddComponentParameter(20, "AccentText", AccentText);
                builder.AddComponentParameter(21, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(22, "AccentTextColour", AccentTextColour);
                builder.AddComponentParameter(23, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(24, "ForegroundColour", ForegroundColour);
                builder.AddAttribute(25, "ChildContent", (RenderFragment)(iconBuilder =>
                {
                    iconBuilder.OpenElement(26, "path");
                    iconBuilder.AddAttribute(27, "d", iconData);
                    iconBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }
            else
            {
                // Single layer, used when no expansion panel is attached.
                builder.OpenComponent<ItemIcon>(28);
                builder.AddComponentParameter(29, "Class", "absolute border-dashboard-background rounded border-2 w-dashboard-icon-width h-dashboard-icon-height");
                builder.AddComponentParameter(30, "HideAccents", HideAccents);
                builder.AddComponentParameter(31, "IsSelected", IsSelected);
                builder.AddComponentParameter(32, "AccentText", AccentText);
                builder.AddComponentParameter(33, "AccentBackgroundColour", AccentColour);
                builder.AddComponentParameter(34, "AccentTextColour", AccentTextColour);
                builder.AddComponentParameter(35, "BackgroundColour", BackgroundColour);
                builder.AddComponentParameter(36, "ForegroundColour", ForegroundColour);
                builder.AddAttribute(37, "ChildContent", (RenderFragment)(iconBuilder =>
                {
                    iconBuilder.OpenElement(38, "path");
                    iconBuilder.AddAttribute(39, "d", iconData);
                    iconBuilder.CloseElement();
                }));
                builder.CloseComponent();
            }

            if (intercom.Type == (int)IntercomType.RADIOCOM_IP100_DUAL_CHANNEL || intercom.Type == (int)IntercomType.RADIOCOM_IP100)
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "flex flex-col justify-center items-center h-full relative");
                // The name is coloured with ForegroundColour so it matches the icon's foreground.
                builder.AddAttribute(42, "style", "color: " + ForegroundColour + ";");
                builder.OpenComponent<ScalingText>(43);
                builder.AddComponentParameter(44, "Text", intercom.Name);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "flex flex-col justify-center items-center h-full relative");
                builder.AddAttribute(47, "style", "color: " + ForegroundColour + ";");
                builder.OpenComponent<ScalingText>(48);
                builder.AddComponentParameter(49, "Text", intercom.Name);
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Linked intercoms get a small badge in the bottom-right corner, pulled outward by
            // negative margins.
            if (intercom.IsLink)
            {
                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "absolute bottom-1 right-1");
                builder.AddAttribute(52, "style", "margin-bottom: -8px; margin-right: -6px;");
                builder.OpenElement(53, "svg");
                builder.AddAttribute(54, "class", "h-5 w-5 text-white");
                builder.AddAttribute(55, "fill", "none");
                builder.AddAttribute(56, "viewBox", "0 0 24 24");
                builder.OpenElement(57, "g");
                builder.AddAttribute(58, "transform", "translate(1, 1) scale(0.25)");
                builder.OpenElement(59, "g");
                builder.OpenElement(60, "path");
                builder.AddAttribute(61, "style", "fill:#ffffb3;");
                builder.AddAttribute(62, "d", "M36,41c-3,0-7-1-9-4c-1-1-1-3,0-4 c1-1,3-1,4,0c1,1,3,2,5,2c2,0,4-1,5-2l8-8 c3-3,3-7,0-10c-3-3-7-3-10,0l-3,3c-1,1-3,1-4,0 c-1-1-1-3,0-4L34,12c5-5,13-5,18,0c5,5,5,13,0,18l-8,8 C42,40,39,41,36,41z");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(64, "g");
                builder.OpenElement(65, "path");
                builder.AddAttribute(66, "style", "fill:#ffffb3;");
                builder.AddAttribute(67, "d", "M21,56c-3,0-7-1-9-4c-5-5-5-13,0-18l8-8 c5-5,13-5,18,0c1,1,1,3,0,4c-1,1-3,1-4,0 c-3-3-7-3-10,0l-8,8c-3,3-3,7,0,10c1,1,3,2,5,2 c2,0,4-1,5-2l3-3c1-1,3-1,4,0c1,1,1,3,0,4L30,52 C28,54,24,56,21,56z");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Shows a spinning badge in the top-right corner while firmware is updating. When no
            // scene is selected, SetColourData also sets the "U" accent for this state.
            if (intercom.IsFirmwareUpdating)
            {
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "absolute top-0 right-0");
                builder.OpenElement(70, "svg");
                builder.AddAttribute(71, "class", "animate-spin  h-5 w-5 text-white");
                builder.AddAttribute(72, "fill", "none");
                builder.AddAttribute(73, "viewBox", "0 0 24 24");
                builder.AddMarkupContent(74, "<circle class=\"opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>");
                builder.OpenElement(75, "path");
                builder.AddAttribute(76, "class", "opacity-75");
                builder.AddAttribute(77, "fill", "currentColor");
                builder.AddAttribute(78, "d", "M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Handles two dragged payloads taken from DragDropService: another intercom or an
        /// expansion panel. Any other dragged item, or a null Data, does nothing.
        /// </summary>
        async Task OnDrop(DragEventArgs e)
        {
            if (Data != null && dragDropService.DraggedItem is Shared.Dtos.Intercom draggedIntercom)
            {
                if (draggedIntercom != null && !string.IsNullOrEmpty(draggedIntercom.Id))
                {
                    var thisIntercom = (Shared.Dtos.Intercom)Data;
                    // Dropping an intercom onto itself is ignored.
                    if (thisIntercom.Id != draggedIntercom.Id)
                    {
                        // Both confirm actions send the same Adopt command for the dragged
                        // intercom and differ only in the MERGE parameter: false for copy, true
                        // for merge. Cancel does nothing.
                        dialogService.ShowCopyMergeCancel($"Do you want to copy {draggedIntercom.Name}'s keys on to {thisIntercom.Name}'s keys or merge {draggedIntercom.Name} onto {thisIntercom.Name}?", async () =>
                        {
                            // Adopt is addressed to this tile's intercom id and carries the
                            // dragged intercom's type name and id.
                            ApiCommand c = ApiCommandHelpers.Intercom(ApiCommand.Create(), thisIntercom.Id).Adopt(nameof(Infinity.Shared.Dtos.Intercom), draggedIntercom.Id);
                            c.Parameters.Add("MERGE", false);
                            await apiService.SendCommandAsync(c);
                        },
                        async () =>
                        {
                            ApiCommand c = ApiCommandHelpers.Intercom(ApiCommand.Create(), thisIntercom.Id).Adopt(nameof(Infinity.Shared.Dtos.Intercom), draggedIntercom.Id);
                            c.Parameters.Add("MERGE", true);
                            await apiService.SendCommandAsync(c);
                        },
                        () =>
                        {

                        });
                    }
                }
            }
            else if (Data != null && dragDropService.DraggedItem is Shared.Dtos.ExpansionPanel expPanel)
            {

                // The target is this tile's Data; the cast throws if Data is not an intercom.
                Shared.Dtos.Intercom intercom = (Shared.Dtos.Intercom)Data;

                // Manual intercoms cannot adopt panels, and a panel without an id is ignored.
                bool success = intercom != null && !intercom.IsManual && expPanel != null && !string.IsNullOrEmpty(expPanel.Id);

                // Skips the command when the panel's id is already in the list, so dropping an
                // attached panel again sends nothing.
                if (success && !intercom.ExpansionPanels.Contains(expPanel.Id))
                    await apiService.SendCommandAsync(ApiCommandHelpers.Intercom(ApiCommand.Create(), intercom.Id).Adopt(nameof(Infinity.Shared.Dtos.ExpansionPanel), expPanel.Id));
            }
        }



        /// <summary>
        /// Computes the accent badge. The fields are cleared first so that a status which no longer
        /// holds does not leave an old badge.
        /// </summary>
        private void SetColourData()
        {
            AccentColour = null;
            AccentTextColour = null;
            AccentText = null;

            intercom = Data as Shared.Dtos.Intercom;
            if (intercom != null)
            {
                // Manual intercoms always show the "+" badge, whatever their status flags.
                if (intercom.IsManual)
                {
                    AccentColour = "#E5E67E";
                    AccentTextColour = "black";
                    AccentText = "+";
                }
                else
                {

                    // Status badges appear only when no scene is selected; with a scene selected,
                    // a non-manual intercom has no badge.
                    if (stateService.SelectedScene == null)
                    {
                        // The checks run in order and each one overwrites the last, so later ones
                        // win. Error "#" beats updating "U", which beats offline "x", then
                        // unauthorized "A", then invalid firmware "F". For example, an intercom
                        // that is both offline and unauthorized shows "x".
                        if (!intercom.IsFirmwareValid)
                        {
                            AccentColour = "Orange";
                            AccentTextColour = "white";
                            AccentText = "F";
                        }
                        if (intercom.IsUnAuthorized)
                        {
                            AccentColour = "Green";
                            AccentTextColour = "white";
                            AccentText = "A";
                        }

                        if (!intercom.IsOnline)
                        {
                            AccentColour = "#A5392E";
                            AccentTextColour = "white";
                            AccentText = "x";
                        }
                        if (intercom.IsFirmwareUpdating)
                        {
                            AccentColour = "Orange";
                            AccentTextColour = "white";
                            AccentText = "U";
                        }
                        if (intercom.IsErrorState)
                        {
                            AccentColour = "#A5392E";
                            AccentTextColour = "white";
                            AccentText = "#";
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Icon comes before colour. SetIconData reads the intercom field, which at this point
        /// holds the value assigned in OnParametersSet or in an earlier SetColourData.
        /// StateHasChanged then queues a render with the new values.
        /// </summary>
        public override void UpdateAfterParametersSet()
        {
            SetIconData();
            SetColourData();
            StateHasChanged();
        }

        private void SetIconData()
        {
            // A null intercom or an unlisted type matches no case and leaves iconData as it was.
            switch (intercom?.Type)
            {
                case (int)IntercomType.INCOM_1_1:
                case (int)IntercomType.INCOM_HIBOX:
                case (int)IntercomType.INCOM_PHYSICAL_EXPANSION:
                    iconData = panelPath; break;
                case (int)IntercomType.RADIOCOM_IP100:
                case (int)IntercomType.RADIOCOM_IP100_DUAL_CHANNEL:
                    iconData = virtualPanelPath; break;
                case (int)IntercomType.BELTPACK_HIBOX:
                    iconData = beltpackPath; break;
            }
        }
    }
}

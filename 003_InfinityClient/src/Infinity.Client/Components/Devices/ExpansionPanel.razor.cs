/*
 * Draws an expansion panel as a dashboard tile: a rounded icon outline, a coloured status accent,
 * the panel's name, and a spinner while firmware updates. `OnParametersSet` casts `Data` to the
 * panel DTO, and `UpdateAfterParametersSet` sets the icon path and recomputes the accent before
 * requesting a render. The accent is worked out from the panel's flags, and the status flags are
 * only considered when no scene is selected in `StateService`.
 */
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using System.Globalization;

namespace Infinity.Client.Components.Devices;

public class ExpansionPanel : ItemBase, IDtoRenderer<Infinity.Shared.Dtos.ExpansionPanel>
{
    [Inject]
    private StateService stateService { get; set; }

    /// <summary>
    /// Typed view of `Data`; it is null whenever `Data` is not an expansion panel, and then nothing
    /// is rendered.
    /// </summary>
    private Infinity.Shared.Dtos.ExpansionPanel expansionPanel;
    private string iconData;

    /// <summary>
    /// SVG outline drawn as the tile's icon.
    /// </summary>
    private const string expansionPanelPath = "M84,50 L6,50 C3,50 0,48 0,45 L0,6 C0,3 3,0 6,0 L84,0 C87,0 90,3 90,6 L90,45 C90,48 87,50 84,50 Z";

    [Inject]
    private IStringLocalizer<Resource> localizer { get; set; }

    [Inject]
    private DialogService dialogService { get; set; }

    /// <summary>
    /// Refreshes the typed view before the base class handles the new parameters, so any base logic
    /// that runs afterwards sees the current panel.
    /// </summary>
    protected override void OnParametersSet()
    {
        expansionPanel = Data as Infinity.Shared.Dtos.ExpansionPanel;
        base.OnParametersSet();
    }

    /// <summary>
    /// Assigns the icon and accent, then re-renders so the new accent shows.
    /// </summary>
    public override void UpdateAfterParametersSet()
    {
        iconData = expansionPanelPath;
        SetColourData();
        StateHasChanged();
    }

    /// <summary>
    /// Clears the accent first so a state that no longer applies does not linger from an earlier
    /// call.
    /// </summary>
    private void SetColourData()
    {
        AccentColour = null;
        AccentTextColour = null;
        AccentText = null;

        expansionPanel = Data as Infinity.Shared.Dtos.ExpansionPanel;
        if (expansionPanel is not null)
        {
            // Manual panels always get the "+" accent and skip every status check.
            if (expansionPanel.IsManual)
            {
                AccentColour = "#E5E67E";
                AccentTextColour = "black";
                AccentText = "+";
                return;
            }

            // When a scene is selected the status checks are skipped, so a non-manual panel shows
            // no accent.
            if (stateService.SelectedScene is null)
            {
                // The checks do not stop at the first match, so a later one overwrites an earlier
                // one; for example, a panel that is both unauthorized and offline ends with "x" on
                // #A5392E.
                if (!expansionPanel.IsFirmwareValid)
                {
                    AccentColour = "Orange";
                    AccentTextColour = "white";
                    AccentText = "F";
                }

                if (expansionPanel.IsUnAuthorized)
                {
                    AccentColour = "Green";
                    AccentTextColour = "white";
                    AccentText = "A";
                }

                if (!expansionPanel.IsOnline)
                {
                    AccentColour = "#A5392E";
                    AccentTextColour = "white";
                    AccentText = "x";
                }

                if (expansionPanel.IsFirmwareUpdating)
                {
                    AccentColour = "Orange";
                    AccentTextColour = "white";
                    AccentText = "U";
                }

                // As the last check, the error state wins over every other flag.
                if (expansionPanel.IsErrorState)
                {
                    AccentColour = "#A5392E";
                    AccentTextColour = "white";
                    AccentText = "#";
                }
            }
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Data is not null && expansionPanel is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "text-dashboard-text relative h-full");
            // Excluded IPs draw the tile at half opacity; the invariant culture keeps the decimal
            // point as "0.5" in locales that use a comma.
            builder.AddAttribute(2, "style", "opacity:" + (expansionPanel.IsIpExcluded ? 0.5 : 1d).ToString(CultureInfo.InvariantCulture));
            builder.AddAttribute(3, "data-devicetype", "Intercom");
            builder.AddAttribute(4, "data-id", Data.Id);

            builder.OpenComponent<ItemIcon>(5);
            builder.AddComponentParameter(6, "Class", "absolute border-dashboard-background rounded border-2 w-dashboard-icon-width h-dashboard-icon-height");
            builder.AddComponentParameter(7, "HideAccents", HideAccents);
            builder.AddComponentParameter(8, "IsSelected", IsSelected);
            builder.AddComponentParameter(9, "AccentText", AccentText);
            builder.AddComponentParameter(10, "AccentBackgroundColour", AccentColour);
            builder.AddComponentParameter(11, "AccentTextColour", AccentTextColour);
            builder.AddComponentParameter(12, "BackgroundColour", BackgroundColour);
            builder.AddComponentParameter(13, "ForegroundColour", ForegroundColour);
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(childBuilder =>
            {
                childBuilder.OpenElement(15, "path");
                childBuilder.AddAttribute(16, "d", iconData);
                childBuilder.CloseElement();
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(17, "\n\n        ");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "flex flex-col justify-center items-center  h-full relative");
            // The name's colour follows the tile's foreground colour.
            builder.AddAttribute(20, "style", "color: " + ForegroundColour + ";");
            builder.OpenComponent<ScalingText>(21);
            builder.AddComponentParameter(22, "Text", expansionPanel.Name);
            builder.CloseComponent();
            builder.CloseElement();

            // The spinning overlay in the top-right corner is drawn only while a firmware update
            // is running.
            if (expansionPanel.IsFirmwareUpdating)
            {
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "class", "absolute top-0 right-0");
                builder.OpenElement(25, "svg");
                builder.AddAttribute(26, "class", "animate-spin  h-5 w-5 text-white");
                builder.AddAttribute(27, "xmlns", "http://www.w3.org/2000/svg");
                builder.AddAttribute(28, "fill", "none");
                builder.AddAttribute(29, "viewBox", "0 0 24 24");
                builder.AddMarkupContent(30, "<circle class=\"opacity-25\" cx=\"12\" cy=\"12\" r=\"10\" stroke=\"currentColor\" stroke-width=\"4\"></circle>\n                    ");
                builder.OpenElement(31, "path");
                builder.AddAttribute(32, "class", "opacity-75");
                builder.AddAttribute(33, "fill", "currentColor");
                builder.AddAttribute(34, "d", "M4 12a8 8 0 018-8V0C5.373 0 0 5.373 0 12h4zm2 5.291A7.962 7.962 0 014 12H0c0 3.042 1.135 5.824 3 7.938l3-2.647z");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }
    }
}

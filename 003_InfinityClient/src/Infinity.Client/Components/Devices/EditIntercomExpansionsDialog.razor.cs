/*
 * Edits which expansion panels belong to one intercom, and whether each sits above or below it,
 * through drag and drop in a hand-built Blazor render tree. The left list shows panels that no
 * other scene-less intercom holds and this intercom does not hold yet. The right column splits
 * this intercom's panels into Above and Below lists by each panel's IsAbove flag. Drop handlers
 * read the dragged panel from the shared DragDropService: the Above and Below zones set IsAbove
 * and add the panel's Id to Intercom.ExpansionPanels, and the outer container removes it. Clicks
 * record selections that only drive highlighting.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Infinity.Client.ResourceFiles;

namespace Infinity.Client.Components.Devices;

public class EditIntercomExpansionsDialog : ComponentBase
{
    [Inject] DragDropService dragDropService { get; set; }
    [Inject] ApiService apiService { get; set; }
    [Inject] DataService dataService { get; set; }
    [Inject] private IStringLocalizer<Resource> localizer { get; set; }
    [Parameter] public Shared.Dtos.Intercom Intercom { get; set; }
    public Shared.Dtos.ExpansionPanel SelectedAvailableExpansion { get; set; }
    public Shared.Dtos.ExpansionPanel SelectedAboveBelowExpansion { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        List<string> availableExpansions = null;
        if (Intercom != null)
        {
            // Candidate ids come from every known panel, including any with a null or empty Id.
            List<string> allExpansions = dataService.Data.ExpansionPanels.Select(x => x.Id).ToList();
            List<string> takenExpansions = new List<string>();
            // Only other intercoms with no SceneId reserve their panels, so panels held by scene
            // intercoms stay offered here.
            dataService.Data.Intercoms
                .Where(x => x.Id != Intercom.Id && string.IsNullOrEmpty(x.SceneId))
                .ToList()
                .ForEach(x => takenExpansions.AddRange(x.ExpansionPanels));
            // Example: all {A,B,C,D}, another intercom holds B, this one holds C, so the left list
            // shows {A,D}; Except also drops duplicate ids.
            availableExpansions = allExpansions.Except(takenExpansions).Except(Intercom.ExpansionPanels).ToList();
        }

        // availableExpansions is null only when Intercom is null, so an empty available list still
        // renders both drop zones.
        if (availableExpansions == null || Intercom == null)
        {
            builder.AddMarkupContent(48, "<p>There are no expansions!</p>");
            return;
        }

        // The outer container is the remove zone, so a panel dropped on the left list or any gap
        // lands in RemoveZoneDropped.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "flex flex-row h-full w-full p-3 border-solid border-dashboard-item rounded border-2");
        builder.AddAttribute(2, "dropzone", "allow");
        // Browsers allow a drop only when dragover's default is cancelled; without this none of
        // the ondrop handlers would fire.
        builder.AddAttribute(3, "ondragover", "event.preventDefault();");
        builder.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, RemoveZoneDropped));

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "flex flex-col h-full w-full");
        builder.AddMarkupContent(7, "<p>Drag and drop expansions from here to the right-hand boxes to assign them above or below your selected intercom.</p>\n            ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "w-[50%] h-[100%] ");
        builder.OpenComponent<FlowList>(10);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(listBuilder =>
        {
            foreach (string expansionId in availableExpansions)
            {
                // Ids for which the lookup returns null are skipped rather than rendered.
                Shared.Dtos.ExpansionPanel targetExpansion = dataService.Data.ExpansionPanels.GetExpansionPanel(expansionId);
                if (targetExpansion != null)
                {
                    listBuilder.OpenElement(12, "div");
                    listBuilder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnAvailableExpansionClick(targetExpansion, e)));
                    listBuilder.OpenComponent<DtoVisualizer>(14);
                    listBuilder.AddComponentParameter(15, "Data", (IDataObject)targetExpansion);
                    // Selection is compared by reference, so it depends on the same panel instance
                    // coming back from the data store.
                    listBuilder.AddComponentParameter(16, "IsSelected", SelectedAvailableExpansion == targetExpansion);
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // Both right-hand lists share this query, so they appear in each panel's Order and not in
        // the order ids were added to the intercom.
        List<Shared.Dtos.ExpansionPanel> expansions = dataService.Data.ExpansionPanels
            .OrderBy(x => x.Order)
            .Where(x => !string.IsNullOrEmpty(x.Id) && Intercom.ExpansionPanels.Contains(x.Id))
            .ToList();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "w-[50%]");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "relative h-[50%] border-solid border-2 border-dashboard-item rounded mb-1");
        builder.AddAttribute(21, "dropzone", "allow");
        builder.AddAttribute(22, "ondragover", "event.preventDefault();");
        builder.AddAttribute(23, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, AboveZoneDropped));
        // Stopping propagation keeps a drop on Above from also bubbling to the outer remove zone
        // and undoing the add.
        builder.AddEventStopPropagationAttribute(24, "ondrop", true);
        builder.AddMarkupContent(25, "<div class=\"absolute top-1/2 left-1/2 transform -translate-x-1/2 -translate-y-1/2\"><p class=\"text-center text-dashboard-item\">Above</p></div>\n                ");
        builder.OpenComponent<FlowList>(26);
        builder.AddAttribute(27, "ChildContent", (RenderFragment)(listBuilder =>
        {
            foreach (Shared.Dtos.ExpansionPanel targetExpansion in expansions)
            {
                // A panel appears in exactly one of the two lists, chosen by its IsAbove flag.
                if (targetExpansion != null && targetExpansion.IsAbove)
                {
                    listBuilder.OpenElement(28, "div");
                    listBuilder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnAboveExpansionClick(targetExpansion, e)));
                    listBuilder.OpenComponent<DtoVisualizer>(30);
                    listBuilder.AddComponentParameter(31, "Data", (IDataObject)targetExpansion);
                    listBuilder.AddComponentParameter(32, "IsSelected", SelectedAboveBelowExpansion == targetExpansion);
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(33, "\n            ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "relative h-[50%] border-solid border-2 border-dashboard-item rounded mt-1");
        builder.AddAttribute(36, "dropzone", "allow");
        builder.AddAttribute(37, "ondragover", "event.preventDefault();");
        builder.AddAttribute(38, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, BelowZoneDropped));
        builder.AddEventStopPropagationAttribute(39, "ondrop", true);
        builder.AddMarkupContent(40, "<div class=\"absolute top-1/2 left-1/2 transform -translate-x-1/2 -translate-y-1/2\"><p class=\"text-center text-dashboard-item\">Below</p></div>\n\n                ");
        builder.OpenComponent<FlowList>(41);
        builder.AddAttribute(42, "ChildContent", (RenderFragment)(listBuilder =>
        {
            foreach (Shared.Dtos.ExpansionPanel targetExpansion in expansions)
            {
                // Panels with IsAbove false, including ones never dropped on a zone, are listed as
                // Below.
                if (targetExpansion != null && !targetExpansion.IsAbove)
                {
                    listBuilder.OpenElement(43, "div");
                    listBuilder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OnAboveExpansionClick(targetExpansion, e)));
                    listBuilder.OpenComponent<DtoVisualizer>(45);
                    listBuilder.AddComponentParameter(46, "Data", (IDataObject)targetExpansion);
                    listBuilder.AddComponentParameter(47, "IsSelected", SelectedAboveBelowExpansion == targetExpansion);
                    listBuilder.CloseComponent();
                    listBuilder.CloseElement();
                }
            }
        }));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Replaces the intercom's list with a copy, so adds and removes go to the copy and leave any
    /// other holder of the old list unchanged.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Intercom != null)
        {
            Intercom.ExpansionPanels = new(Intercom.ExpansionPanels);
        }
    }

    /// <summary>
    /// IsAbove is written to the shared panel object itself, so dragging an assigned panel from
    /// Below to Above only flips the flag; the Contains check prevents a duplicate Id.
    /// </summary>
    private void AboveZoneDropped()
    {
        if (dragDropService.DraggedItem is Shared.Dtos.ExpansionPanel draggedExpansion && !string.IsNullOrEmpty(draggedExpansion.Id) && Intercom != null)
        {
            draggedExpansion.IsAbove = true;

            if (!Intercom.ExpansionPanels.Contains(draggedExpansion.Id))
            {
                Intercom.ExpansionPanels.Add(draggedExpansion.Id);
            }
        }
    }

    /// <summary>
    /// Same as AboveZoneDropped but clears IsAbove, so a panel dropped here lands in the Below
    /// list.
    /// </summary>
    private void BelowZoneDropped()
    {
        if (dragDropService.DraggedItem is Shared.Dtos.ExpansionPanel draggedExpansion && !string.IsNullOrEmpty(draggedExpansion.Id) && Intercom != null)
        {
            draggedExpansion.IsAbove = false;

            if (!Intercom.ExpansionPanels.Contains(draggedExpansion.Id))
            {
                Intercom.ExpansionPanels.Add(draggedExpansion.Id);
            }
        }
    }

    /// <summary>
    /// Removal needs the Id to be assigned, so dropping an unassigned panel on the outer zone does
    /// nothing; the panel's IsAbove flag is left as it was.
    /// </summary>
    private void RemoveZoneDropped()
    {
        if (dragDropService.DraggedItem is Shared.Dtos.ExpansionPanel draggedExpansion && !string.IsNullOrEmpty(draggedExpansion.Id) && Intercom != null && Intercom.ExpansionPanels.Contains(draggedExpansion.Id))
        {
            Intercom.ExpansionPanels.Remove(draggedExpansion.Id);
        }
    }

    /// <summary>
    /// Button 0 is the primary mouse button; other buttons leave the selection unchanged.
    /// </summary>
    public void OnAvailableExpansionClick(Shared.Dtos.ExpansionPanel context, MouseEventArgs e)
    {
        if (e.Button == 0)
        {
            SelectedAvailableExpansion = context;
        }
    }

    /// <summary>
    /// The Above and Below lists share one selection, so selecting in one list clears the highlight
    /// in the other.
    /// </summary>
    public void OnAboveExpansionClick(Shared.Dtos.ExpansionPanel context, MouseEventArgs e)
    {
        if (e.Button == 0)
        {
            SelectedAboveBelowExpansion = context;
        }
    }

    public void OnBelowExpansionClick(Shared.Dtos.ExpansionPanel context, MouseEventArgs e)
    {
        if (e.Button == 0)
        {
            SelectedAboveBelowExpansion = context;
        }
    }
}

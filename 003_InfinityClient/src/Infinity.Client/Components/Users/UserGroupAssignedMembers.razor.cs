/*
 * Shows a titled, multi-select list of the members assigned to a user group together with those it
 * inherits. Before each render, OnParametersSet merges the two incoming lists into
 * CombinedMembers. BuildRenderTree then feeds CombinedMembers to a VirtualList. The list's
 * selection is read from and written back to StateService.UserEditorSelectedAssignedMember, so
 * other code using that service shares it. Each item's CSS comes from CssSelectorFunction:
 * assigned members are highlighted when the selected Zone lists them, and inherited members are
 * dimmed. Item clicks re-render this component and then call the parent's OnUpdate.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Infinity.Client.Components.Users
{
    public class UserGroupAssignedMembers : ComponentBase
    {
        [Parameter]
        public string Title { get; set; }

        [Parameter]
        public Shared.Dtos.Data? Database { get; set; }

        [Parameter]
        public IEnumerable<IDataObject> AssignedMembers { get; set; }

        [Parameter]
        public IEnumerable<IDataObject> InheritedMembers { get; set; }

        [Parameter]
        public IDataObject? SelectedZone { get; set; }

        [Parameter]
        public EventCallback<IDataObject> SelectedZoneChanged { get; set; }

        [Parameter]
        public Action OnUpdate { get; set; }

        [Parameter]
        public bool HideHeadder { get; set; } = false;

        [Inject]
        private StateService stateService { get; set; }

        /// <summary>
        /// Rebuilt in OnParametersSet, so any value set from outside is replaced on the next
        /// parameter update.
        /// </summary>
        public List<IDataObject> CombinedMembers { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            // Nothing is rendered when both lists are null or empty, so the header also
            // disappears.
            if ((AssignedMembers != null && AssignedMembers.Any()) || (InheritedMembers != null && InheritedMembers.Any()))
            {
                if (!HideHeadder)
                {
                    __builder.OpenElement(0, "div");
                    __builder.AddAttribute(1, "class", "flex flex-row items-end m-2");
                    __builder.OpenElement(2, "span");
                    // The title is shown through ConvertSourceDestinationText, so "sources"
                    // displays as "Input".
                    __builder.AddContent(3, ConvertSourceDestinationText(Title));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(4, "\n            <div class=\"bg-gradient-to-r from-dashboard-item to-transparent m-2 flex flex-grow h-0.5\"></div>");
                    __builder.CloseElement();
                }

                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "flex flex-wrap content-start gap-1 p-1");
                // When the outer condition holds, CombinedMembers already contains at least one
                // item, because it is the union of the same two lists.
                if (CombinedMembers != null && CombinedMembers.Any())
                {
                    __builder.OpenComponent<VirtualList>(7);
                    __builder.AddComponentParameter(8, "Class", "grow relative w-full");
                    __builder.AddComponentParameter(9, "MultiSelect", (bool)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(true)));
                    __builder.AddComponentParameter(10, "Items", (IEnumerable<IDataObject>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IEnumerable<IDataObject>>(CombinedMembers)));
                    __builder.AddComponentParameter(11, "CssSelector", (Func<object, string>)CssSelectorFunction);
                    // The click arguments are discarded; Update only refreshes this component and
                    // notifies the parent.
                    __builder.AddComponentParameter(12, "ItemClicked", (EventCallback<ItemClickedEventArgs>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ItemClickedEventArgs>(this, Update)));
                    __builder.AddComponentParameter(13, "SelectedItems", (List<IDataObject>)(global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<List<IDataObject>>(stateService.UserEditorSelectedAssignedMember)));
                    // This is a two-way binding, so a new selection list from VirtualList replaces
                    // the StateService property.
                    __builder.AddComponentParameter(14, "SelectedItemsChanged", (EventCallback<List<IDataObject>>)(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<List<IDataObject>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => stateService.UserEditorSelectedAssignedMember = __value, stateService.UserEditorSelectedAssignedMember))));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
        }

        /// <summary>
        /// Re-renders first and then raises OnUpdate; a null OnUpdate is skipped.
        /// </summary>
        private void Update()
        {
            StateHasChanged();
            OnUpdate?.Invoke();
        }

        /// <summary>
        /// Comparison ignores case, so "SOURCES" gives "Input" and "Destinations" gives "Output".
        /// Any other text, including null, is returned unchanged.
        /// </summary>
        private string ConvertSourceDestinationText(string? text)
        {
            if (string.Compare(text, "sources", ignoreCase: true) == 0) return "Input";
            if (string.Compare(text, "destinations", ignoreCase: true) == 0) return "Output";
            return text;
        }

        /// <summary>
        /// Assigned members come first, then inherited ones. Distinct uses the objects' default
        /// equality, so a member in both lists appears once, at its assigned position; for example,
        /// assigned [A,B] plus inherited [B,C] gives [A,B,C].
        /// </summary>
        private List<IDataObject> GetUniqueMembers()
        {
            if (AssignedMembers == null && InheritedMembers == null)
            {
                return new List<IDataObject>();
            }

            var firstList = AssignedMembers == null ? new List<IDataObject>() : AssignedMembers.ToList();
            var secondList = InheritedMembers == null ? new List<IDataObject>() : InheritedMembers.ToList();

            IEnumerable<IDataObject> combined = firstList.Concat(secondList);

            return combined.Distinct().ToList();
        }

        protected override void OnParametersSet()
        {
            // Recomputing here keeps CombinedMembers in step with the latest AssignedMembers and
            // InheritedMembers before BuildRenderTree runs.
            CombinedMembers = GetUniqueMembers();
            base.OnParametersSet();
        }

        /// <summary>
        /// True when the zone has a member entry whose MemberId equals the given Id.
        /// </summary>
        private bool ImplidByZone(Zone selectedZone, string? memberId)
        {
            return selectedZone is not null && selectedZone.Members.Any(x => x.MemberId == memberId);
        }

        /// <summary>
        /// Assigned membership is checked first, so an item in both lists gets assigned styling.
        /// Items in neither list get no extra classes.
        /// </summary>
        private string CssSelectorFunction(object item)
        {
            if (AssignedMembers != null && AssignedMembers.Contains(item))
                return AssignedCssSelectorFunction(item);
            else if (InheritedMembers != null && InheritedMembers.Contains(item))
                return ImpliedCssSelectorFunction(item);
            else
                return "";
        }

        private string AssignedCssSelectorFunction(object item)
        {
            if (item is IDataObject member)
            {
                // Only a SelectedZone of type Zone can produce the highlight; any other
                // IDataObject leaves the item unstyled.
                if (SelectedZone is Zone selectedZone)
                {
                    if (ImplidByZone(selectedZone, member.Id))
                    {
                        return "border-dashboard-item-highlight border-2";
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Inherited items are always shown at 25% opacity, and they also get the highlight border
        /// whenever SelectedZone is a Zone, whether or not that zone lists them.
        /// </summary>
        private string ImpliedCssSelectorFunction(object item)
        {
            if (item is IDataObject member)
            {
                if (SelectedZone is Zone selectedZone)
                {
                    return "border-dashboard-item-highlight border-2 opacity-25";
                }
            }

            return "opacity-25";
        }
    }
}

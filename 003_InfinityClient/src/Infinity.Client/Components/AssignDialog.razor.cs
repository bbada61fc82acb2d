/*
 * Shows a dialog for putting the objects in `Data` into scenes or taking them out. It lists scenes
 * from `dataService`, narrowed by a search box, and colours each scene tile by whether none, all
 * or only some of those objects belong to it. `sceneMembership` maps each object's id to the scene
 * ids it belongs to. It is loaded from the API when the component initialises and again whenever
 * `dataService` raises `SceneAdoptionRelease`. Clicking a tile sends adopt or release commands for
 * each object and reloads the membership. `Dispose` removes the two event subscriptions made in
 * `OnInitialized`.
 */
using Infinity.Client.Components.Dialogs;
using Infinity.Client.ResourceFiles;
using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace Infinity.Client.Components
{
    public class AssignDialog : ComponentBase, IDisposable
    {
        [Parameter]
        public IDataObject[]? Data { get; set; }

        [Inject]
        TailwindColourService tailwindColourService { get; set; }

        [Inject]
        private IStringLocalizer<Resource> localizer { get; set; }

        [Inject]
        private StateService stateService { get; set; }

        [Inject]
        private ApiService apiService { get; set; }

        [Inject]
        private DataService dataService { get; set; }

        private string search { get; set; } = "";

        /// <summary>
        /// Keyed by object id, holding the scene ids that object belongs to; an object with no
        /// entry counts as a member of no scene.
        /// </summary>
        private Dictionary<string, List<string>> sceneMembership = new Dictionary<string, List<string>>();

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing is rendered until the parent supplies `Data`.
            if (Data is null)
            {
                return;
            }

            // This LINQ query is deferred, so `search` is read each time it is enumerated (the
            // `Any` check and the tile loop), not when this line runs.
            IOrderedEnumerable<Scene> scenes = dataService.Data.Scenes.Where(MatchesSearch).OrderBy(x => x.Name);

            builder.OpenComponent<OkOnlyDialog>(0);
            builder.AddComponentParameter(1, "Title", $"{localizer[Resource.assigntoscene]}");
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => BuildContent(content, scenes)));
            builder.CloseComponent();
        }

        private void BuildContent(RenderTreeBuilder builder, IOrderedEnumerable<Scene> scenes)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "flex flex-col gap-1 w-full p-2");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "flex flex-row");
            builder.OpenElement(7, "label");
            builder.AddAttribute(8, "class", "min-w-[180px] text-right pr-4");
            builder.AddAttribute(9, "for", "name");
            builder.AddContent(10, (string)localizer[Resource.search]);
            builder.CloseElement();
            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "text");
            builder.AddAttribute(14, "class", "w-full text-dashboard-input");
            builder.AddAttribute(15, "id", "name");
            builder.AddAttribute(16, "value", BindConverter.FormatValue(search));
            // Writes each keystroke into `search`; the event callback then re-renders the
            // component, so the scene filter is re-run as the user types.
            builder.AddAttribute(17, "oninput", EventCallback.Factory.CreateBinder(this, value => search = value, search));
            // Tells the renderer that the input event changes the element's `value`, so diffing
            // keeps the field in step with `search`.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // The scenes heading and list are left out entirely when no scene matches the search.
            if (scenes != null && scenes.Any())
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "flex flex-col");
                builder.OpenElement(20, "label");
                builder.AddAttribute(21, "class", "min-w-[180px] text-center pr-4");
                builder.AddAttribute(22, "for", "name");
                builder.AddContent(23, (string)localizer[Resource.scenes]);
                builder.CloseElement();
                builder.OpenComponent<FlowList>(25);
                builder.AddAttribute(26, "ChildContent", (RenderFragment)(list => BuildSceneList(list, scenes)));
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void BuildSceneList(RenderTreeBuilder builder, IOrderedEnumerable<Scene> scenes)
        {
            foreach (Scene scene in scenes)
            {
                // Tiles need a scene id to build commands and `data-id`, so scenes without one are
                // skipped.
                if (scene is null || string.IsNullOrEmpty(scene.Id))
                {
                    continue;
                }

                // Stays true only if every scene-member object belongs to this scene; with no such
                // objects it stays true but is not used.
                bool totalMember = true;
                List<bool> memberships = new List<bool>();
                IEnumerable<IDataObject>? members = Data?.Where(x => x is ISceneMember);
                if (members != null && members.Any())
                {
                    foreach (IDataObject member in members)
                    {
                        bool memberOfScene = IsSceneMember((ISceneMember)member, scene.Id);
                        memberships.Add(memberOfScene);
                        totalMember &= memberOfScene;
                    }
                }

                IEnumerable<bool> distinctMemberships = memberships.Distinct();
                int distinctMembershipCount = distinctMemberships.Count();
                // A single distinct value of false means no object is a member, so it is folded
                // into the "none" case. For example, [false, false] gives 0, [true, true] gives 1,
                // and [true, false, true] gives 2.
                if (distinctMembershipCount == 1 && !distinctMemberships.First())
                {
                    distinctMembershipCount = 0;
                }

                string background;
                bool isMember;
                switch (distinctMembershipCount)
                {
                    case 0:
                        background = "bg-dashboard-item";
                        isMember = false;
                        break;
                    case 1:
                        background = "bg-dashboard-item-highlight";
                        isMember = true;
                        break;
                    // Mixed membership is marked in red. `totalMember` is false here, so a click
                    // adopts the objects that are missing rather than releasing the others.
                    default:
                        background = "bg-red-300";
                        isMember = totalMember;
                        break;
                }

                builder.OpenElement(27, "div");
                builder.AddAttribute(28, "class", $"text-dashboard-text {background} min-w-dashboard-icon-width min-h-dashboard-icon-height max-w-dashboard-icon-width max-h-dashboard-icon-height rounded flex items-center justify-center");
                builder.AddAttribute(29, "data-type", "Zone");
                builder.AddAttribute(30, "data-id", scene.Id);
                // Each closure captures this iteration's scene and its computed `isMember`.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SceneClick(scene, isMember)));
                builder.OpenComponent<ScalingText>(32);
                builder.AddComponentParameter(33, "Text", scene.Name);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        private bool MatchesSearch(Scene x)
        {
            // The match ignores case; an empty search matches every scene, and when a search is
            // entered, scenes with no name never match.
            return string.IsNullOrEmpty(search) || !string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Contains(search.ToLower());
        }

        bool IsSceneMember(ISceneMember item, string scene)
        {
            // Returns false for objects whose membership was never loaded, such as those skipped
            // in `RefreshSceneMembership`.
            return sceneMembership.ContainsKey(item.Id) && sceneMembership[item.Id].Contains(scene);
        }
        protected override async void OnInitialized()
        {
            stateService.StateChange += StateHasChanged;
            // Any scene adoption or release reported by `dataService` triggers a reload, so tile
            // colours follow changes made elsewhere.
            dataService.SceneAdoptionRelease += Refresh;
            await RefreshSceneMembership();
        }

        private void Refresh()
        {
            // Routes the reload through the component's dispatcher, because the event may be
            // raised outside the renderer's context; the returned task is discarded.
            _ = InvokeAsync(RefreshSceneMembership);
        }

        /// <summary>
        /// Calls the API once per object, one after another, replacing that object's entry. It then
        /// re-renders so the tiles reflect the new data.
        /// </summary>
        private async Task RefreshSceneMembership()
        {
            if (Data is not null && Data.Length != 0)
            {
                foreach (IDataObject? d in Data)
                {
                    //cannot manage scene
                    if (d is not ICommandStringMappable mappable || d.Id == null || string.IsNullOrEmpty(d.Id))
                    {
                        continue;
                    }

                    //get scene membership
                    List<string> membership = await apiService.GetSceneMembershipAsync(mappable.CommandString, d.Id);
                    sceneMembership[d.Id] = membership;
                }
            }

            StateHasChanged();

        }

        void IDisposable.Dispose()
        {
            // Unhooks both handlers so the services stop calling into this component once it is
            // gone.
            stateService.StateChange -= StateHasChanged;
            dataService.SceneAdoptionRelease -= Refresh;
        }
        private async Task SceneClick(Scene scene, bool isMember)
        {
            // A scene where every object is a member is toggled off by releasing each member; any
            // other state adopts the objects not yet in it.
            if (isMember)
            {
                isMember = !isMember;
                if (Data is not null)
                {
                    foreach (IDataObject? d in Data)
                    {
                        //cannot manage scene
                        if (d is not ISceneMember || string.IsNullOrEmpty(scene.Id))
                        {
                            continue;
                        }

                        if (IsSceneMember((ISceneMember)d, scene.Id))
                        {
                            // Builds a scene-scoped release command naming the object's type name
                            // and id.
                            await apiService.SendCommandAsync(ApiCommandHelpers.Release(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id), d?.GetType().Name, d?.Id));
                        }

                        // Membership is reloaded after each object, so the next `IsSceneMember`
                        // check sees the result of the command just sent.
                        await RefreshSceneMembership();
                    }
                }
            }
            else
            {
                isMember = !isMember;
                if (Data is not null)
                {
                    foreach (IDataObject? d in Data)
                    {
                        //cannot manage scene
                        if (d is not ISceneMember || string.IsNullOrEmpty(scene.Id))
                        {
                            continue;
                        }

                        if (!IsSceneMember((ISceneMember)d, scene.Id))
                        {
                            // Builds a scene-scoped adopt command naming the object's type name
                            // and id.
                            await apiService.SendCommandAsync(ApiCommandHelpers.Adopt(ApiCommandHelpers.Scene(ApiCommand.Create(), scene.Id), d?.GetType().Name, d?.Id));
                        }

                        await RefreshSceneMembership();
                    }
                }
            }
        }
    }
}

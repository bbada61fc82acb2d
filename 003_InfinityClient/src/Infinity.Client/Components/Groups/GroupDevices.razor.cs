/*
 * Blazor component code-behind that receives a data object and an optional change callback from
 * its parent, plus injected services; Update re-renders it and then notifies the parent.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Groups
{
    public partial class GroupDevices
    {
		[Parameter]
		public IDataObject Data { get; set; }
		[Parameter]
		public Action OnUpdate { get; set; }

        [Inject]
        private UserService userService { get; set; }
        [Inject]
        private DialogService dialogService { get; set; }
        [Inject]
        private ApiService apiService { get; set; }
        [Inject]
        private DragDropService dragDropService { get; set; }
        [Inject]
        private StateService stateService { get; set; }
        [Inject]
        private DataService dataService { get; set; }

        private void Update()
        {
            StateHasChanged();
            // The null-conditional call skips notification when the parent bound no callback.
            OnUpdate?.Invoke();
        }
    }
}

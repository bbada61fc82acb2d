/*
 * Renders a vertical stack of DashboardButtons for the current selection. The typed button list is
 * looked up in Buttons by the runtime type of the first DataCollection item when the collection
 * has items, otherwise by the type of Data. Each button may first adjust itself through
 * UpdateState. It is drawn only if it is visible and UserService.CheckAccess allows its command
 * string and operators. GlobalButtons are appended after the typed buttons whatever is selected.
 */
using Infinity.Client.Services;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;

namespace Infinity.Client.Components.Buttons;

public class ContextButtons:ComponentBase
{
    [Parameter] public IDataObject?                               Data           { get; set; }
    [Parameter] public IEnumerable<IDataObject>?                     DataCollection { get; set; }
    [Parameter] public List<ContextButton>?                       GlobalButtons  { get; set; }
    [Parameter] public Dictionary<Type, List<ContextButton>>? Buttons        { get; set; }
    
    [Inject] private UserService userService { get; set; } = null!;
    
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "flex flex-col gap-1 min-w-[100px]");
        // A non-empty collection takes precedence: Data is ignored whenever DataCollection has
        // items, even if no buttons are registered for the first item's type.
        if (DataCollection != null && DataCollection.Any())
        {
       
            // Only the first item picks the button set and is passed to UpdateState, so a
            // mixed-type collection still gets the first item's buttons.
            var first = DataCollection.First();
            
            if (Buttons != null && Buttons.ContainsKey(first.GetType()))
        {
            var buttons = Buttons[first.GetType()];
            
            if(buttons != null)
                foreach (var button in buttons)
                {
                    // UpdateState runs before the visibility check, so changes it makes to
                    // IsVisible, IsEnabled, Text or Colour apply on this same render.
                    if (button.UpdateState != null)
                    {
                        button.UpdateState(button, first);
                    }

                    if (button.IsVisible && userService.CheckAccess(button.CommandString, button.CommandOperators))
                    {
                        // Each group uses its own sequence numbers (2–7, 8–13, 14–19) so the
                        // renderer's diff can tell the three groups apart.
                        __builder.OpenComponent<DashboardButton>(2);
                        __builder.AddComponentParameter(3, "IsEnabled", button.IsEnabled);
                        __builder.AddComponentParameter(4, "ForegroundColour", (button.Colour ?? "dashboard-button-default"));
                        __builder.AddComponentParameter(5, "Text", button.Text);
                        // The foreach variable is fresh on each iteration, so every callback
                        // invokes its own button's Action.
                        __builder.AddComponentParameter(6, "OnClick", EventCallback.Factory.Create(this, () =>
                        {
                            // In the collection case the click passes null to Action, not the
                            // first item.
                            button.Action?.Invoke(null);
                        }));
                        __builder.AddComponentParameter(7, "DataId", button.DataId);
                        __builder.CloseComponent();
                    }
                }
            

        }
        }else if (Data != null && Buttons != null && Buttons.ContainsKey(Data.GetType()))
        {
            // Reached only when DataCollection is null or empty; the single Data object goes to
            // both UpdateState and Action.
            var buttons = Buttons[Data.GetType()];
            
            if(buttons != null)
                foreach (var button in buttons)
                {
                    if (button.UpdateState != null)
                    {
                        button.UpdateState(button, Data);
                    }

                    if (button.IsVisible && userService.CheckAccess(button.CommandString, button.CommandOperators))
                    {
                        __builder.OpenComponent<DashboardButton>( 8);
                        __builder.AddComponentParameter(9, "IsEnabled", button.IsEnabled);
                        __builder.AddComponentParameter(10, "ForegroundColour", (button.Colour ?? "dashboard-button-default"));
                        __builder.AddComponentParameter(11, "Text", button.Text);
                        __builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, () =>
                        {
                            button.Action?.Invoke(Data);
                        }));
                        __builder.AddComponentParameter(13, "DataId", button.DataId);
                        __builder.CloseComponent();
                    }
                }
        }
            
        
        if (GlobalButtons != null)
            foreach (var button in GlobalButtons)
            {
                // Here visibility and access are checked before UpdateState, which receives null,
                // so a change it makes to IsVisible only shows on the next render.
                if (button.IsVisible && userService.CheckAccess(button.CommandString, button.CommandOperators))
                {
                    if (button.UpdateState != null)
                    {
                        button.UpdateState(button, null);
                    }

                    __builder.OpenComponent<DashboardButton>(14);
                    __builder.AddComponentParameter(15, "IsEnabled", button.IsEnabled);
                    __builder.AddComponentParameter(16, "ForegroundColour", (button.Colour ?? "dashboard-button-default"));
                    __builder.AddComponentParameter(17, "Text", button.Text);
                    __builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () =>
                    {
                        button.Action?.Invoke(null);
                    }));
                    __builder.AddComponentParameter(19, "DataId", button.DataId);
                    __builder.CloseComponent();
                }
            }


        
        
        __builder.CloseElement();
    }


    
}

using Infinity.Client.Services;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Infinity.Client.Components;

/// <summary>
/// Wraps its child content in a drop target and cascades itself to descendants, which can then send
/// commands against Parent or Parents.
/// </summary>
public class DragDropCommand : ComponentBase
{
    [Parameter]
    public RenderFragment ChildContent { get; set; }

    [Inject] private UserService userService { get; set; }
    [Parameter]
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// Command to send
    /// </summary>
    [Parameter]
    public CommandStrings CommandString { get; set; }

    /// <summary>
    /// Command to send when a "drop in(ish)" action takes place. This should be
    /// - Command.New if the parent item is a "list" type item
    /// - Command.Update if the parent item is a "detail" item (IE Employees, the "detail" of an Employee is Employee itself)
    /// </summary>
    [Parameter]
    public CommandOperators DropInCommandOperator { get; set; }
    /// <summary>
    /// Command to send when a "drag out(ish)" action takes place. This should be
    /// - Command.Remove if the parent item is a "list" type item
    /// - Command.Update if the parent item is a "detail" item (IE Employees, the "detail" of an Employee is Employee itself)
    /// </summary>
    [Parameter]
    public CommandOperators DragOutCommandOperator { get; set; }

    /// <summary>
    /// This is the "parent" item to attach new things to
    /// </summary>
    [Parameter]
    public IDataObject Parent { get; set; }

    /// <summary>
    /// This is the multi "parent" item to attach new things to
    /// </summary>
    [Parameter]
    public List<IDataObject> Parents { get; set; }

    /// <summary>
    /// List of acceptable item types.
    /// For example Configure.CommandStrings.Employee would be acceptable
    /// </summary>
    [Parameter]
    public List<CommandStrings> AcceptableItemTypes { get; set; }

    /// <summary>
    /// Extra parameters to be sent with the command
    /// </summary>
    [Parameter]
    public Dictionary<string, object> ExtraParameters { get; set; } = null;

    /// <summary>
    /// The item name to save as. That is item.group (item,"string")
    /// Or the item.Update(item,"string") or item.Remove("string")
    /// </summary>
    [Parameter]
    public string ItemNameOverride { get; set; }
    [Parameter]
    public string GroupKey { get; set; }

    [Parameter]
    public bool GroupIgnoreDragOut { get; set; } = false;

    public static object AutoId = new object();

    [Inject] private DialogService dialogService { get; set; }

    [Inject] private DragDropService dragDropService { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        // display: contents keeps the wrapper div out of layout, so it only serves as the drop
        // handler.
        builder.AddAttribute(1, "style", "display: contents;");
        builder.AddAttribute(2, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, OnDrop));
        builder.OpenComponent<CascadingValue<DragDropCommand>>(3);
        builder.AddAttribute(4, "Value", this);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content => content.AddContent(6, ChildContent)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task OnDrop(DragEventArgs args)
    {
        // The service is told the drop is handled before the command is passed on.
        dragDropService.Handled();

        await dragDropService.DroppedCommand(this);

    }
    [Inject] private ApiService apiService { get; set; }

    /// <summary>
    /// A drop-in uses DropInCommandOperator, and a drag-out uses DragOutCommandOperator.
    /// </summary>
    public async Task PerformDropInWork(List<IDataObject> items)
    {
        await PerformWork(items, true);
    }

    public async Task PerformDragOutWork(List<IDataObject> items)
    {
        await PerformWork(items, false);
    }

    public async Task PerformWork(List<IDataObject> items, bool isDropIn)
    {
        if (!IsEnabled)
        {
            dialogService.ShowMessageBox("Drag drop", "You don't have permission");
            return;
        }

        // A missing or empty item list, or no acceptable types, ends silently without a message
        // and without OnDrag.
        if (items == null || items.Count == 0 || AcceptableItemTypes == null)
        {
            return;
        }

        // Access is checked as Update on CommandString whatever operator is then sent.
        if (!userService.CheckAccess(CommandString, CommandOperators.Update))
        {
            dialogService.ShowMessageBox("Drag drop", "You don't have permission");
            return;
        }

List<IDataObject> parentValues = [];

        // Parents wins over Parent when any of them has an Id; entries with an empty Id are
        // skipped.
        if (Parents != null && Parents.Any(p => !string.IsNullOrEmpty(p.Id)))
        {
            parentValues.AddRange(Parents.Where(p => !string.IsNullOrEmpty(p.Id)));
        }
        else if (Parent != null && !string.IsNullOrEmpty(Parent.Id))
        {
parentValues.Add(Parent);
        }

        if (parentValues.Count == 0) 
        {
            return;
        }

        // can't attach employees etc to things
        items.RemoveAll(x => x is not ICommandStringMappable typeCheck || !AcceptableItemTypes.Contains(typeCheck.CommandString));

        if (items.Count > 0)
        {
            foreach (var parentValue in parentValues)
            {
                // One batch is built and sent per parent; for example, 2 parents and 3 items give
                // two SendCommandAsync calls.
                var batchCommands = ApiService.BuildBatchCommands(CommandString, parentValue.Id, isDropIn ? DropInCommandOperator : DragOutCommandOperator, items);

            if (batchCommands != null && batchCommands.Count > 0)
            {
                if (ExtraParameters != null && ExtraParameters.Count > 0)
                {
                    foreach (var extraParameter in ExtraParameters)
                    {
                        foreach (var batchCommand in batchCommands)
                        {
                            batchCommand.Parameters.Add(extraParameter.Key, extraParameter.Value);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(ItemNameOverride))
                {
                    foreach (var batchCommand in batchCommands)
                    {
                        // Takes the first parameter in enumeration order and re-adds its value
                        // under the upper-cased override; for example, an override of "group"
                        // gives the key "GROUP".
                        var originalValue = batchCommand.Parameters.First();
                        batchCommand.Parameters.Remove(originalValue.Key);

                        var newKeyName = ItemNameOverride.ToUpper();
                        batchCommand.Parameters.Add(newKeyName, originalValue.Value);

                    }
                }

                await apiService.SendCommandAsync(batchCommands);
            }
            }
        }

        // Raised after all sends, and also when every item was filtered out, but not after any of
        // the early returns above.
        OnDrag?.Invoke();
    }
    [Parameter]
    public Action OnDrag { get; set; }
}

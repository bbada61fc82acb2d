/*
 * Carries the outcome of a render budget check and maps panel types to their base budgets through
 * a static table. The GetBaseRenderBudget overloads accept a raw number, a panel type or an
 * intercom, and all of them end at the same table lookup.
 */
using Infinity.Shared.Dtos;

namespace Infinity.Shared;

public class RenderBudgetResult
{
    public static readonly Dictionary<PanelTypes, int> RenderBudgets = new()
    {
        { PanelTypes.Unknown, 0 },
        { PanelTypes.Panel, 10 },
        { PanelTypes.Beltpack, 5 },
        { PanelTypes.Expansion, 15 },
        { PanelTypes.Desktop, 10 },
        { PanelTypes.Unused, 0 },
        { PanelTypes.VirtualPanel, 10 },
        { PanelTypes.Commentary, 10 }
    };

    public RenderBudgetResult(int baseBudget, int remainingBudget, string? errorMessage = null, List<Dtos.Renderer>? renderers = null)
    {
        BaseBudget = baseBudget;
        RemainingBudget = remainingBudget;
        ErrorMessage = errorMessage;
        Renderers = renderers;
    }

    public static int GetBaseRenderBudget(int panelType)
    {
        // The number is cast without validation, so a value missing from the table throws from the
        // lookup below.
        return GetBaseRenderBudget((PanelTypes)panelType);
    }

    public static int GetBaseRenderBudget(PanelTypes intercomType)
    {
        // For example, a Beltpack gives 5 and an Expansion gives 15. A type absent from the table
        // throws ArgumentOutOfRangeException.
        if (RenderBudgets.TryGetValue(intercomType, out int budget))
        {
            return budget;
        }
        throw new ArgumentOutOfRangeException(nameof(intercomType));
    }

    public static int GetBaseRenderBudget(Intercom intercom)
    {
        ArgumentNullException.ThrowIfNull(intercom);
        // A null intercom throws before its Type is forwarded to the matching overload.
        return GetBaseRenderBudget(intercom.Type);
    }

    public int BaseBudget { get; }
    public int RemainingBudget { get; }
    public string? ErrorMessage { get; }
    public List<Dtos.Renderer>? Renderers { get; }
}

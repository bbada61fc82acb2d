/*
 * Contract for objects exposing a settable integer render budget.
 */
namespace Infinity.Shared.Dtos;
public interface IRenderer
{
    int RenderBudget { get; set; }
}

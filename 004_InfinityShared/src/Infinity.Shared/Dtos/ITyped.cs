/*
 * Contract exposing an integer type code on implementing objects.
 */
namespace Infinity.Shared.Dtos;
public interface ITyped
{
    int Type { get; set; }
}

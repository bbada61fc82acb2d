/*
 * Contract for objects that record their node as a string.
 */
namespace Infinity.Shared.Dtos;

public interface INodeChild
{
    string Node { get; set; }
}

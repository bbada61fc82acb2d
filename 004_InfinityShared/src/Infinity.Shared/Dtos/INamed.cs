/*
 * Contract for any object carrying a settable string name.
 */
namespace Infinity.Shared.Dtos;

public interface INamed
{
    string Name { get; set; }
}

/*
 * Typed contract adding a key count and a flag for whether a reply key is present.
 */
namespace Infinity.Shared.Dtos;
public interface IHasKeys : ITyped
{
    int KeyCount { get; set; }

    bool HasReplyKey { get; set; }
}

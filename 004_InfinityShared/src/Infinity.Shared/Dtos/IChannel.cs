/*
 * Internal contract for types holding an optional integer channel number.
 */
namespace Infinity.Shared.Dtos;



internal interface IChannel
{
    int? Channel { get; set; }
}

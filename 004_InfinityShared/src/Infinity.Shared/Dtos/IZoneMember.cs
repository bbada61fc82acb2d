/*
 * Zone member contract: a string id plus a mappable command string.
 */
namespace Infinity.Shared.Dtos;

public interface IZoneMember : ICommandStringMappable
{
    string Id { get; set; }
}

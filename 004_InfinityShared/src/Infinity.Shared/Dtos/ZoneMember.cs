/*
 * Identifies a zone member by its command string kind and its Id.
 */
namespace Infinity.Shared.Dtos
{
	public class ZoneMember :ICommandStringMappable
	{
		public CommandStrings CommandString { get; set; }

		public string MemberId { get; set; } = string.Empty;
    }
}

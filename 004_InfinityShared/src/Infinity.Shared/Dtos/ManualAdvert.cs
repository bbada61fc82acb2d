/*
 * Holds IP address and Lwrp port pairs, with a list type that returns every entry whose IpAddress
 * equals the given string. The comparison is exact and ordinal, so differently written forms of
 * the same address do not match.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class ManualAdvertList : List<ManualAdvert>, ICommandStringMappable
{
	[Ignore]
	[JsonIgnore]
	public CommandStrings CommandString => CommandStrings.ManualAdvert;

	/// <summary>
	/// Returns all the ManualAdverts with the specified IpAddress
	/// </summary>
	/// <param name="IpAddress">IpAddress</param>
	public IEnumerable<ManualAdvert> GetManualAdvertByIpAddress(string IpAddress) => this.Where(x => x.IpAddress == IpAddress);
}

public class ManualAdvert : DataObjectBase, ICommandStringMappable
{
	public ManualAdvert(ICommand command = null) : base(command) { }
	public ManualAdvert() { }

	[Ignore][JsonIgnore] public CommandStrings CommandString => CommandStrings.ManualAdvert;

	#region STRUCTURE VARIABLES

	public string IpAddress { get; set; }
	/// <summary>
	/// The port is nullable, so an entry can hold an address without a port.
	/// </summary>
	public int? LwrpPort { get; set; }

	#endregion
}

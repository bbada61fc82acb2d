/*
 * Describes firmware files as data objects with a file name, version and beltpack flag, plus a
 * list type that looks one up by id.
 */
using System.Text.Json.Serialization;
using Infinity.Shared.Dtos.Attributes;

namespace Infinity.Shared.Dtos;

public class FirmwareList : List<Firmware>, ICommandStringMappable
{
    [JsonIgnore]
    [Ignore]
    public CommandStrings CommandString => CommandStrings.Firmware;

    /// <summary>
    /// Returns null when no entry has that id.
    /// </summary>
    public Firmware GetFirmware(string id)
    {
        return this.FirstOrDefault(x => x.Id == id);
    }
}

public class Firmware(ICommand? command = null) : DataObjectBase(command), ICommandStringMappable
{
    public Firmware() : this(null)
    {
    }

    [JsonIgnore]
    [Ignore]
    public new CommandStrings CommandString => CommandStrings.Firmware;

    public string? FileName { get; set; }
    public string? Version { get; set; }
    public bool IsBeltpack { get; set; }
}

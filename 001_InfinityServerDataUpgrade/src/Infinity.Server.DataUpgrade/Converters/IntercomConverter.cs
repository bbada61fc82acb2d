/*
 * Produces shared Intercom models from two kinds of old record: a proper intercom, and a node
 * turned into an intercom. Both overloads start the device offline, not unauthorized, not in error
 * and with firmware marked valid. Both set the web username to "user" and carry over the old
 * password and scene.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;
using Intercom = Infinity.Shared.Dtos.Intercom;
using Node = Infinity.Server.DataUpgrade.Dtos.Node;


namespace Infinity.Server.DataUpgrade;

public static class IntercomConverter
{
    /// <summary>
    /// Keeps the old intercom's firmware, key count, render budget, type, program source and its
    /// reply-key and do-not-render flags, and allows expansions.
    /// </summary>
    public static Intercom Convert(Dtos.Intercom intercom)
    {
        return new Intercom()
        {
            Name = intercom.Name,
            Id = intercom.ID,
            IpAddress = intercom.IPAddress,
            IsManual = PrimativeTypeConverter.StringToBoolean(intercom.IsManual),
            IsOnline = false,
            DoNotRender = PrimativeTypeConverter.StringToBoolean(intercom.DoNotRender),
            IsUnAuthorized = false,
            ExpansionsAllowed = true,
            Firmware = intercom.Firmware,
            HasReplyKey = PrimativeTypeConverter.BoolToBool(intercom.IsReplyKeyEnabled),
            IsErrorState = false,
            IsFirmwareUpdating = false,
            IsLink = false,
            IsFirmwareValid = true,
            IsLowPriorityRenderer = false,
            KeyCount = PrimativeTypeConverter.StringToInt(intercom.NumberOfKeys),
            LastError = null,
            LastSceneAction = intercom.LastSceneAction,
            ProgramSource = intercom.ProgramSource,
            RenderBudget = PrimativeTypeConverter.IntToInt(intercom.RenderBudget),
            SceneId = DataMigrator.Nullify(intercom.Scene),
            Type = PrimativeTypeConverter.StringToInt(intercom.Type),
            WebPassword = intercom.Password,
            WebUsername = "user"
        };
    }

    /// <summary>
    /// Nothing intercom-specific is read from the node. Firmware and program source are null, key
    /// count and render budget are 0, expansions are not allowed, and Type is fixed at 5.
    /// </summary>
    public static Intercom Convert(Node node)
    {
        return new Intercom
        {
            Name = node.Name,
            Id = node.ID,
            IpAddress = node.IPAddress,
            IsManual = PrimativeTypeConverter.StringToBoolean(node.IsManual),
            IsOnline = false,
            DoNotRender = false,
            IsUnAuthorized = false,
            ExpansionsAllowed = false,
            Firmware = null,
            HasReplyKey = false,
            IsErrorState = false,
            IsFirmwareUpdating = false,
            IsLink = false,
            IsFirmwareValid = true,
            IsLowPriorityRenderer = false,
            KeyCount = 0,
            LastError = null,
            LastSceneAction = node.LastSceneAction,
            ProgramSource = null,
            RenderBudget = 0,
            SceneId = DataMigrator.Nullify(node.Scene),
            Type = 5,
            WebPassword = node.Password,
            WebUsername = "user"
        };
    }
}

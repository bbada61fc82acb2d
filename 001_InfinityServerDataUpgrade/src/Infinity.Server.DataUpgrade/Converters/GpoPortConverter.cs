/*
 * Converts an old GPO port record into the shared GpoPort, resolving the node ID through
 * DataMigrator against the new database for both Node and IsIntercom.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade;

public static class GpoPortConverter
{
    public static GpoPort Convert(Dtos.GPOPort gpoPort, Data newDatabase)
    {
        // Pin states are not read from the old record. Each pin gets CalculateGpoPinState(null),
        // which yields Unknown.
        GpoPort supportPackage = new()
        {
            Id = gpoPort.ID,
            Index = PrimativeTypeConverter.StringToInt(gpoPort.Index),
            IsIntercom = DataMigrator.IsIntercom(DataMigrator.CorrectNodeId(gpoPort.NodeID, newDatabase), newDatabase),
            IsManual = PrimativeTypeConverter.StringToBoolean(gpoPort.IsManual),
            IsTemp = PrimativeTypeConverter.BoolToBool(gpoPort.IsTemp),
            LastSceneAction = gpoPort.LastSceneAction,
            Node = DataMigrator.CorrectNodeId(gpoPort.NodeID, newDatabase),
            Pin1 = CalculateGpoPinState(null),
            Pin2 = CalculateGpoPinState(null),
            Pin3 = CalculateGpoPinState(null),
            Pin4 = CalculateGpoPinState(null),
            Pin5 = CalculateGpoPinState(null),
            SceneId = DataMigrator.Nullify(gpoPort.Scene)
        };
        return supportPackage;
    }

    /// <summary>
    /// Matching ignores case: "H" gives High and "L" gives Low. Everything else, including null,
    /// gives Unknown.
    /// </summary>
    private static GpoPinStates CalculateGpoPinState(string? state)
    {
        return state?.ToUpper() switch
        {
            "H" => GpoPinStates.High,
            "L" => GpoPinStates.Low,
            _ => GpoPinStates.Unknown
        };
    }
}

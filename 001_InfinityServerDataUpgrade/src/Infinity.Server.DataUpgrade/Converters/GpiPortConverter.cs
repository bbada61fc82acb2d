/*
 * Converts an old GPI port record into the shared GpiPort. The node ID is resolved through
 * DataMigrator against the new database, and each of the five pin-state strings is decoded.
 */
using System;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade;

public static class GpiPortConverter
{
    public static GpiPort Convert(Dtos.GPIPort gpiPort, Data newDatabase)
    {
        // CorrectNodeId runs twice with the same inputs, once for IsIntercom and once for Node.
        // Both fields therefore reflect the corrected ID, not the raw one.
        GpiPort supportPackage = new()
        {
            Id = gpiPort.ID,
            Index = PrimativeTypeConverter.StringToInt(gpiPort.Index),
            IsIntercom = DataMigrator.IsIntercom(DataMigrator.CorrectNodeId(gpiPort.NodeID, newDatabase), newDatabase),
            IsManual = PrimativeTypeConverter.StringToBoolean(gpiPort.IsManual),
            IsTemp = PrimativeTypeConverter.BoolToBool(gpiPort.IsTemp),
            LastSceneAction = gpiPort.LastSceneAction,
            Node = DataMigrator.CorrectNodeId(gpiPort.NodeID, newDatabase),
            Pin1 = CalculateGpiPinState(gpiPort.Pin1),
            Pin2 = CalculateGpiPinState(gpiPort.Pin2),
            Pin3 = CalculateGpiPinState(gpiPort.Pin3),
            Pin4 = CalculateGpiPinState(gpiPort.Pin4),
            Pin5 = CalculateGpiPinState(gpiPort.Pin5),
            SceneId = DataMigrator.Nullify(gpiPort.Scene)
        };
        return supportPackage;
    }

    /// <summary>
    /// Matching ignores case: "h" or "H" gives High and "l" or "L" gives Low. Null, empty or any
    /// other text gives Unknown.
    /// </summary>
    private static GpiPinStates CalculateGpiPinState(string? state)
    {
        return state?.ToUpper() switch
        {
            "H" => GpiPinStates.High,
            "L" => GpiPinStates.Low,
            _ => GpiPinStates.Unknown
        };
    }
}

/*
 * Maps one old-format destination record onto the shared Destination model in a single object
 * initializer. String fields become ints and booleans through PrimativeTypeConverter, and BitRate
 * and IsIntercom are reset to 0 and false.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;
using Destination = Infinity.Shared.Dtos.Destination;
using Intercom = Infinity.Shared.Dtos.Intercom;
using Node = Infinity.Shared.Dtos.Node;

namespace Infinity.Server.DataUpgrade;

public static class DestinationConverter
{
    public static Destination Convert(Dtos.Destination destination)
    {
        // Node falls back to NodeID only when Node is null. SapEnabled is true only for the exact
        // string "1", so "true" or "01" map to false.
        return new Destination()
        {
            Id = destination.ID,
            BitRate = 0,
            Channel = PrimativeTypeConverter.StringToInt(destination.Channel),
            Enabled = PrimativeTypeConverter.BoolToBool(destination.IsEnabled),
            Index = PrimativeTypeConverter.StringToInt(destination.Index),
            Node = destination.Node ?? destination.NodeID,
            IsManual = PrimativeTypeConverter.StringToBoolean(destination.IsManual),
            IsTemp = destination.IsTemp,
            LastSceneAction = destination.LastSceneAction,
            Name = destination.Name,
            SapEnabled = destination.SAPEnable == "1",
            SceneId = DataMigrator.Nullify(destination.Scene),
            IsIntercom = false,
        };
    }
}

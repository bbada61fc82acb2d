/*
 * Maps an old source record onto the shared Source. Text fields are parsed to numbers and flags,
 * the owning node falls back from Node to NodeID, and BitRate is fixed at 0 and IsIntercom at
 * false.
 */
namespace Infinity.Server.DataUpgrade
{
    using System;

    using Infinity.Shared.Dtos;

    public static class SourceConverter
    {
        public static Source Convert(Dtos.Source source)
        {
            var returnSource = new Source();
            returnSource.Id = source.ID;
            returnSource.BitRate = 0;
            returnSource.Channel = source.Channel.StringToInt();
            returnSource.Enabled = source.IsEnabled.BoolToBool();
            returnSource.Index = source.Index.StringToInt();
            returnSource.Node = source.Node ?? source.NodeID;
            returnSource.IsIntercom = false;
            returnSource.Name = source.Name;
            returnSource.SceneId = DataMigrator.Nullify(source.Scene);
            returnSource.IsManual = source.IsManual.StringToBoolean();
            returnSource.IsTemp = source.IsTemp.BoolToBool();
            returnSource.LastSceneAction = source.LastSceneAction;
            // The delay is parsed as an integer before the float cast, so "0.5" fails to parse and
            // becomes 0.
            returnSource.VoxDelay = (float)source.VoxDelay.StringToInt();
            // Only the exact string "1" counts as on; "true" or null give false.
            returnSource.VoxOn = source.VoxOn == "1";
            returnSource.VoxGating = source.VoxGating == "1";
            returnSource.VoxIndicaton = source.VoxIndication == "1";
            returnSource.VoxThreshold = source.VoxThreshold.StringToInt();
            returnSource.MulticastAddress = source.MulticastAddress;
            return returnSource;
        }
    }
}

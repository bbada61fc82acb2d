/*
 * Converts an old intercom GPO function key into a GpoFixedFunction, parsing the manual flag and
 * index from strings and marking the key as not key-indexed.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade;

public static class GpoFixedFunctionConverter
{
    public static GpoFixedFunction Convert(IntercomGPOFunctionKey gpoFunctionKey)
    {
        // A null or empty Scene becomes a null SceneId, so an empty string is never stored as a
        // scene reference.
        return new GpoFixedFunction()
        {
            Id = gpoFunctionKey.ID,
            Function = gpoFunctionKey.Function,
            Name = gpoFunctionKey.Name,
            IsManual = PrimativeTypeConverter.StringToBoolean(gpoFunctionKey.IsManual),
            Index = PrimativeTypeConverter.StringToInt(gpoFunctionKey.Index),
            IntercomId = gpoFunctionKey.Intercom,
            IsKeyIndexed = false,
            SceneId = string.IsNullOrEmpty(gpoFunctionKey.Scene) ? null : gpoFunctionKey.Scene
        };
    }
}

/*
 * Converts an old intercom GPI function key into a GpiFixedFunction, parsing the manual flag and
 * index from strings and marking the key as not key-indexed.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade;

public static class GpiFixedFunctionConverter
{
    public static GpiFixedFunction Convert(IntercomGPIFunctionKey gpiFunctionKey)
    {
        // A null or empty Scene becomes a null SceneId, so an empty string is never stored as a
        // scene reference.
        return new GpiFixedFunction()
        {
            Id = gpiFunctionKey.ID,
            Function = gpiFunctionKey.Function,
            Name = gpiFunctionKey.Name,
            IsManual = PrimativeTypeConverter.StringToBoolean(gpiFunctionKey.IsManual),
            Index = PrimativeTypeConverter.StringToInt(gpiFunctionKey.Index),
            IntercomId = gpiFunctionKey.Intercom,
            IsKeyIndexed = false,
            SceneId = string.IsNullOrEmpty(gpiFunctionKey.Scene) ? null : gpiFunctionKey.Scene
        };
    }
}

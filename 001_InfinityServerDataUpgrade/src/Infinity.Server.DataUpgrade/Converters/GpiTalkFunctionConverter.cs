/*
 * Builds a talk-assigned GpiFunction straight from an old GPIO talk key, with no device or port
 * lookup, so Trigger, Out, Pin, Port and SceneId stay at their defaults. Unlike ConvertTalkKey, it
 * takes IsManual from the old record.
 */
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared;
using Infinity.Shared.Dtos;

namespace Infinity.Server.DataUpgrade;

public static class GpiTalkFunctionConverter
{
    public static GpiFunction Convert(IntercomGPIOTalkKey gpiTalkFunctionKey)
    {
        return new GpiFunction()
        {
            Id = gpiTalkFunctionKey.ID,
            IsManual = PrimativeTypeConverter.StringToBoolean(gpiTalkFunctionKey.IsManual),
            IntercomId = gpiTalkFunctionKey.Intercom,
            Index = gpiTalkFunctionKey.Index,
            IsAssignedtoListen = false,
            IsAssignedToTalk = true,
            Mode = "normal",
            IsIntercom = true,
            LastSceneAction = gpiTalkFunctionKey.LastSceneAction,
            Node = gpiTalkFunctionKey.NodeID
        };
    }
}

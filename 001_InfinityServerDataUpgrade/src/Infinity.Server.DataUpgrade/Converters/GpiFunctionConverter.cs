/*
 * Turns old intercom GPIO listen and talk keys into GpiFunction entries that map a physical input
 * pin to a keypress memory path. Each method first resolves the owning device in the new database,
 * so its Nodes and Intercoms must already be filled. It then finds the referenced GPI port in the
 * old database by AssignmentID. The two methods differ only in the listen/talk flags and in the
 * "l" or "t" suffix on Out.
 */
using System.Linq;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Intercom = Infinity.Shared.Dtos.Intercom;
using Node = Infinity.Shared.Dtos.Node;

namespace Infinity.Server.DataUpgrade;

public static class GpiFunctionConverter
{
    /// <summary>
    /// The key is dropped (null returned) in three cases: no node or intercom matches NodeID, the
    /// old database has no GPIPorts list, or no port has the key's AssignmentID.
    /// </summary>
    public static GpiFunction? ConvertListenKey(IntercomGPIOListenKey x, Database oldDatabase, Data newDatabase)
    {
        Node? node = newDatabase.Nodes.GetNode(x.NodeID);
        // An empty Scene is passed to the lookup as null rather than as an empty string.
        Intercom? intercom = newDatabase.Intercoms.GetIntercom(x.NodeID, string.IsNullOrEmpty(x.Scene) ? null : x.Scene);

        // A node match takes precedence over an intercom match. The device is used only for its IP
        // address in Trigger.
        IDevice? device = node ?? (IDevice)intercom;

        GPIPort? gpiPort = oldDatabase.GPIPorts?.FirstOrDefault(y => y.ID == x.AssignmentID);
        if (device != null && gpiPort != null)
        {
            GpiFunction gpiFunction = new()
            {
                Id = x.ID,
                Index = x.Index,
                IntercomId = x.Intercom,
                IsAssignedtoListen = true,
                IsAssignedToTalk = false,
                IsIntercom = true,
                IsManual = false,
                LastSceneAction = x.LastSceneAction,
                Node = x.NodeID,
                Mode = "normal",
                Trigger =
                    $"{device.IpAddress}/{gpiPort.Index}/{x.Pin}",
                Out = "/mem/keypress/" + x.Index + "l",
                OutActiveValue = 1,
                OutInactiveValue = 0,
                Pin = PrimativeTypeConverter.StringToInt(x.Pin),
                Port = PrimativeTypeConverter.StringToInt(gpiPort.Index),
                SceneId = DataMigrator.Nullify(x.Scene)
            };
            return gpiFunction;
        }

        return null;
    }

    /// <summary>
    /// Uses the same lookup and drop rules as ConvertListenKey, but flags the entry as talk, so key
    /// Index 7 gives Out "/mem/keypress/7t".
    /// </summary>
    public static GpiFunction? ConvertTalkKey(IntercomGPIOTalkKey x, Database oldDatabase, Data newDatabase)
    {
        Node? node = newDatabase.Nodes.GetNode(x.NodeID);
        Intercom? intercom = newDatabase.Intercoms.GetIntercom(x.NodeID, string.IsNullOrEmpty(x.Scene) ? null : x.Scene);

        IDevice? device = node ?? (IDevice)intercom;

        GPIPort? gpiPort = oldDatabase.GPIPorts?.FirstOrDefault(y => y.ID == x.AssignmentID);
        if (device != null && gpiPort != null)
        {
            GpiFunction gpiFunction = new()
            {
                Id = x.ID,
                Index = x.Index,
                IntercomId = x.Intercom,
                IsAssignedtoListen = false,
                IsAssignedToTalk = true,
                IsIntercom = true,
                IsManual = false,
                LastSceneAction = x.LastSceneAction,
                Node = x.NodeID,
                Mode = "normal",
                Trigger =
                    $"{device.IpAddress}/{gpiPort.Index}/{x.Pin}",
                Out = "/mem/keypress/" + x.Index + "t",
                OutActiveValue = 1,
                OutInactiveValue = 0,
                Pin = PrimativeTypeConverter.StringToInt(x.Pin),
                Port = PrimativeTypeConverter.StringToInt(gpiPort.Index),
                SceneId = DataMigrator.Nullify(x.Scene)
            };
            return gpiFunction;
        }

        return null;
    }
}

/*
 * Turns old intercom GPIO listen and talk keys into GpoFunction entries that drive a physical
 * output pin from a keypress memory path, the reverse direction of the GPI converter. Each method
 * first resolves the owning device in the new database, so its Nodes and Intercoms must already be
 * filled. It then finds the GPO port in the old database by AssignmentID. The methods differ only
 * in the listen/talk flags and in the "l" or "t" suffix on Trigger.
 */
using System.Linq;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared;
using Infinity.Shared.Dtos;
using Intercom = Infinity.Shared.Dtos.Intercom;
using Node = Infinity.Shared.Dtos.Node;

namespace Infinity.Server.DataUpgrade;

public static class GpoFunctionConverter
{
    /// <summary>
    /// The key is dropped (null returned) in three cases: no node or intercom matches NodeID, the
    /// old database has no GPOPorts list, or no port has the key's AssignmentID.
    /// </summary>
    public static GpoFunction? ConvertListenKey(IntercomGPIOListenKey x, Database oldDatabase, Data newDatabase)
    {
        Node? node = newDatabase.Nodes.GetNode(x.NodeID);
        // An empty Scene is passed to the lookup as null rather than as an empty string.
        Intercom? intercom = newDatabase.Intercoms.GetIntercom(x.NodeID, string.IsNullOrEmpty(x.Scene) ? null : x.Scene);

        // A node match takes precedence over an intercom match. The device is used only for its IP
        // address in Out.
        IDevice? device = node ?? (IDevice)intercom;

        GPOPort? gpoPort = oldDatabase.GPOPorts?.FirstOrDefault(y => y.ID == x.AssignmentID);
        if (device != null && gpoPort != null)
        {
            GpoFunction gpoFunction = new()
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
                Trigger = "/mem/keypress/" + x.Index +"l",
                Out =
                    $"{device.IpAddress}/{gpoPort.Index}/{x.Pin}",
                OutActiveValue = 1,
                OutInactiveValue = 0,
                Pin = PrimativeTypeConverter.StringToInt(x.Pin),
                Port = PrimativeTypeConverter.StringToInt(gpoPort.Index),
                SceneId = DataMigrator.Nullify(x.Scene)
            };
            return gpoFunction;
        }

        return null;
    }
    
    /// <summary>
    /// Uses the same lookup and drop rules as ConvertListenKey, but flags the entry as talk, so key
    /// Index 7 gives Trigger "/mem/keypress/7t".
    /// </summary>
    public static GpoFunction? ConvertTalkKey(IntercomGPIOTalkKey x, Database oldDatabase, Data newDatabase)
    {
        Node? node = newDatabase.Nodes.GetNode(x.NodeID);
        Intercom? intercom = newDatabase.Intercoms.GetIntercom(x.NodeID, string.IsNullOrEmpty(x.Scene) ? null : x.Scene);

        IDevice? device = node ?? (IDevice)intercom;

        GPOPort? gpoPort = oldDatabase.GPOPorts?.FirstOrDefault(y => y.ID == x.AssignmentID);
        if (device != null && gpoPort != null)
        {
            GpoFunction gpoFunction = new()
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
                Trigger = "/mem/keypress/" + x.Index + "t",
                Out =
                    $"{device.IpAddress}/{gpoPort.Index}/{x.Pin}",
                OutActiveValue = 1,
                OutInactiveValue = 0,
                Pin = PrimativeTypeConverter.StringToInt(x.Pin),
                Port = PrimativeTypeConverter.StringToInt(gpoPort.Index),
                SceneId = DataMigrator.Nullify(x.Scene)
            };
            return gpoFunction;
        }

        return null;
    }
}

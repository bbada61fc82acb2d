/*
 * Converts an old group into the shared Group, splitting the old single Intercoms list into real
 * intercoms and virtual ports by the "Virtual_Port" name prefix. Talk and listen roles both start
 * as Listen, and GetVolume starts at 0.
 */
using System.Collections.Generic;
using System.Linq;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;
using Group = Infinity.Shared.Dtos.Group;

namespace Infinity.Server.DataUpgrade;

public static class GroupConverter
{
    public static Group Convert(Dtos.Group group)
    {
        return new Group()
        {
            Id = group.ID,
            BackgroundColour = group.BackgroundColour,
            Destinations = group.Destinations,
            ForegroundColour = group.ForegroundColour,
            Intercoms = CalculateIntercoms(group),
            IsManual = PrimativeTypeConverter.StringToBoolean(group.IsManual),
            SceneId = DataMigrator.Nullify(group.Scene),
            T = RoleTL.Listen,
            L = RoleTL.Listen,
            LastSceneAction = group.LastSceneAction,
            Name = group.Name,
            Sources = group.Sources,
            VirtualPorts = CalculateVirtualPorts(group),
            GetVolume = 0
        };
    }

    /// <summary>
    /// A null list stays null. Example: ["IC1", "Virtual_Port2"] gives ["IC1"] here and
    /// ["Virtual_Port2"] from CalculateVirtualPorts, so each entry lands in exactly one of the two
    /// lists.
    /// </summary>
    private static List<string>? CalculateIntercoms(Dtos.Group group)
    {
        List<string>? intercoms =  group.Intercoms;

        if (intercoms == null)
        {
            return null;
        }
        return intercoms.Where(x => !x.StartsWith("Virtual_Port")).ToList();
    }
    
    /// <summary>
    /// Keeps only the entries that start with "Virtual_Port", the complement of CalculateIntercoms.
    /// </summary>
    private static List<string>? CalculateVirtualPorts(Dtos.Group group)
    {
        List<string>? intercoms =  group.Intercoms;

        if (intercoms == null)
        {
            return null;
        }
        return intercoms.Where(x => x.StartsWith("Virtual_Port")).ToList();
    }
}

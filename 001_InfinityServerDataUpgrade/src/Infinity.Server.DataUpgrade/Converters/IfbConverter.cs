/*
 * Converts an old IFB record into the shared Ifb. Program and reverse sources are copied as they
 * are, and the four priority-dim strings are parsed into ints. The four per-level intercom lists
 * are regrouped into one dictionary keyed by level.
 */
using System.Collections.Generic;
using System.Linq;
using Infinity.Server.DataUpgrade.Dtos;
using Infinity.Shared.Dtos;
using IFB = Infinity.Server.DataUpgrade.Dtos.IFB;

namespace Infinity.Server.DataUpgrade;

public static class IfbConverter
{
    public static Ifb Convert(IFB ifb)
    {
        string? programSource = ifb.ProgramSource;
        string? reverseSource = ifb.ReverseSource;
        
        Ifb convertedIfb = new()
        {
            Id = ifb.ID,
            BackgroundColour = ifb.BackgroundColour,
            Destinations = ifb.Destinations,
            ForegroundColour = ifb.ForegroundColour,
            IsManual = PrimativeTypeConverter.StringToBoolean(ifb.IsManual),
            SceneId = DataMigrator.Nullify(ifb.Scene),
            LastSceneAction = ifb.LastSceneAction,
            Name = ifb.Name,
            Intercoms = CalculateIntercoms(ifb),
            ProgramSource = programSource,
            Proirity1Dim = PrimativeTypeConverter.StringToInt(ifb.PriorityDim1),
            Proirity2Dim = PrimativeTypeConverter.StringToInt(ifb.PriorityDim2),
            Proirity3Dim = PrimativeTypeConverter.StringToInt(ifb.PriorityDim3),
            Proirity4Dim = PrimativeTypeConverter.StringToInt(ifb.PriorityDim4),
            ReverseSource = reverseSource
        };
        return convertedIfb;
    }

    private static string? CalculateProgramSource(IFB ifb)
    {
        return ifb.Sources is {Count: > 0} ? ifb.Sources.First() : null;
    }

    /// <summary>
    /// The result always holds keys 1 to 4, and a null level list becomes an empty list, so readers
    /// can index any level without a null or missing-key check. Example: with only IntercomsLevel2
    /// = ["A"] set, the result is {1: [], 2: ["A"], 3: [], 4: []}.
    /// </summary>
    private static Dictionary<int, List<string>> CalculateIntercoms(IFB ifb)
    {
        return new Dictionary<int, List<string>>()
        {
            { 1, ifb.IntercomsLevel1 ?? new List<string>() },
            { 2, ifb.IntercomsLevel2 ?? new List<string>() },
            { 3, ifb.IntercomsLevel3 ?? new List<string>() },
            { 4, ifb.IntercomsLevel4 ?? new List<string>() }
        };
    }
}

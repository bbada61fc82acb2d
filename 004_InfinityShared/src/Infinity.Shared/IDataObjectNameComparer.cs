/*
 * Orders data objects by Name in natural order. Null objects and null names sort first, runs of
 * digits compare by numeric value and other characters compare one at a time ignoring case.
 */
using Infinity.Shared.Dtos;
using System.Collections.Generic;

namespace Infinity.Shared;

public class IDataObjectNameComparer : IComparer<IDataObject>
{
    public int Compare(IDataObject? x, IDataObject? y)
    {
        if (x == null)
        {
            return y == null ? 0 : -1;
        }

        if (y == null)
        {
            return 1;
        }

        string xName = x.Name;
        string? yName = y.Name;

        if (xName == null)
        {
            return yName == null ? 0 : -1;
        }

        if (yName == null)
        {
            return 1;
        }

        int ix = 0;
        int iy = 0;

        while (ix < xName.Length && iy < yName.Length)
        {
            if (char.IsDigit(xName[ix]) && char.IsDigit(yName[iy]))
            {
                // Both digit runs are parsed with long.Parse and each index moves past its run, so
                // "x9" sorts before "x10".
                long numX = ExtractNumber(xName, ref ix);
                long numY = ExtractNumber(yName, ref iy);
                int compareResult = numX.CompareTo(numY);
                if (compareResult != 0)
                    return compareResult;
            }
            else
            {
                // A digit facing a letter goes through this ordinal lower-case comparison, so it
                // sorts by character code.
                int compareResult = char.ToLowerInvariant(xName[ix]).CompareTo(char.ToLowerInvariant(yName[iy]));
                if (compareResult != 0)
                    return compareResult;
                ix++;
                iy++;
            }
        }

        return CompareLengthOrRemainder(xName, yName, ix, iy);
    }

    private static long ExtractNumber(string s, ref int index)
    {
        int start = index;
        while (index < s.Length && char.IsDigit(s[index]))
            index++;
        return long.Parse(s[start..index]);
    }

    private static int CompareLengthOrRemainder(string xName, string yName, int ix, int iy)
    {
        // After the loop at least one name has been consumed, and the one with less left over
        // sorts first. "a1" and "a01" both end with nothing left and compare as equal.
        if (ix >= xName.Length || iy >= yName.Length)
            return (xName.Length - ix).CompareTo(yName.Length - iy);
        return string.Compare(xName[ix..], yName[iy..], StringComparison.OrdinalIgnoreCase);
    }
}

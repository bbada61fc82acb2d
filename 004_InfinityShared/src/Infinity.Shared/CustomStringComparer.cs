/*
 * Orders strings naturally. Letters compare one at a time ignoring case, while runs of digits
 * compare by numeric value, so "item2" sorts before "item10". Null sorts before any string.
 */
using System;
using System.Collections.Generic;

namespace Infinity.Shared
{
    public class CustomStringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                return -1;
            }

            if (y == null)
                return 1;

            int xIndex = 0;
            int yIndex = 0;

            while (xIndex < x.Length && yIndex < y.Length)
            {

                char xChar = char.ToLowerInvariant(x[xIndex]);
                char yChar = char.ToLowerInvariant(y[yIndex]);

                bool isXADigit = char.IsDigit(xChar);
                bool isYADigit = char.IsDigit(yChar);

                // When both sides reach digits, the whole runs are read as numbers. If they are
                // equal, for example "a01" against "a1", the loop continues after both runs.
                if (isXADigit && isYADigit)
                {
                    long xValue = 0;
                    long yValue = 0;

                    while (xIndex < x.Length && char.IsDigit(x[xIndex]))
                    {
                        xValue = xValue * 10 + (x[xIndex] - '0');
                        xIndex++;
                    }

                    while (yIndex < y.Length && char.IsDigit(y[yIndex]))
                    {
                        yValue = yValue * 10 + (y[yIndex] - '0');
                        yIndex++;
                    }

                    if (xValue != yValue)
                        return xValue.CompareTo(yValue); // Return if numbers are different
                }
                else
                {
                    // A digit facing a non-digit sorts first, so "a1" comes before "ab".
                    if (isXADigit) return -1;
                    if (isYADigit) return 1;

                    if (xChar != yChar)
                    {
                        return xChar.CompareTo(yChar);
                    }

                    // Move to the next character in both strings
                    xIndex++;
                    yIndex++;
                }
            }

            // Ties are broken by total length, so "a1" precedes "a01" and "ab" precedes "abc".
            return x.Length.CompareTo(y.Length);

        }
    }
}

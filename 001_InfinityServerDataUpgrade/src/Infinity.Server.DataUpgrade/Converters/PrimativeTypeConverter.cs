/*
 * Extension methods that turn loosely typed values from the old data into plain bools and ints,
 * using false or 0 whenever the input is null or won't parse.
 */
namespace Infinity.Server.DataUpgrade
{
    public static class PrimativeTypeConverter
    {
        public static bool StringToBoolean(this string value)
        {
            // Accepts only "true" or "false" in any letter case, with surrounding whitespace
            // ignored, so "1" or "yes" give false.
            if (bool.TryParse(value, out var isTrue))
            {
                return isTrue;
            }

            return false;
        }

        public static int StringToInt(this string value)
        {
            if (int.TryParse(value, out var number))
            {
                return number;
            }

            return 0;
        }

        public static int IntToInt(this int? value)
        {
            if (value.HasValue)
            {
                return value.Value;
            }

            return 0;
        }

        public static bool BoolToBool(this bool? value)
        {
            if (value.HasValue && value.Value)
            {
                return true;
            }

            return false;
        }
    }
}

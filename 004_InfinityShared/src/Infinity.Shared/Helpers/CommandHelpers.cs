/*
 * Converts command strings and operators between enum values and their text forms in both
 * directions. Each pair of methods has to stay the inverse of the other for text to round-trip.
 */
using System;

namespace Infinity.Shared.Helpers
{
    public static class CommandHelpers
    {
        /// <summary>
        /// Upper-cases the enum name, e.g. CustomColour gives "CUSTOMCOLOUR". StringToCommandString
        /// parses without regard to case, so that text round-trips.
        /// </summary>
        public static string CommandStringToString(this CommandStrings commandString)
        {
            return commandString.ToString().ToUpper();
        }

        public static CommandStrings StringToCommandString(this string command)
        {
            // Unknown names make Enum.Parse throw ArgumentException. A numeric string parses even
            // when no member has that value.
            return (CommandStrings)Enum.Parse(typeof(CommandStrings), command, true);
        }

        /// <summary>
        /// Any operator without a symbol here throws NotImplementedException. Empty maps to the
        /// empty string and AddUpdate to the two-character "+/".
        /// </summary>
        public static string OperatorToString(this CommandOperators commandOperator)
        {
            return commandOperator switch
            {
                CommandOperators.Add => "+",
                CommandOperators.Remove => "-",
                CommandOperators.Release => "~",
                CommandOperators.Adopt => "@",
                CommandOperators.Query => "^",
                CommandOperators.Copy => "|",
                CommandOperators.Empty => "",
                CommandOperators.Update => "/",
                CommandOperators.AddUpdate => "+/",
                _ => throw new NotImplementedException(),
            };
        }

        public static CommandOperators StringToCommandOperators(this string commandOperator)
        {
            return commandOperator switch
            {
                "+" => CommandOperators.Add,
                "-" => CommandOperators.Remove,
                "^" => CommandOperators.Query,
                "@" => CommandOperators.Adopt,
                "~" => CommandOperators.Release,
                "|" => CommandOperators.Copy,
                "" => CommandOperators.Empty,
                "/" => CommandOperators.Update,
                "+/" => CommandOperators.AddUpdate,
                _ => throw new NotImplementedException(),
            };
        }
    }
}

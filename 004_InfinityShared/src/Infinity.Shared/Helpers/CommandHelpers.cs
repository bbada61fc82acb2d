using System;

namespace Infinity.Shared.Helpers
{
    public class CommandHelpers
    {
        public static string CommandStringToString(CommandStrings commandString)
        {
            return commandString.ToString().ToUpper();
        }

        public static CommandStrings StringToCommandString(string command)
        {
            return (CommandStrings)Enum.Parse(typeof(CommandStrings), command, true);
        }

        public static string OperatorToString(CommandOperators commandOperator)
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

        public static CommandOperators StringToCommandOperators(string commandOperator)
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

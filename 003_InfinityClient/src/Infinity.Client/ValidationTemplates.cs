namespace Infinity.Client
{
    /// <summary>
    /// Rules for <see cref="Components.InputField"/>: a pattern the value must match and the message shown when it does not.
    /// </summary>
    public static class ValidationTemplates
    {
        public static readonly (string RuleType, string Message) NOT_EMPTY = (@"\S", "A value is required");
        public static readonly (string RuleType, string Message) LENGTH_LESS_250 = (@"^[\s\S]{0,249}$", "Must be less than 250 characters");
        public static readonly (string RuleType, string Message) IS_NUMBER = (@"^\d+$", "Must be a number");

        private const string Ip = @"((25[0-5]|2[0-4]\d|1?\d?\d)\.){3}(25[0-5]|2[0-4]\d|1?\d?\d)";
        public static readonly (string RuleType, string Message) VALID_IP = ($"^{Ip}$", "Must be an IP address");
        public static readonly (string RuleType, string Message) VALID_IP_RANGE = ($@"^\s*$|^{Ip}(\s*-\s*{Ip})?(\s*,\s*{Ip}(\s*-\s*{Ip})?)*$", "Must be IP addresses or ranges separated by commas");
    }
}

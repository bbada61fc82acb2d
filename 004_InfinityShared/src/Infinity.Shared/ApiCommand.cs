/*
 * Represents one text command made of an operator, an optional id and named parameters, and
 * converts it to and from a single line. Parse splits the line on spaces. The first token becomes
 * CommandString, the second is split on a colon into CommandOperator and Id, and each later token
 * becomes a name:value entry in Parameters under an upper-case name. GetParameter reads those
 * entries back, strips quotes and converts strings or JSON elements to the requested type, and
 * ContainsScene builds on it. AddError marks the command as failed and stores a quoted message
 * under ERROR, which GetParameter unquotes again.
 */
using Infinity.Shared.Helpers;
using Infinity.Shared.Dtos;
using Infinity.Shared.Dtos.Attributes;
using System.Text;
using System.Text.Json;

namespace Infinity.Shared
{
    public class ApiCommand : ICommand
    {
        /// <summary>
        /// Separates the command word, the operator:id pair and each parameter in the serialized
        /// line.
        /// </summary>
        public const char SPLIT_CHAR = ' ';
        /// <summary>
        /// Inside one token, separates the operator from the id, and a parameter name from its
        /// value.
        /// </summary>
        public const char KEY_VALUE_SPLIT_CHAR = ':';

        public const string ERROR_PARAMETER = "ERROR";
        public const string SCENE_ID = "SCENEID";

        public CommandStrings CommandString { get; set; }
        public CommandOperators CommandOperator { get; set; }

        /// <summary>
        /// Names are compared ignoring case, so lookups and the duplicate check in Parse treat
        /// "sceneid" and "SCENEID" as the same key, although Parse stores names upper-cased.
        /// </summary>
        public Dictionary<string, object> Parameters { get; set; } = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public string? Id { get; set; }

        [Ignore]
        public object? Meta { get; set; }
        public bool HasError { get; set; }

        [Ignore]
        public string? Origin { get; set; }

        [Ignore]
        public bool SupressBroadcast { get; set; }

        public bool IsTransactionCommand { get; set; }
        public bool IsDefferedCommand { get; set; }
        public bool RequiresDataRefresh { get; set; }

        public CommandPerformanceMetrics CommandPerformanceMetrics { get; set; } = new CommandPerformanceMetrics();

        public User? CurrentUser { get; set; }

        public bool ContainsScene()
        {
            // GetParameter strips quotes first, so a value written as two double quotes becomes
            // empty and counts as no scene.
            return !string.IsNullOrEmpty(GetParameter<string>(ApiCommand.SCENE_ID));
        }

        public bool ContainsParameter(string parameterName, bool falseIfNull = true)
        {
            ArgumentNullException.ThrowIfNull(parameterName);
            parameterName = parameterName.ToUpper();

            // With falseIfNull false, any present key counts, even one holding null; otherwise a
            // null value counts as absent. Parse stores an empty string for a name given without a
            // value, so such a flag is reported present.
            if(Parameters.TryGetValue(parameterName, out var parameter))
            {
                if (!falseIfNull)
                {
                    return true;
                }

                if(parameter == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        public void AddError(string message)
        {
            // A null or empty message changes nothing, and HasError stays as it was.
            if (!string.IsNullOrEmpty(message))
            {
                this.HasError = true;
                // Quotes inside the message are removed and the whole is wrapped in quotes, so say
                // "hi" is stored as "say hi", which GetParameter strips back to say hi.
                Parameters.AddOrUpdate(ERROR_PARAMETER, $"\"" + message.Replace("\"", string.Empty) + "\"");
            }
        }

        public T? GetParameter<T>(string name)
        {
            T? result = default(T);

            if (!string.IsNullOrEmpty(name))
            {
                // The name is trimmed and upper-cased to match how Parse stores names; an empty
                // name returns default.
                name = name.Trim().ToUpper();

                if (Parameters.TryGetValue(name, out var value))
                {
                    // Every double quote is removed from a string value, not only the surrounding
                    // ones.
                    if (value is string str)
                    {
                        str = str.Replace("\"", string.Empty);
                        value = str;
                    }

                    if (value != null)
                    {
                        var type = typeof(T);
                        var underlyingType = Nullable.GetUnderlyingType(type) ?? type;

                        // Enums are tried first, by member name or numeric text through
                        // Enum.Parse, which throws when the text matches no member; for a nullable
                        // T the underlying enum is used.
                        if (underlyingType.IsEnum)
                        {
                            result = (T)Enum.Parse(underlyingType, value.ToString());
                        }
                        else if (value.GetType() == type)
                        {
                            result = (T)value;
                        }
                        else if (value.GetType() == typeof(JsonElement))
                        {
                            JsonElement element = (JsonElement)value;

                            // JSON scalars are first turned into text: strings unquoted, booleans
                            // as True or False, and numbers as their raw JSON text. Null, object
                            // and array kinds give null here.
                            var jsonValue = element.ValueKind switch
                            {
                                JsonValueKind.String => element.GetString(),
                                JsonValueKind.True => true.ToString(),
                                JsonValueKind.False => false.ToString(),
                                JsonValueKind.Number => element.ToString(),
                                _ => null
                            };

                            // A JSON array is only converted when T is itself an array type;
                            // otherwise the null text above leaves the result at default.
                            if(type.IsArray && element.ValueKind == JsonValueKind.Array)
                            {
                                result = ExtractArray<T>(result, element);
                            }
                            else
                            {
                                if(!string.IsNullOrEmpty(jsonValue))
                                {
                                    jsonValue = jsonValue.Replace("\"", string.Empty);
                                }

                                if (jsonValue != null)
                                {
                                    // The text is converted to the underlying type, so a JSON true
                                    // gives "True" and then true for bool, and 42 gives 42 for
                                    // int?. Text that does not fit the type makes
                                    // Convert.ChangeType throw.
                                    result = (T)Convert.ChangeType(jsonValue, underlyingType);
                                }
                            }
                        }
                        else
                        {
                            // Other values, such as the strings Parse stores, go through
                            // Convert.ChangeType, so "5" read as int gives 5.
                            result = (T)Convert.ChangeType(value, underlyingType);
                        }
                    }
                }
            }
            return result;
        }

        private static T? ExtractArray<T>(T? results, JsonElement jsonElement)
        {
            // Builds an array of T's element type sized to the JSON array and converts each item
            // from its text, so [1,"2"] read as int[] gives {1, 2}. A null conversion is skipped
            // without advancing the index, which leaves default slots at the end. If T has no
            // element type, the passed-in result is returned unchanged.
            var arrayType = typeof(T).GetElementType();

            if (arrayType != null)
            {
                Array array = Array.CreateInstance(arrayType, jsonElement.GetArrayLength());
                var enumerator = jsonElement.EnumerateArray();
                int index = 0;

                foreach (var item in enumerator)
                {
                    var convertedValue = Convert.ChangeType(item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString(), arrayType);

                    if (convertedValue != null)
                    {
                        array.SetValue(convertedValue, index++);
                    }
                }
                results = (T)Convert.ChangeType(array, typeof(T));
            }

            return results;
        }

        /// <summary>
        /// Builds a new command and leaves this instance untouched. For a line of the form command
        /// operator:7 scene:3 mute, Id becomes "7", SCENE holds "3" and MUTE holds an empty string.
        /// It returns null when the split yields no tokens.
        /// </summary>
        public ICommand? Parse(string command)
        {
            var values = StringHelpers.Split(command, SPLIT_CHAR, true);

            if (values.Length > 0)
            {
                var result = new ApiCommand();
                result.CommandString = values[0].StringToCommandString();

                if (values.Length > 1)
                {
                    var secondPair = StringHelpers.Split(values[1], KEY_VALUE_SPLIT_CHAR, true);

                    if (secondPair.Length > 0)
                    {
                        result.CommandOperator = secondPair[0].StringToCommandOperators();
                    }

                    // Id stays null when the second token yields only one part.
                    if (secondPair.Length > 1)
                    {
                        result.Id = secondPair[1];
                    }

                    if (values.Length > 2)
                    {
                        for (int pc = 2; pc < values.Length; pc++)
                        {
                            var parameter = StringHelpers.Split(values[pc], KEY_VALUE_SPLIT_CHAR, true);

                            if (parameter.Length > 0)
                            {
                                // Because the dictionary ignores case, a name repeated in any
                                // casing throws ArgumentException instead of overwriting the first
                                // value.
                                if (!result.Parameters.ContainsKey(parameter[0]))
                                {
                                    if (parameter.Length == 1)
                                    {
                                        result.Parameters.Add(parameter[0].ToUpper(), string.Empty);
                                    }
                                    else
                                    {
                                        result.Parameters.Add(parameter[0].ToUpper(), parameter[1]);
                                    }
                                }
                                else
                                {
                                    throw new ArgumentException(string.Format("Duplicate parameter (" + parameter[0] + " in command " + command));
                                }
                            }
                        }
                    }
                }

                return result;
            }
            return null;
        }

        /// <summary>
        /// Writes the command, then operator:id, then the parameters joined by the same separators
        /// Parse splits on. A null Id leaves nothing between the colon and the space.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append(this.CommandString.CommandStringToString());
            sb.Append(SPLIT_CHAR);
            sb.Append(this.CommandOperator.OperatorToString());
            sb.Append(ApiCommand.KEY_VALUE_SPLIT_CHAR);
            sb.Append(this.Id);
            sb.Append(' ');
            sb.Append(Parameters.ToSeparatedString(SPLIT_CHAR, KEY_VALUE_SPLIT_CHAR));
            return sb.ToString();
        }

        public override string ToString()
        {
            var result = this.Serialize();

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }

            return "...";
        }

        public static ApiCommand Create()
        {
            return new ApiCommand();
        }
    }
}

/*
 * Gives every data object a reflection-driven link to a command's parameter dictionary, along with
 * validation driven by attributes. The constructor first fills static caches for each type: all
 * properties, the properties marked Required, and the properties marked GreaterThan with their
 * thresholds. It then copies this instance's entries from those caches. From and To can only run
 * after that, because both need the cached type. From pulls matching upper-cased parameters into
 * properties, converting each value to the property's type, and To writes the properties back out.
 * ErrorCheck runs both attribute checks and records any failures on the command as an ERROR
 * parameter.
 */
using System.Reflection;
using System.Text;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using Infinity.Shared.Dtos.Attributes;
using Infinity.Shared.Helpers;
using Serilog;
using GreaterThan = Infinity.Shared.Dtos.Attributes.GreaterThan;
 
namespace Infinity.Shared.Dtos;

public abstract partial class DataObjectBase : IDataObject, INamed
{
    /// <summary>
    /// These caches are keyed by concrete type and shared by all instances. propertyInfo and
    /// requiredProperties get an entry for every type seen, but greaterThanProperties only gets one
    /// when the type has at least one GreaterThan property.
    /// </summary>
    private static readonly Dictionary<Type, PropertyInfo[]> propertyInfo = new Dictionary<Type, PropertyInfo[]>();
    private static readonly Dictionary<Type, PropertyInfo[]> requiredProperties = [];
    private static readonly Dictionary<Type, (PropertyInfo, int)[]> greaterThanProperties = [];

    public bool IsManual { get; set; }
    public virtual string? Id { get; set; }

    [JsonIgnore]
    public object? Meta { get; set; }

    /// <summary>
    /// This field is internal so that derived types such as Destination can write it directly,
    /// without going through the StripQuotes call in Name.
    /// </summary>
    internal string? name;

    public string? Name
    {
        get => name;
        // The value passes through StripQuotes before it is stored.
        set => name = value?.StripQuotes();
    }

    /// <summary>
    /// These are this instance's copies of its type's cache entries, set by PrecalculateReflection.
    /// type stays null until then, and From and To will not copy anything without it.
    /// </summary>
    private Type? type;
    private PropertyInfo[]? typeRequiredProperties;
    private (PropertyInfo, int)[]? typeGreaterThanProperties;

    /// <summary>
    /// Returns the shared cached array itself, so callers must not modify it.
    /// </summary>
    public PropertyInfo[] GetPropertyInfo()
    {
        return propertyInfo[GetType()];
    }

    /// <summary>
    /// Starts with the id, then adds the name and the scene id when the object implements INamed or
    /// ISceneMember, each preceded by a space; for example, id d1 named Desk in scene s2 gives d1
    /// Desk s2.
    /// </summary>
    public override string ToString()
    {
        var s = new StringBuilder();

        s.Append(Id);

        if (this is INamed named)
        {
            s.Append($" {named.Name}");
        }
        if (this is ISceneMember inScene)
        {
            s.Append($" {inScene.SceneId}");
        }
        return s.ToString();
    }

    /// <summary>
    /// Fills the caches up front by creating one throwaway instance of every concrete subclass in
    /// this assembly. Each instance gets a fresh ApiCommand, so its constructor also runs From and
    /// To. This relies on every such subclass having a constructor that accepts that command.
    /// </summary>
    public static void PrecalcReflection()
    {
        Assembly.GetExecutingAssembly().GetTypes()
            .Where(x => x.IsClass && !x.IsAbstract && x.IsSubclassOf(typeof(DataObjectBase)))
            .ToList().ForEach(x => _ = Activator.CreateInstance(x, new ApiCommand()));
    }

    public DataObjectBase()
    {
        PrecalculateReflection();
    }

    /// <summary>
    /// The command is applied only after the reflection cache is in place, because From and To read
    /// the cached type.
    /// </summary>
    public DataObjectBase(ICommand? command = null)
    {
        PrecalculateReflection();
        EqualizeCommand(command);
    }

    /// <summary>
    /// From runs before To. The object first takes in the command's parameters, then writes all its
    /// properties back, so afterwards the command carries every property, including defaults it did
    /// not supply. A null command leaves both sides untouched.
    /// </summary>
    public void EqualizeCommand(ICommand? command)
    {
        if (command != null)
        {
            From(command);
            To(command);
        }
    }

    /// <summary>
    /// this is not thread safe
    /// </summary>
    public void PrecalculateReflection()
    {
        type = GetType();

        if (propertyInfo != null && requiredProperties != null && greaterThanProperties != null)
        {
            if (!propertyInfo.ContainsKey(type))
            {
                // The property list, the Required subset and the GreaterThan subset are built once
                // per type, guarded by the propertyInfo key. A type with no GreaterThan properties
                // gets no greaterThanProperties entry.
                propertyInfo.Add(type, type.GetProperties());
                requiredProperties.Add(type,
                    type.GetProperties().Where(prop =>
                        prop.IsDefined(typeof(Required), false)).ToArray());
                var propertiesWithGreaterThan = type.GetProperties().Where(prop => prop.IsDefined(typeof(GreaterThan), false))
                    .ToArray();
                if (propertiesWithGreaterThan is { Length: > 0 })
                {
                    var gtas = new List<(PropertyInfo, int)>();
                    foreach (var prop in propertiesWithGreaterThan)
                    {
                        if (prop.GetCustomAttribute<GreaterThan>() is { } attribute)
                        {
                            // The threshold comes from the attribute; for example,
                            // GreaterThan(Value = 0) on ExpansionPanel.KeyCount stores the pair
                            // (KeyCount, 0).
                            var value = attribute.Value;
                            gtas.Add((prop, value));
                        }
                    }
                    greaterThanProperties.Add(type, gtas.ToArray());
                }
            }
        }

        if (requiredProperties != null)
        {
            // Indexing directly is safe here because a requiredProperties entry is added together
            // with every propertyInfo entry.
            typeRequiredProperties = requiredProperties[type];
        }

        // TryGetValue is used because types without GreaterThan properties have no entry.
        // typeGreaterThanProperties then stays null and the check returns nothing.
        if (greaterThanProperties.TryGetValue(type, out var propertiesForType))
        {
            typeGreaterThanProperties = propertiesForType;
        }
    }

    /// <summary>
    /// Returns true when any check failed. The ERROR value joins the GreaterThan group and the
    /// Required group with a comma and wraps the result in quotes. For example, a KeyCount of 0 on
    /// its own gives "(KeyCount)Greater than 0," because the empty Required group still adds its
    /// separator. When nothing fails, the command is left unchanged.
    /// </summary>
    public bool ErrorCheck(ICommand command)
    {
        var gtaProblems = GreaterThanAttributeCheck();
        var raProblems = RequiredAttributeCheck();
        string[] parts = [string.Join(',', gtaProblems.Select(x => $"({x.PropertyName}){x.ErrorReason}")),
            string.Join(',', raProblems.Select(x => $"({x.PropertyName}){x.ErrorReason}"))];

        if (gtaProblems.Length + raProblems.Length > 0)
        {
            command.Parameters.AddOrUpdate("ERROR", "\"" + string.Join(',', parts) + "\"");
        }

        return gtaProblems.Length > 0 || raProblems.Length > 0;
    }

    public DataObjectErrorReason[] GreaterThanAttributeCheck()
    {
        var lr = new List<DataObjectErrorReason>();
        if (typeGreaterThanProperties != null)
        {
            foreach (var gtp in typeGreaterThanProperties)
            {
                (var pi, var ltH) = gtp;
                // Only properties whose current value is a boxed int are checked, so a null int?
                // or a property of any other type is skipped.
                if (pi.GetValue(this) is int value)
                {
                    // The bound is exclusive: with a threshold of 0, a value of 0 fails and a
                    // value of 1 passes.
                    if (value <= ltH)
                    {
                        lr.Add(new DataObjectErrorReason
                        {
                            PropertyInfo = pi,
                            PropertyName = pi.Name,
                            ErrorReason = $"Greater than {ltH}"
                        });
                    }
                }
            }
        }

        return lr.ToArray();
    }

    public DataObjectErrorReason[] RequiredAttributeCheck()
    {
        var lr = new List<DataObjectErrorReason>();
        if (typeRequiredProperties != null)
        {
            foreach (var prop in typeRequiredProperties)
            {
                // Only null counts as missing. An empty string passes, and a non-nullable value
                // type such as an int never reads as null, so it never fails this check.
                if (prop.GetValue(this) == null)
                {
                    lr.Add(new DataObjectErrorReason
                    {
                        PropertyInfo = prop,
                        PropertyName = prop.Name,
                        ErrorReason = "Required"
                    });
                }
            }
        }

        return lr.ToArray();
    }

    /// <summary>
    /// Copies command.Id, then for each settable property looks up the parameter named by the
    /// upper-cased property name; for example, KeyCount reads KEYCOUNT. Properties with no matching
    /// parameter keep their current value. A failed conversion skips just that property, while any
    /// other exception ends the copy and is logged as a warning instead of being thrown.
    /// </summary>
    public void From(ICommand command)
    {
        try
        {
            // This exception is caught at the end of the method, so a missing type is only logged
            // and no property is copied.
            if (type == null)
            {
                throw new Exception("Can't absorb command properties because type is null");
            }

            Id = command.Id;

            foreach (var pi in propertyInfo[type])
            {
                var name = pi.Name.ToUpper();
                // Don't copy this
                if (pi.GetCustomAttribute(typeof(ClientReadOnly)) != null
                    && command.Origin == "InfinityApiService")
                {
                    // Properties marked ClientReadOnly keep their value when the command's origin
                    // is InfinityApiService; commands from any other origin overwrite them like
                    // the rest.
                    continue;
                }

                if (pi.SetMethod != null && command.Parameters.TryGetValue(name, out var value))
                {
                    // Every double quote is removed from a non-empty string, so "Studio A" becomes
                    // Studio A before conversion.
                    if (value is string s && !string.IsNullOrEmpty(s))
                    {
                        value = s.Replace("\"", string.Empty);
                    }

                    if (value != null)
                    {
                        if (value.GetType() == typeof(System.Text.Json.JsonElement))
                        {
                            if (value is System.Text.Json.JsonElement jsonElement)
                            {
                                // JSON values are handled as text with all quotes removed, so the
                                // JSON string "5" and the JSON number 5 both become 5.
                                var jsonText = jsonElement.ToString();
                                jsonText = jsonText.Replace("\"", string.Empty);
                                // Enum properties, and the properties named T and L, take this
                                // path; T and L are treated as RoleTL.
                                if (pi.PropertyType.IsEnum || name == "T" || name == "L")
                                {
                                    try
                                    {
                                        if (!string.IsNullOrEmpty(jsonText))
                                        {
                                            if (Nullable.GetUnderlyingType(pi.PropertyType) == null)
                                            {
                                                // For a non-nullable property, the text is converted
                                                // to the enum's underlying numeric type, so it must
                                                // be a number such as 2. A member name, or a T or L
                                                // property whose type is not an enum, throws and the
                                                // property is skipped.
                                                var i = Convert.ChangeType(jsonText,
                                                    pi.PropertyType.GetEnumUnderlyingType());
                                                if (i != null)
                                                {
                                                    pi.SetValue(this, i);
                                                }
                                            }
                                            else
                                            {
                                                if (name == "T" || name == "L")
                                                {
                                                    // T and L accept a RoleTL member name or its number
                                                    // as text; an unknown value throws and the property
                                                    // is skipped.
                                                    var x = (RoleTL)Enum.Parse(typeof(RoleTL), jsonText);
                                                    pi.SetValue(this,
                                                        x,
                                                        null);
                                                }
                                                else
                                                {
                                                    pi.SetValue(this,
                                                        jsonText);
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        // A nullable property is converted to its underlying type,
                                        // so an int? is filled from text such as 42.
                                        var t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;

                                        // A List<> property that receives bracketed text is merged
                                        // rather than replaced: [a,b] is split on commas, and each
                                        // item not already in the list is appended. This only
                                        // happens when the property already holds a List<string>;
                                        // a null list stays null.
                                        if (t.IsGenericType &&
                                            t.GetGenericTypeDefinition() == typeof(List<>)
                                            && jsonText.StartsWith('[') && jsonText.EndsWith(']'))
                                        {
                                            jsonText = jsonText.Substring(1, jsonText.Length - 2);
                                            string[] items =
                                                jsonText.Split(',', StringSplitOptions.RemoveEmptyEntries);
                                            if (pi.GetValue(this) is List<string> l && items is { Length: > 0 })
                                            {
                                                foreach (var item in items)
                                                {
                                                    if (!l.Contains(item))
                                                    {
                                                        l.Add(item);
                                                    }

                                                }
                                            }
                                        }
                                        else if (t.IsGenericType && t.GetGenericTypeDefinition().FullName ==
                                                 "System.Collections.Generic.Dictionary`2"
                                                 && jsonText.StartsWith('{') && jsonText.EndsWith('}'))
                                        {
                                            // The outer braces are stripped, so {"1":["a","b"]},
                                            // already unquoted to {1:[a,b]}, becomes 1:[a,b].
                                            jsonText = jsonText.Substring(1, jsonText.Length - 2);
                                            string[] items =
                                                jsonText.Split(',', StringSplitOptions.RemoveEmptyEntries);
                                            if (pi.GetValue(this) is List<string> l && items is { Length: > 0 })
                                            {
                                                foreach (var item in items)
                                                {
                                                    if (!l.Contains(item))
                                                    {
                                                        l.Add(item);
                                                    }

                                                }
                                            }
                                            else
                                            {
                                                // For a Dictionary<int, List<string>>, each
                                                // key:[items] pair found by MyRegex is added, so
                                                // 1:[a,b] adds key 1 with items a and b. A key that
                                                // is already present makes Add throw, which skips
                                                // the rest of this property.
                                                if (pi.GetValue(this) is Dictionary<int, List<string>> d &&
                                                    items is { Length: > 0 })
                                                {
                                                    foreach (Match match in MyRegex().Matches(jsonText))
                                                    {
                                                        int key = int.Parse(match.Groups[1].Value);
                                                        List<string> stringList =
                                                            match.Groups[2].Value
                                                                .Split(',', StringSplitOptions.RemoveEmptyEntries)
                                                                .ToList();
                                                        d.Add(key, stringList);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any other type goes through Convert.ChangeType, for
                                            // example the text 3 into an int or true into a bool.
                                            // Text that does not convert throws and leaves the
                                            // property unchanged.
                                            var convertedValue = jsonText == "\"\"" ? null : Convert.ChangeType(jsonText, t);
                                            if (convertedValue != null)
                                            {
                                                pi.SetValue(this, convertedValue);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        else
                        {
                            value.ToString();
                            {
                                if (pi.PropertyType.IsEnum || name == "T" || name == "L")
                                {
                                    try
                                    {
                                        // A value that is not a JSON element is cast directly to
                                        // RoleTL for enum, T and L properties; a value that cannot
                                        // be cast skips the property.
                                        pi.SetValue(this, (RoleTL)value);
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    try
                                    {
                                        var t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;

                                        // A nullable enum arrives here with t set to the enum type
                                        // and is parsed from the value's text, so either a member
                                        // name or a number works.
                                        if (t.IsEnum)
                                        {
                                            var convertedValue = Enum.Parse(t, value.ToString());
                                            pi.SetValue(this, convertedValue);
                                        }
                                        else
                                        {
                                            var convertedValue = Convert.ChangeType(value, t);
                                            pi.SetValue(this, convertedValue);
                                        }
                                    }
                                    catch
                                    {
                                        if (Nullable.GetUnderlyingType(pi.PropertyType) != null)
                                        {
                                            try
                                            {
                                                var t = Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType;
                                                var convertedValue = Convert.ChangeType(value, t);
                                                pi.SetValue(this, convertedValue);
                                            }
                                            catch
                                            {
                                                continue;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A null parameter clears the property. This call is outside the
                        // per-property try, so an exception here ends the whole copy and is
                        // logged.
                        pi.SetValue(this, null);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "failed to copy command {command} parameters in to object {this}", command, this);
        }
    }

    /// <summary>
    /// Writes every property not marked Ignore into the command under its upper-cased name,
    /// overwriting existing entries, and leaves Id out. Unlike From, a missing type throws to the
    /// caller.
    /// </summary>
    public void To(ICommand command)
    {
        if (type == null)
        {
            throw new Exception("Can't push properties on to command because type is null");
        }

        foreach (var pi in propertyInfo[type])
        {
            if (pi.GetCustomAttribute<Ignore>() is not null)
                continue;

            var name = pi.Name.ToUpper();
            var value = pi.GetValue(this);

            if (pi.PropertyType == typeof(string) && value is not null)
            {
                // A string is trimmed, stripped of any inner quotes and wrapped in quotes, so My
                // "Desk" is sent as "My Desk"; From removes those quotes again. A null string is
                // sent as null.
                value = "\"" + value.ToString()?.Trim().Replace("\"", "") + "\"";
            }

            if (name != "ID")
            {
                command.Parameters.AddOrUpdate(name.ToUpper(), value);
            }
        }
    }

    /// <summary>
    /// Captures a decimal key and the bracketed text after it, so 12:[x,y] yields 12 and x,y;
    /// brackets inside the items are not supported.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"(\d+):\[([^\]]+)\]")]
    private static partial System.Text.RegularExpressions.Regex MyRegex();
}

/// <summary>
/// This class provides information about an error in a DataObjectBase
/// </summary>
public class DataObjectErrorReason
{
    /// <summary>
    /// PropertyInfo and PropertyName identify the failing property; ErrorReason is the text
    /// ErrorCheck writes after it, such as Required or Greater than 0.
    /// </summary>
    public PropertyInfo? PropertyInfo { get; set; }
    public string? ErrorReason { get; set; }
    public string? PropertyName { get; set; }
}

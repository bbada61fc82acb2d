/*
 * Extension helpers on Dictionary for formatting as text, insert-or-overwrite, lookup with a
 * default and positional access in enumeration order. Each checks its dictionary, and its key
 * where one is passed, for null before doing anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Infinity.Shared.Helpers
{
    public static class DictionaryHelpers
    {
        /// <summary>
        /// Every pair, including the last, is followed by separator, e.g. {A:1, B:2} with ';' and
        /// '=' gives "A=1;B=2;". An empty dictionary gives "", and a null value adds nothing after
        /// the key separator.
        /// </summary>
        public static string ToSeparatedString<Key,Value>(this Dictionary<Key, Value> parameters, char separator, char keyValueSeparator)
        {
            ArgumentNullException.ThrowIfNull(parameters, nameof(parameters));

            StringBuilder paramString = new();
            foreach (var parameter in parameters)
            {
                paramString.Append(parameter.Key);
                paramString.Append(keyValueSeparator);
                paramString.Append(parameter.Value);
                paramString.Append(separator);
            }
            return paramString.ToString();
        }

        public static void AddOrUpdate<Key, Value>(this Dictionary<Key, Value> dictionary, Key key, Value value)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            // TryAdd inserts a new key; on an existing key the indexer overwrites it, so the last
            // value wins.
            if (!dictionary.TryAdd(key, value))
            {
                dictionary[key] = value;
            }
        }

        public static Value Get<Key, Value>(this Dictionary<Key, Value> dictionary, Key key)
        {
            ArgumentNullException.ThrowIfNull(key, nameof(key));
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));

            if (dictionary.TryGetValue(key, out var value))
            {
                return value;
            }
            // A missing key yields default, e.g. null for reference values or 0 for int, which
            // cannot be told apart from a stored default.
            return default;
        }

        public static Value ValueAt<Key, Value>(this Dictionary<Key, Value> dictionary, int index)
        {
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            ArgumentOutOfRangeException.ThrowIfNegative(index, nameof(index));
            // An index equal to Count passes this guard, and ElementAt then throws
            // ArgumentOutOfRangeException. ElementAt walks the entries in enumeration order.
            ArgumentOutOfRangeException.ThrowIfGreaterThan(index, dictionary.Count, nameof(index));

            return dictionary.ElementAt(index).Value;
        }

        public static Key KeyAt<Key, Value>(this Dictionary<Key, Value> dictionary, int index)
        {
            ArgumentNullException.ThrowIfNull(dictionary, nameof(dictionary));
            ArgumentOutOfRangeException.ThrowIfNegative(index, nameof(index));
            ArgumentOutOfRangeException.ThrowIfGreaterThan(index, dictionary.Count, nameof(index));

            return dictionary.ElementAt(index).Key;
        }
    }
}

/*
 * String helpers for quoting, and for splitting on a separator while keeping any separator that
 * falls inside double quotes.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Infinity.Shared.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// Drops any inner quotes before wrapping, so a"b becomes "ab" and an already quoted value
        /// is not quoted twice.
        /// </summary>
        public static string EnsureQuotes(this string s)
        {
            return '"' + s.Replace("\"", string.Empty) + '"';
        }

        public static string StripQuotes(this string s)
        {
            return s.Replace("\"", string.Empty);
        }

        /// <summary>
        /// Each quote toggles the quoted state. Separators inside quotes stay in the word, and
        /// groupQuotes decides whether the quote marks themselves are kept. E.g. a,"b,c",d split on
        /// ',' gives "a", "b,c", "d", or with groupQuotes "a", "\"b,c\"", "d". Null or empty input
        /// gives an empty array. A trailing separator gives a final empty word, and an unclosed
        /// quote keeps the rest of the string in one word.
        /// </summary>
        public static string[] Split(this string s, char separator, bool groupQuotes)
        {
            var words = new List<string>();
            if (!string.IsNullOrEmpty(s))
            {
                var quoted = false;
                var sb = new StringBuilder();

                for (int i = 0; i < s.Length; ++i)
                {
                    var character = s[i];
                    switch (character)
                    {
                        case '"':
                            if (!quoted)
                            {
                                quoted = true;
                            }
                            else if (quoted)
                            {
                                quoted = false;
                            }
                            if (groupQuotes)
                            {
                                _ = sb.Append(character);
                            }
                            break;
                        default:
                            if (character != separator)
                            {
                                _ = sb.Append(character);
                            }
                            else if (character == separator)
                            {
                                if (quoted)
                                {
                                    _ = sb.Append(character);
                                }
                                else
                                {
                                    words.Add(sb.ToString());
                                    _ = sb.Clear();
                                }
                            }
                            break;
                    }
                }
                // add last word
                words.Add(sb.ToString());
            }
            return [.. words];
        }
    }
}

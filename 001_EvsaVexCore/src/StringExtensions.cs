/*
 * String helpers for game text and parameters: expanding {token} placeholders from game variables
 * or a matched item action, parsing comma-separated parameter lists, culture-invariant number
 * checks, and small id and word utilities. ReplaceItemActionTokens builds on
 * ReplaceCaseInsensitive, and the As... helpers fall back to 0 or false when input does not parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Choices;

namespace EvsaVex.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// A token is the text between one pair of braces and may not contain {, } or ^; in "{a{b}"
        /// only "{b}" matches.
        /// </summary>
        private static readonly Regex _rx = new Regex(@"{(?<token>[^{^}]+)}", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Multiline);

        public static string UpperStart(this string input)
        {
            if (String.IsNullOrEmpty(input))
                return input;

            return input.Substring(0, 1).ToUpper() + input.Substring(1);
        }

        public static string ReplaceTokens(this string input, Game game)
        {
            if (input == null)
                return string.Empty;

            var output = input;

            // Replaces repeatedly until no token remains, so a variable whose value contains
            // another token is expanded too.
            while (_rx.IsMatch(output))
                output = _rx.Replace(output, match => 
                {
                    // An upper-case first letter in the token capitalises the looked-up value,
                    // e.g. {Name} gives the value of Name with its first letter upper-cased.
                    return char.IsUpper(match.Groups["token"].Value[0]) 
                        ? UpperStart(game.Variables.GetAsString(match.Groups["token"].Value))
                        : game.Variables.GetAsString(match.Groups["token"].Value);
                });
            
            return output;
        }

        public static string ReplaceItemActionTokens(this string input, ItemActionMatch it) {
            if (input == null)
                return null;

            // Null parts of the match become empty text, since ReplaceCaseInsensitive turns a null
            // replacement into an empty string.
            var output = input.ReplaceCaseInsensitive("{subjectdefinite}", it?.Subject?.Definite);
            if (output == null)
                return null;

            output = output.ReplaceCaseInsensitive("{itemdefinite}", it?.Item?.Definite);
            if (output == null)
                return null;

            output = output.ReplaceCaseInsensitive("{subjectid}", it?.Subject?.Id);
            if (output == null)
                return null;

            return output.ReplaceCaseInsensitive("{itemid}", it?.Item?.Id);
        }

        public static string ReplaceCaseInsensitive(
            this string input,
            string search,
            string replacement) {

            replacement = replacement ?? "";
            input = input ?? "";

            if (string.IsNullOrEmpty(search))
                return input;

            // The search text is escaped so it matches literally, and each $ in the replacement is
            // doubled so it is not read as a group reference.
            return Regex.Replace(
                input,
                Regex.Escape(search),
                replacement.Replace("$", "$$"),
                RegexOptions.IgnoreCase
            );
        }

        /// <summary>
        /// Parses text like "a, b=C" into {"1":"a","b":"c"}: bare tiles get their 1-based position
        /// as key, named tiles their own lowercased name; values are lowercased.
        /// </summary>
        public static Dictionary<string, string> ParseAsParmsDictionary(this string input) {
            var dict = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(input)) {
                var tiles = input.Split(',').Select(x => x.Trim()).ToArray();
                // i counts every non-empty tile, named or not, so in "x=1, y" the bare y gets key
                // "2".
                var i = 1;

                foreach(var tile in tiles)
                    if (!string.IsNullOrEmpty(tile)) {
                        var keyValue = tile.Split('=');
                        if (keyValue.Length > 2)
                            throw new Exception("Invalid key/value pair '" + tile + "' in parameters.");

                        var key = i.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        var value = string.Empty;                        

                        if (keyValue.Length == 1)
                            value = keyValue[0].Trim().ToLowerInvariant();
                        if (keyValue.Length == 2) {
                            key = keyValue[0].Trim().ToLowerInvariant();
                            value = keyValue[1].Trim().ToLowerInvariant();
                        }

                        // A key repeated in the input makes Add throw.
                        dict.Add(key, value);

                        i++;
                    }
            }

            return dict;
        }

        public static bool TryParseIntoEnum<TEnum>(this string s, out TEnum @enum) 
            where TEnum : struct
        {
            return Enum.TryParse(s, true, out @enum);
        }

        public static bool TryParseIntoInt(this string s, out int @int)
        {
            // Unlike IsInteger and AsInteger, this uses the current culture and default integer
            // styles.
            return int.TryParse(s, out @int);
        }

        public static bool TryParseIntoNumeric(this string s, out double @double)
        {
            // Accepts only digits, a decimal point and a leading sign in invariant culture, so
            // "-2.5" parses but "1,000" and "1e3" do not.
            return double.TryParse(s, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out @double);
        }

        public static bool IsNumeric(this string s)
        {
            double d;
            return double.TryParse(s, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        public static double AsNumeric(this string s)
        {
            double d;
            // Unparsable text gives 0, which cannot be told apart from a real "0".
            return double.TryParse(s, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 0;
        }

        public static bool IsInteger(this string s)
        {
            int d;
            return int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out d);
        }

        public static int AsInteger(this string s)
        {
            int i;
            return int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out i) ? i : 0;
        }

        public static bool IsId(this string s)
        {
            return s.StartsWith("@");
        }

        public static string AsId(this string s)
        {
            // Strips one leading @ and then trims, so "@ door " gives "door"; with spaces before
            // the @ the @ is kept.
            if (s == null)
                return s;

            if (s.StartsWith("@"))
                return s.Substring(1).Trim();
            return s.Trim();
        }

        public static bool IsBool(this string s) {
            bool b;
            return bool.TryParse(s, out b);
        }

        public static bool AsBool(this string s) {
            bool b;
            return bool.TryParse(s, out b) ? b : false;
        }

        public static int WordCount(this string s) {
            if (s == null)
                return 0;
                
            // Only spaces and line breaks separate words; tabs do not, and runs of separators
            // count once.
            var c = new char[] { ' ', '\r', '\n' };
            return s.Split(c, StringSplitOptions.RemoveEmptyEntries).Length;
        }

        public static string ReplacePrefix(this string s, string startsWith, string replacement)
        {
            // Replaces the prefix only at the very start and only once.
            if (s.StartsWith(startsWith))
                return replacement + s.Substring(startsWith.Length);
            return s;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace TellaVik.Utils
{
    public class YamlParser
    {
        /// <summary>
        /// If this field is set to true it will throw an exception when a line is parsed
        /// that does not contain a delimiter.
        /// 
        /// <para>This should be set to false (default) when parsing the iRacing SDK YAML struct, but to true when
        /// parsing regular YAML formatted configuration files.</para>
        /// </summary>
        public bool ThrowOnMissingDelimiter { get; set; }

        /// <summary>
        /// Parses a string (mostly from a file) to a dictionary.
        /// </summary>
        public IDictionary<string, object> Parse(Stream stream)
        {
            var lines = new List<string>();
            var reader = new StreamReader(stream);
            var line = reader.ReadLine();
            while (line != null)
            {
                lines.Add(line);
                line = reader.ReadLine();
            }

            return Parse(lines);
        }

        /// <summary>
        /// An alias of <code>Parse(Stream stream)</code>.
        /// </summary>
        public IDictionary<string, object> Parse(string yamlString)
        {
            var lines = new List<string>();
            var reader = new StringReader(yamlString);
            var line = reader.ReadLine();
            while (line != null)
            {
                lines.Add(line);
                line = reader.ReadLine();
            }

            return Parse(lines);
        }

        /// <summary>
        /// Parses an enumeration of lines to a Dictionary of KeyValuePairs. 
        /// The values of type object can be the following:
        /// <see cref="IDictionary{string, object}"/> - For nested objects
        /// <see cref="IEnumerable"/> - For list types with "- " notation
        /// <see cref="string"/> - Falls back to string for all remaining types
        /// </summary>
        /// <param name="lines">Lines to parse</param>
        /// <returns>The Dictionary of KeyValuePairs</returns>
        public IDictionary<string, object> Parse(IEnumerable<string> lines)
        {
            int index = 0;
            int skip = 0;
            int dropLast = 0;

            // Ignore garbage at the beginning before the actual yaml data
            var yamlStartDelimiterLocation = lines.Select((line, i) => (line: line, i: i)).FirstOrDefault(x => GetLevel(x.line) == 0);
            skip = yamlStartDelimiterLocation.i;

            // Ignore garbage at the end after the actual yaml data
            foreach (var (line, i) in lines.Reverse().Select((line, i) => (line, i)))
            {
                if (line.Contains(':'))
                {
                    dropLast = i;
                    break;
                }
            }

            // Drop the tail before skipping, because dropLast was counted against the full list.
            lines = lines.SkipLast(dropLast).Skip(skip);

            try
            {
                // The top level is level 0; a leading list at level 0 would not be a dictionary
                // and gives null.
                return ParseGroup(lines, ref index, 0) as IDictionary<string, object>;
            }
            catch (YamlParserException)
            {
                throw;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException)
            {
                throw new YamlParserException("Failed to parse yaml string, see inner exception for details", ex);
            }
        }

        /// <summary>
        /// index is shared across the recursion, so each call resumes at the first line its callee
        /// did not consume.
        /// </summary>
        private object ParseGroup(IEnumerable<string> lines, ref int index, int groupLevel)
        {
            if (lines == null)
                throw new ArgumentNullException("lines");

            object returnObject = null;

            var line = lines.ElementAtOrDefault(index);
            // A blank line or running past the end ends the group, so blank lines inside a block
            // cut it short.
            if (string.IsNullOrWhiteSpace(line))
            {
                return returnObject;
            }

            var currentLevel = GetLevel(line);
            if (currentLevel < groupLevel)
                return returnObject;

            // List with dash
            if (groupLevel > 0 && line[groupLevel - 1] == '-')
            {
                var list = new List<IDictionary<string, object>>();
                IDictionary<string, object> result = ParseGroup(lines, ref index, groupLevel + 1) as IDictionary<string, object>;
                while (result != null)
                {
                    list.Add(result);
                    result = ParseGroup(lines, ref index, groupLevel + 1) as IDictionary<string, object>;
                }

                return list;
            }

            // Multi-element structure (Object/Dictionary or Enumeration without `-`)
            var returnDictionary = new Dictionary<string, object>();
            while (line != null && currentLevel == groupLevel)
            {
                index++;
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var parseResult = ParseLine(line);
                    // Dashes are stripped from keys so the first key of a list item matches the
                    // others.
                    var key = parseResult.Key.Replace("-", "").Trim();
                    object value = parseResult.Value;
                    if (value == null)
                    {
                        // No implicit value, value will be on deeper levels
                        value = ParseGroup(lines, ref index, groupLevel + 1);
                    }

                    // A repeated key at the same level throws ArgumentException, which Parse wraps
                    // as YamlParserException.
                    returnDictionary.Add(key, value);
                }

                line = lines.ElementAtOrDefault(index);
                var nextLevel = GetLevel(line);
                // A line deeper than the current group without an opening key is rejected.
                if (nextLevel > currentLevel)
                    throw new YamlParserException($"Unexpected indentation in line {index}, expected {currentLevel} was {nextLevel}");
                currentLevel = nextLevel;

                // Check for dash sequence, subsequent objects at this level belong in a new dictionary in a list
                if (currentLevel > 1 && line[currentLevel - 2] == '-')
                    break;
            }

            return returnDictionary;
        }

        private int GetLevel(string line)
        {
            // -1 marks the end of input, below every real level, so callers stop.
            if (line == null)
                return -1;

            // Dashes count as indentation, e.g. "  - Name: x" has level 4.
            return line.TakeWhile(x => char.IsWhiteSpace(x) || x == '-').Count();
        }

        public KeyValuePair<string, string> ParseLine(string line, char delimiter = ':')
        {
            if (string.IsNullOrWhiteSpace(line))
                throw new YamlParserException("Trying to parse empty line");

            if (!line.Contains(delimiter))
            {
                // Single object, most likely an item in a sequence, just return the whole line
                if (ThrowOnMissingDelimiter)
                    throw new YamlParserException($"Line does not contain the required delimiter '{delimiter}' - Full line: {line}");
                else
                    return new KeyValuePair<string, string>(line.TrimEnd(), null);
            }

            // Only the first delimiter splits, so values like "12:30" keep their later colons.
            var delimiterIndex = line.IndexOf(delimiter);
            var key = line.Substring(0, delimiterIndex);
            var value = line.Substring(delimiterIndex + 1);

            value = value.Trim();
            // An empty value becomes null so callers treat it as a parent of nested lines.
            if (string.IsNullOrEmpty(value))
                value = null;

            return new KeyValuePair<string, string>(key, value);
        }
    }

    public class YamlParserException : InvalidOperationException
    {
        public YamlParserException() { }

        public YamlParserException(string message) : base(message) { }

        public YamlParserException(string message, Exception innerException) : base(message, innerException) { }

        protected YamlParserException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}

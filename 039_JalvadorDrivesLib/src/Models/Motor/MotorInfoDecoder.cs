/*
 * Turns XML motor descriptions into case-insensitive regular expressions and uses them to split a
 * motor part number into named properties. Each description has a "part" root whose "const"
 * children become literal text and whose "choice" children become groups of alternative "option"
 * values. A visible choice is a named group, and each of its options is a nested named group.
 * DecodePartNumber tries the patterns in the order they were added. For the first one that
 * matches, it pairs each matched choice group with its matched option group. Names are translated
 * through the Motors resource table and a map back to the original XML group names.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Motor
{
    public class MotorInfoDecoder
    {
        private const string s_keyElementPart = "part";
        private const string s_keyElementConst = "const";
        private const string s_keyElementChoice = "choice";
        private const string s_keyElementOption = "option";

        private const string s_keyAttributeText = "text";
        private const string s_keyAttributeName = "name";
        private const string s_keyAttributeValue = "value";
        private const string s_keyAttributeType = "type";
        private const string s_keyAttributeVisible = "visible";

        /// <summary>
        /// Holds one entry per description added, in insertion order; the key is the translated
        /// motor type.
        /// </summary>
        private List<KeyValuePair<string, Regex>> _motorPatterns = new List<KeyValuePair<string, Regex>>();
        /// <summary>
        /// Filled only when sanitizing actually changes a name. A later name that sanitizes to the
        /// same key overwrites the earlier one.
        /// </summary>
        private Dictionary<string, string> _groupNamesMap = new Dictionary<string, string>(); // maps C#-specific valid group names to original names in XML

        public MotorInfoDecoder(string configFilesFolderPath)
        {
            try
            {
                // If listing the folder fails, the outer catch logs the error and the decoder ends
                // up with no patterns.
                String[] configFilesPaths = Directory.GetFiles(configFilesFolderPath);

                foreach (string configFilePath in configFilesPaths)
                {
                    // Each file is handled on its own, so a malformed file is logged and skipped
                    // while the rest still load.
                    try
                    {

                        AddMotor(File.ReadAllText(configFilePath));
                    }
                    catch (Exception ex)
                    {
                        SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex, SharedLibrary.LogMessageSystemInfo.None);
                    }
                }
            }
            catch (Exception ex)
            {
                SharedLibrary.Logger.LogMessage(SharedLibrary.LogMessageType.Error, ex.Message, ex, SharedLibrary.LogMessageSystemInfo.None);
            }
        }

        public MotorInfoDecoder()
        {
        }

        public string AddMotor(string motorDescriptionXml)
        {
            XmlDocument configXML = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not fetched.
            configXML.XmlResolver = null;
            configXML.LoadXml(motorDescriptionXml);

            string motorType;
            string pattern = BuildRegexPattern(configXML.DocumentElement, out motorType);

            // An empty pattern (root not "part", or no usable children) is not registered but is
            // still returned to the caller.
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                // Anchoring forces the whole part number to match. For example, a const "AB"
                // followed by a choice becomes "^AB(...)$".
                pattern = String.Format("^{0}$", pattern);
                Regex regex = new Regex(pattern, RegexOptions.IgnoreCase);
                _motorPatterns.Add(new KeyValuePair<string, Regex>(motorType, regex));
            }

            return pattern;
        }

        private string BuildRegexPattern(XmlElement root, out string motorType)
        {
            motorType = string.Empty;

            // motorType stays empty for a non-"part" root.
            if (root.Name != s_keyElementPart)
            {
                return string.Empty;
            }

            motorType = TranslateString(root.GetAttribute(s_keyAttributeType));

            var result = new StringBuilder();
            // Only direct child elements are used, in document order; elements other than const
            // and choice are ignored.
            foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>())
            {
                if (element.Name == s_keyElementConst)
                {
                    AppendConst(element, result);
                }
                else if (element.Name == s_keyElementChoice)
                {
                    AppendChoice(element, result);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Prefixes '_' when the first character is neither a letter nor '_', which reads index 0
        /// and so needs a non-empty value; callers pass false, so this step is skipped. It then
        /// optionally escapes regex metacharacters, for example "1.5" becomes "1\.5".
        /// </summary>
        private static string TransformString(string string_value, bool mustStartWithLetterOrDigit, bool escapeChars)
        {
            // add _ before group identifier if required
            if (mustStartWithLetterOrDigit && !char.IsLetter(string_value[0]) && string_value[0] != '_')
                string_value = "_" + string_value;

            // escape special chars
            if (!escapeChars)
                return string_value;

            return Regex.Escape(string_value);
        }

        /// <summary>
        /// Makes a valid .NET group name. For example, "2-pole" becomes "_2_pole", and the map
        /// records "_2_pole" -&gt; "2-pole". Index 0 is already a letter or '_' after the prefix
        /// step, so the loop starts at 1.
        /// </summary>
        private string MapGroupName(string groupName)
        {
            string outGroupName = groupName;

            // add _ before group identifier if required
            if (!char.IsLetter(outGroupName[0]) && outGroupName[0] != '_')
                outGroupName = "_" + outGroupName;

            // identifers cannot have - and + signs, replace them with _
            int len = outGroupName.Length;
            char[] chars = outGroupName.ToCharArray();
            for (int i = 1; i < len; i++)
            {
                if (!Char.IsLetterOrDigit(outGroupName[i]) && outGroupName[i] != '_')
                    chars[i] = '_';
            }
            outGroupName = new string(chars); //convert back to string

            // add to dictionary if the name genrated is different
            if (string.Compare(groupName, outGroupName, true) != 0)
                _groupNamesMap[outGroupName] = groupName;

            return outGroupName;
        }

        private void AppendConst(XmlElement element, StringBuilder pattern)
        {
            string text = element.GetAttribute(s_keyAttributeText);

            if (!string.IsNullOrEmpty(text))
                pattern.Append(TransformString(text, false, true));
        }

        private void AppendChoice(XmlElement element, StringBuilder pattern)
        {
            string groupName = element.GetAttribute(s_keyAttributeName);

            if (!string.IsNullOrEmpty(groupName))
            {
                // Boolean.Parse throws on anything but true or false. The exception reaches
                // AddMotor's caller, and the constructor logs it per file.
                string visibility = element.GetAttribute(s_keyAttributeVisible);
                bool isVisible = true;
                if (!string.IsNullOrEmpty(visibility))
                    isVisible = Boolean.Parse(visibility);


                // A hidden choice becomes a plain numbered group of literal alternatives, so
                // DecodePartNumber never reports it.
                if (isVisible)
                    pattern.Append(String.Format("(?'{0}'", MapGroupName(groupName)));
                else
                    pattern.Append("("); //if the group is not visible simply append normal group

                bool isFirstOption = true;
                // GetElementsByTagName searches all descendants, not just direct children. Options
                // missing a name or value are skipped, and if every option is skipped the group
                // matches an empty string.
                foreach (XmlElement option in element.GetElementsByTagName(s_keyElementOption).OfType<XmlElement>())
                {
                    string optionName = option.GetAttribute(s_keyAttributeName);

                    if (!string.IsNullOrEmpty(optionName))
                    {
                        string optionValue = option.GetAttribute(s_keyAttributeValue);
                        if (!string.IsNullOrEmpty(optionValue))
                        {
                            if (isFirstOption == false) //add options delimiter
                                pattern.Append("|");
                            else
                                isFirstOption = false;

                            if (isVisible)
                                pattern.Append(String.Format("(?'{0}'{1})", MapGroupName(optionName), TransformString(optionValue, false, true)));
                            else
                                pattern.Append(String.Format(@"{0}", TransformString(optionValue, false, true)));
                        }
                    }
                }

                pattern.Append(")");
            }
        }

        private string TranslateGroupName(string groupName)
        {
            // The name is translated first (leading underscores removed, resource lookup), and
            // that result is the key looked up in the map.
            groupName = TranslateString(groupName);

            // retrieve original value
            if (_groupNamesMap.ContainsKey(groupName))
            {
                return _groupNamesMap[groupName];
            }

            return groupName;
        }

        private static string TranslateString(string value)
        {
            // Leading underscores added by MapGroupName are removed before the resource lookup.
            value = value.TrimStart(new char[] { '_' });

            var result = value;
            try
            {
                // Uses value as a resource key. A missing key gives null, and an exception keeps
                // the trimmed value; either way the trimmed value is returned.
                result = Properties.Motors.ResourceManager.GetString(value);
            }
            catch (Exception) // leave result = value
            {
            }

            if (!string.IsNullOrEmpty(result))
            {
                // replace the firmware identifier with the info exposed in the resource file
                return result;
            }

            return value;
        }

        public MotorInfo DecodePartNumber(string motorPartNumber)
        {
            if (_motorPatterns == null)
                return null;

            foreach (KeyValuePair<string, Regex> kvp in _motorPatterns)
            {
                // The first pattern that matches decides the result; if it yields no pairs, null
                // is returned without trying later patterns.
                Match match = kvp.Value.Match(motorPartNumber);
                if (match.Success)
                {
                    var result = new Dictionary<string, string>();
                    // Numbered groups come first, then named groups in order of appearance, so
                    // each choice name is directly followed by its option names.
                    string[] groupNames = kvp.Value.GetGroupNames();
                    string currentGroupValue = null;
                    string currentGroupName = null;
                    for (int i = 0; i < groupNames.Length; i++)
                    {
                        int Result = 0;
                        //check if this group is path of the regex, if it is a path the group name should be a number
                        if (Int32.TryParse(groupNames[i], out Result))
                        {
                            currentGroupValue = null;
                            currentGroupName = null;
                        }
                        else
                        {
                            string name = groupNames[i];
                            // Groups that did not take part in the match are skipped. For example,
                            // "AB-X" with groups Frame(A|B) and Winding(X|Y) walks Frame, A (pair
                            // stored), B skipped, Winding, X (pair stored).
                            if (match.Groups[name].Success)
                            {
                                if (currentGroupName == null)
                                {
                                    currentGroupName = name;
                                }
                                else if (currentGroupValue == null)
                                {
                                    currentGroupValue = name;
                                }

                                if (currentGroupName != null && currentGroupValue != null)
                                {
                                    result[TranslateGroupName(currentGroupName)] = TranslateString(currentGroupValue);
                                    currentGroupValue = null;
                                    currentGroupName = null;
                                }
                            }
                        }

                    }
                    // A repeated translated name overwrites the earlier entry, and a match with no
                    // visible choices returns null.
                    return result.Any() ? new MotorInfo(result, motorPartNumber, kvp.Key) : null;
                }
            }
            return null;
        }
    }
}

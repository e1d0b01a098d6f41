/*
 * Parses INI text into a dictionary of sections, each of which maps keys to values, and writes
 * that structure back out. Every Read overload passes into InternalRead. InternalRead clears the
 * previous contents and stores the ignoreCase choice that GetSection later reuses for lookups. The
 * static TryGetValue helpers take the case flag separately, so they must be given the same one.
 * Sections exposes the live dictionaries, so callers can edit them before calling Write.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;


namespace Jalvador.SharedLibrary
{
    // Simple INI file parser. Note that an error throws an ApplicationException.
    public class INIFile
    {
        /// <summary>
        /// Group 1 takes everything between the first '[' and the last ']'. Spaces before ']' are
        /// kept because the greedy .+ swallows them, and any text after the last ']' is ignored.
        /// </summary>
        static Regex _regexSection  = new Regex(@"^\s*\[\s*(.+)\s*]",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// The greedy .+ makes the key run to the last '=' and keep the spaces before it. For
        /// example, "a = b" gives key "a " and value "b", and "x=y=z" gives key "x=y" and value
        /// "z".
        /// </summary>
        static Regex _regexItem     = new Regex(@"^\s*(.+)\s*=\s*(.*)\s*",
            RegexOptions.Compiled | RegexOptions.CultureInvariant);

        private bool _ignoreCase;
        public Dictionary<string, Dictionary<string, string>> Sections
        {
            get
            {
                return _sections;
            }
        }

        /// <summary>
        /// Only the first character of a trimmed line is tested. A ';' or '#' after other content
        /// stays part of the key or value.
        /// </summary>
        private List<char> _commentCharacters = new List<char>() { '#', ';' };

        /// <summary>
        /// Keys are the section names, upper-cased when the file was read with ignoreCase.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _sections = 
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Reads at once, with no encoding given and auto-detection off.
        /// </summary>
        public INIFile(string fileName, bool ignoreCase)
        {
            InternalRead(fileName, false, null, ignoreCase);
        }

        public INIFile()
        {}

        public virtual void Read(string fileName, bool bAutoDetectEncoding, 
            bool ignoreCase)
        {
            InternalRead(fileName, bAutoDetectEncoding, null, ignoreCase);
        }

        public virtual void Read(string fileName, System.Text.Encoding encoding, 
            bool ignoreCase)
        {
            InternalRead(fileName, false, encoding, ignoreCase);
        }

        public virtual void Read(string fileName, bool ignoreCase)
        {
            InternalRead(fileName, false, null, ignoreCase);
        }

        public virtual void Write(string fileName)
        {
            InternalWrite(fileName);
        }

        private StreamReader CreateReader(string file, 
            bool bAutoDetectEncoding, System.Text.Encoding encoding)
        {
            // Without an explicit encoding the reader uses StreamReader's default UTF-8 decoding.
            // When bAutoDetectEncoding is set, a byte-order mark can switch it.
            if (null == encoding)
            {
                return new StreamReader(file, bAutoDetectEncoding);
            }

            return new StreamReader(file, encoding);
        }

        private void InternalRead(string file, bool bAutoDetectEncoding, 
            System.Text.Encoding encoding, bool ignoreCase)
        {
            // Earlier contents are discarded first, even when this read then fails to open the
            // file or stops partway.
            _sections.Clear();
            _ignoreCase = ignoreCase;
            
            using(StreamReader file_reader = CreateReader(file, bAutoDetectEncoding, encoding))
            {
                Dictionary<string, string> current_section = null;
                Match m;
                string line;
 
                while (null != (line = file_reader.ReadLine()))
                {
                    line = line.Trim();
                    if (line.Length == 0)
                    {
                        continue;
                    }

                    // comment
                    bool inComment = false;
                    foreach(var comment in _commentCharacters)
                    {
                        if (line[0] == comment)
                        {
                            inComment = true;
                            break;
                        }
                    }
                    if (inComment)
                    {
                        continue;    
                    }

                    // section define or addition
                    m = _regexSection.Match(line);
                    if (m.Success)
                    {
                        // A repeated section header starts a fresh dictionary that replaces the
                        // earlier one, so only the last block of a duplicated section survives.
                        current_section = new Dictionary<string, string>();

                        if (_ignoreCase == true)
                        {
                            _sections[m.Groups[1].Value.ToUpper()] = current_section;
                        }
                        else
                        {
                            _sections[m.Groups[1].Value] = current_section;
                        }
 
                        continue;
                    }
                    
                    m = _regexItem.Match(line);
                    if(m.Success)
                    {
                        // A key/value line that comes before any header is rejected.
                        if (current_section == null)
                        {
                            throw new ApplicationException(
                                string.Format(Properties.Localizable.StrValuesOutsideSection_0_, line));
                        }
                        
                        if (_ignoreCase == true)
                        {
                            // With ignoreCase, values are upper-cased as well as keys, so the
                            // original case of values is lost.
                            current_section[m.Groups[1].Value.ToUpper()] = m.Groups[2].Value.ToUpper();
                        }
                        else
                        {
                            // When a key repeats inside one section, its last value is kept.
                            current_section[m.Groups[1].Value] = m.Groups[2].Value;
                        }
                        
                        continue;
                    }

                    // Any other non-empty, non-comment line, one that has no '=' and is not a
                    // header, aborts the read.
                    throw new ApplicationException(
                        string.Format(Properties.Localizable.StrUnknownContentOutsideSection_0_, line));
                }
            }
        }

        /// <summary>
        /// Writes sections in dictionary enumeration order, with a blank line between them and each
        /// entry as key=value. Comments and the original layout of the read file are not kept.
        /// </summary>
        private void InternalWrite(string file)
        {
            using(var sw = new StreamWriter(file))
            {
                int n = 0;

                foreach (var cs in _sections)
                {
                    if (n++ != 0)
                    {
                        sw.WriteLine();
                    }

                    sw.WriteLine("[{0}]", cs.Key);

                    foreach (var ds in cs.Value)
                    {
                        sw.WriteLine("{0}={1}", ds.Key, ds.Value);
                    }
                }
            }
        }

        // Returns null on section not found.
        public Dictionary<string, string> GetSection(string name)
        {
            try
            {
                // A missing name, or a null one, ends in the catch and gives null. The name is
                // upper-cased only when the last read used ignoreCase.
                return _sections[_ignoreCase ? name.ToUpper() : name];
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// This method is static, so it does not know the section's case mode. ignoreCase must
        /// match the flag the file was read with, or upper-cased keys will not be found.
        /// </summary>
        public static bool TryGetValue(Dictionary<string, string> section, 
            string key, out string value, bool ignoreCase)
        {
            try
            {
                value = section[ignoreCase ? key.ToUpper() : key];
                return true;
            }
            catch
            {
                value = null;
                return false;
            }
        }

        public static bool TryGetValue(Dictionary<string, string> section, 
            string key, out int value, bool ignoreCase)
        {
            string val;
            if (TryGetValue(section, key, out val, ignoreCase))
            {
                // A value that is present but not numeric returns false, and Int32.TryParse sets
                // value to 0.
                return Int32.TryParse(val, out value);
            }

            value = 0;
            return false;
        }

        public static bool TryGetValue(Dictionary<string, string> section, 
            string key, out ushort value, bool ignoreCase)
        {
            string val;
            if (TryGetValue(section, key, out val, ignoreCase))
            {
                // Works like the int overload but accepts only 0 to 65535; text outside that range
                // fails.
                return UInt16.TryParse(val, out value);
            }

            value = 0;
            return false;
        }
    }
}

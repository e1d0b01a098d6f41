/*
 * Records a content file's path, byte length and last UTC write time, and saves or reloads that
 * record as a small UTF-8 text file of Key=value lines so the two can be compared later. CreateFor
 * samples a file on disk, Write persists the record, Load rebuilds one from the text file, and
 * Match compares two records field by field. Every instance starts in the Reset state: empty path,
 * size -1 and DateTime.MinValue. CreateFor returns that state when the file is missing, and Load
 * returns it when the file is missing or unreadable.
 */
using System;
using System.IO;
using System.Text;

namespace Jalvador.SharedLibrary.Pack
{
    public class SimplePackInfo
    {
        /// <summary>
        /// Keys and version tag written by Write and recognised by Load; Load matches a key only
        /// when the whole text before '=' equals it ordinally, so matching is exact and
        /// case-sensitive.
        /// </summary>
        private static string s_keyVer = "Ver";
        private static string s_keyFile = "File";
        private static string s_keyFileSize = "FSize";
        private static string s_keyFileWriteTime = "FWrite";
        private static string s_version = "1.0";
        public string File { get; set; }
        public long FileSize { get; set; }
        public DateTime FileLastModified { get; set; }
        /// <summary>
        /// Private, so instances come only from CreateFor or Load, both of which start from the
        /// Reset state.
        /// </summary>
        private SimplePackInfo()
        {
            Reset();
        }
        public static SimplePackInfo CreateFor(string targetContentFile = null)
        {
            SimplePackInfo ret = new SimplePackInfo();
            // A null, empty or nonexistent path leaves the reset values, so two records for
            // missing files match each other but never one sampled from an existing file, whose
            // length is at least 0.
            if (!string.IsNullOrEmpty(targetContentFile) && System.IO.File.Exists(targetContentFile))
            {
                FileInfo fi = new FileInfo(targetContentFile);
                ret.File = targetContentFile;
                ret.FileSize = fi.Length;
                ret.FileLastModified = fi.LastWriteTimeUtc;
            }
            return ret;
        }
        public void Reset()
        {
            File = string.Empty;
            // -1 marks "no file", since a real file length is never negative.
            FileSize = -1;
            FileLastModified = DateTime.MinValue;
        }
        private static void WriteParam(StreamWriter sw, string key, string value)
        {
            sw.Write(key);
            sw.Write('=');
            sw.WriteLine(value);
        }
        public void Write(string packInfoFile)
        {
            // The false argument overwrites any existing info file rather than appending to it.
            using (StreamWriter sw = new StreamWriter(packInfoFile, false, Encoding.UTF8))
            {
                WriteParam(sw, s_keyVer, s_version);
                WriteParam(sw, s_keyFile, File ?? string.Empty);
                WriteParam(sw, s_keyFileSize, FileSize.ToString());
                // Stored as raw ticks so Load can rebuild the exact DateTime; one second after
                // DateTime.MinValue is written as "10000000".
                WriteParam(sw, s_keyFileWriteTime, FileLastModified.Ticks.ToString());
            }
        }
        public static SimplePackInfo Load(string packInfoFile)
        {
            SimplePackInfo ret = new SimplePackInfo();
            if (System.IO.File.Exists(packInfoFile))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(packInfoFile))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // A line matches a key only when '=' sits right after it: for
                            // "FSize=2048", pos is 5, equal to the key's length, and the first 5
                            // characters equal "FSize", so "2048" is parsed, while "FSizeX=1"
                            // fails the length test.
                            int pos = line.IndexOf('=');
                            // Skips lines with no '=' (pos -1) or with an empty key (pos 0).
                            if (pos <= 0)
                            {
                                continue;
                            }
                            else if (pos == s_keyVer.Length && string.CompareOrdinal(line, 0, s_keyVer, 0, s_keyVer.Length) == 0)
                            {
                                line.Substring(pos + 1);
                            }
                            else if (pos == s_keyFile.Length && string.CompareOrdinal(line, 0, s_keyFile, 0, s_keyFile.Length) == 0)
                            {
                                ret.File = line.Substring(pos + 1);
                            }
                            else if (pos == s_keyFileSize.Length && string.CompareOrdinal(line, 0, s_keyFileSize, 0, s_keyFileSize.Length) == 0)
                            {
                                long s;
                                // An unparsable number is ignored, keeping the -1 default for this
                                // field.
                                if (long.TryParse(line.Substring(pos + 1), out s))
                                {
                                    ret.FileSize = s;
                                }
                            }
                            else if (pos == s_keyFileWriteTime.Length && string.CompareOrdinal(line, 0, s_keyFileWriteTime, 0, s_keyFileWriteTime.Length) == 0)
                            {
                                long s;
                                if (long.TryParse(line.Substring(pos + 1), out s))
                                {
                                    // The rebuilt DateTime has Kind Unspecified while CreateFor
                                    // stores a UTC time, but DateTime equality compares ticks
                                    // only, so Match still treats them as equal.
                                    ret.FileLastModified = new DateTime(s);
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Any read failure discards everything parsed so far and returns a reset
                    // record.
                    ret.Reset();
                }
            }
            return ret;
        }
        public bool Match(SimplePackInfo other)
        {
            // The path comparison is exact and case-sensitive, so the same file given with
            // different casing does not match.
            return File == other.File && FileSize == other.FileSize && FileLastModified == other.FileLastModified;
        }
    }
}

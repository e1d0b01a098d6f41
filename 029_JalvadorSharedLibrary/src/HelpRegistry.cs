using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.SharedLibrary.Help;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The help files that the program and the plug-ins register, each with a priority and the
    /// keyword extensions it serves. A keyword "name.ext" is looked up in the files registered for
    /// "ext", best priority (lowest number) first; a keyword without extension goes to the files
    /// registered without extensions.
    /// </summary>
    public class HelpRegistry : IHelpRegistry
    {
        private class Entry
        {
            public string Key;
            public int Priority;
            public DisplayHelp Help;
            public string[] Extensions;
        }

        private static readonly HelpRegistry s_instance = new HelpRegistry();
        private readonly List<Entry> _entries = new List<Entry>();
        private readonly object _lock = new object();

        public static HelpRegistry Instance => s_instance;

        public void RegisterHelpFile(string helpFileConstant, int priority, string fileName, params string[] extensions)
        {
            lock (_lock)
            {
                _entries.Add(new Entry
                {
                    Key = helpFileConstant,
                    Priority = priority,
                    Help = new DisplayHelp(fileName, extensions?.FirstOrDefault()),
                    Extensions = (extensions ?? new string[0]).Where(e => !string.IsNullOrEmpty(e)).Select(e => e.TrimStart('.').ToLowerInvariant()).ToArray()
                });
            }
        }

        public void UnregisterHelpFile(string helpFileConstant)
        {
            lock (_lock)
                _entries.RemoveAll(e => e.Key == helpFileConstant);
        }

        public bool IsURLExist(string url)
        {
            return !string.IsNullOrWhiteSpace(url) && FindFiles(url).Any(e => e.Help.HelpExists());
        }

        public void LaunchHelp(string helpTopicUrl)
        {
            string keyword = DisplayHelp.PrepareKeyword(helpTopicUrl);
            var entry = FindFiles(keyword).FirstOrDefault(e => e.Help.HelpExists());
            if (entry == null)
                throw new FileNotFoundException(string.Format(Properties.Localizable.ErrFileXNotFound, keyword), keyword);
            string extension = Path.GetExtension(keyword);
            entry.Help.LaunchHelp(entry.Extensions.Length > 0 && extension.Length > 0 ? keyword.Substring(0, keyword.Length - extension.Length) : keyword);
        }

        private IEnumerable<Entry> FindFiles(string keyword)
        {
            string extension = string.Empty;
            try { extension = Path.GetExtension(keyword ?? string.Empty).TrimStart('.').ToLowerInvariant(); } catch (ArgumentException) { }
            lock (_lock)
            {
                var matching = _entries.Where(e => extension.Length > 0 && e.Extensions.Contains(extension)).ToList();
                if (matching.Count == 0)
                    matching = _entries.Where(e => e.Extensions.Length == 0).ToList();
                return matching.OrderBy(e => e.Priority).ToList();
            }
        }
    }
}

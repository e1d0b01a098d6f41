/*
 * Builds the list of code snippets offered by the editor from an XML definition, given either as a
 * string or as an embedded resource of an assembly. Each entry is kept only if it has no related
 * feature, no controller is given, or the controller supports that feature. The title and
 * description are taken from the resource manager when it has text for them, and otherwise from
 * the XML. Image names are resolved to resource keys. Merge adds a second definition on top of the
 * first, replacing entries with the same shortcut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Xml.Serialization;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class Snippets
    {
        public Snippets(string snippets, IController controller, IDictionary resources, ResourceManager resourceManager)
        {
            Load(snippets, controller, resources, resourceManager);
        }

        public Snippets(string filePathName, Assembly assemblys, IController controller, IDictionary resources, ResourceManager resourceManager)
        {
            var snippets = LoadSnippetsFromFile(filePathName, assemblys);

            Load(snippets, controller, resources, resourceManager);
        }

        /// <summary>
        /// Entries whose shortcut matches an existing one, ignoring case, replace it. All other
        /// existing entries are kept.
        /// </summary>
        public void Merge(string filePathName, Assembly assemblys, IController controller, IDictionary resources, ResourceManager resourceManage)
        {
            var snippets = LoadSnippetsFromFile(filePathName, assemblys);
            Load(snippets, controller, resources, resourceManage, true);
        }

        public IEnumerable<SnippetSource> CodeSnippets => _codeSnippets;
        private List<SnippetSource> _codeSnippets = new List<SnippetSource>();

        private void Load(string snippets, IController controller, IDictionary resources, ResourceManager resourceManager, bool merge = false)
        {
            // A plain load starts from an empty list. This happens before parsing, so empty or
            // unreadable input leaves no snippets at all.
            if (!merge)
                _codeSnippets.Clear();

            if (string.IsNullOrWhiteSpace(snippets))
            {
                return;
            }

            CodeSnippet[] codeSnippets;
            try
            {
                var serializer = new XmlSerializer(typeof(CodeSnippetsDefinitions));
                using (var rdr = new StringReader(snippets))
                {
                    codeSnippets = ((CodeSnippetsDefinitions) serializer.Deserialize(rdr)).Snippets;
                }
            }
            catch (Exception ex)
            {
                // A parse failure is logged and the load ends, with no entries added.
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                return;
            }

            foreach (var codeSnipped in codeSnippets)
            {
                // If no controller is given, no feature filtering takes place, and every entry is
                // kept.
                if (string.IsNullOrWhiteSpace(codeSnipped.RelatedFeature) || controller == null || ControllerExtensions.SupportsFeature(controller, codeSnipped.RelatedFeature))
                {
                    if (merge)
                    {
                        // Only merges remove duplicates. In a plain load, repeated shortcuts in
                        // the same XML all stay in the list.
                        var oldSnippet = _codeSnippets.FirstOrDefault(item => string.Compare(codeSnipped.Shortcut, item.Shortcut, true) == 0);
                        if (oldSnippet != null)
                            _codeSnippets.Remove(oldSnippet);
                    }

                    _codeSnippets.Add(new SnippetSource
                    {
                        Shortcut = codeSnipped.Shortcut,
                        Title = GetLocalizeText(resourceManager, $"Str{codeSnipped.Shortcut}Statement", codeSnipped.Title),
                        Id = codeSnipped.Id,
                        Description = GetLocalizeText(resourceManager, $"Str{codeSnipped.Shortcut}StatementDescription", codeSnipped.Description),
                        Code = codeSnipped.Code,
                        ToolbarImageKey = GetResourceKeyByName(resources, codeSnipped.ImageToolbar),
                        ToolboxImageKey = GetResourceKeyByName(resources, codeSnipped.ImageToolbox),
                        SelectionStart = codeSnipped.SelectionStart,
                        SelectionLength = codeSnipped.SelectionLength,
                        HelpWord = codeSnipped.HelpWord
                    });
                }
            }
        }

        private static ResourceKey GetResourceKeyByName(IDictionary resources, string keyName)
        {
            ResourceKey iconKey = null;
            if (resources != null && !string.IsNullOrWhiteSpace(keyName) && resources.Contains(keyName))
            {
                // An entry that exists but is not a ResourceKey yields null, the same as a missing
                // entry.
                iconKey = resources[keyName] as ResourceKey;
            }

            return iconKey;
        }

        /// <summary>
        /// Any failure to open or read the resource is logged, and an empty string is returned.
        /// Load then treats that empty string as "no snippets".
        /// </summary>
        private static string LoadSnippetsFromFile(string filePathName, Assembly assembly)
        {
            try
            {
                using (var stream = assembly.GetManifestResourceStream(filePathName))
                {
                    using (var textReader = new StreamReader(stream))
                    {
                        return textReader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
            }

            return string.Empty;
        }

        private string GetLocalizeText(ResourceManager resourceManager, string key, string defaultText)
        {
            // GetString returns null for an unknown key, so missing and blank translations both
            // fall back to the XML text.
            string localizeText = resourceManager.GetString(key);
            if (!string.IsNullOrWhiteSpace(localizeText))
            {
                return localizeText;
            }

            return defaultText;
        }

        /// <summary>
        /// XML shape: a root CodeSnippets element holding a Snippets element with one CodeSnippet
        /// child per snippet.
        /// </summary>
        [Serializable]
        [XmlRoot(ElementName = "CodeSnippets")]
        public class CodeSnippetsDefinitions
        {
            [XmlArray("Snippets")]
            [XmlArrayItem("CodeSnippet")]
            public CodeSnippet[] Snippets { get; set; }
        }

        [Serializable]
        public class CodeSnippet
        {
            [XmlAttribute] public string Shortcut;
            [XmlAttribute] public string Title;
            [XmlAttribute] public string Id;
            [XmlElement] public string Description;
            [XmlElement] public string Code;
            [XmlElement] public string ImageToolbar;
            [XmlElement] public string ImageToolbox;
            [XmlAttribute] public string RelatedFeature;
            /// <summary>
            /// Both offsets are measured in characters into Code. They are written as SelStart and
            /// SelLen elements, and each defaults to 0 when absent.
            /// </summary>
            [XmlElement("SelStart")] public int SelectionStart;
            [XmlElement("SelLen")] public int SelectionLength;
            [XmlAttribute("HelpWord")] public string HelpWord;
        }

        /// <summary>
        /// The resolved form of a snippet, with localized text and image resource keys, as consumed
        /// by the completion data.
        /// </summary>
        public class SnippetSource
        {
            public string Shortcut;
            public string Title;
            public string Id;
            public string Description;
            public string Code;
            public ResourceKey ToolbarImageKey;
            public ResourceKey ToolboxImageKey;
            public int SelectionStart;
            public int SelectionLength;
            public string HelpWord;
        }
    }
}

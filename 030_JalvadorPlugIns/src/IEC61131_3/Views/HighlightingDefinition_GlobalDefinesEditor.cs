/*
 * Builds the syntax highlighting for the global defines editor. It starts from the current skin's
 * xshd scheme and adds two regex rules, built from the project's constants and its available
 * types. Loaded schemes are cached in a static dictionary by resource path, so all instances for
 * one skin share one parsed scheme. Each instance adds its rules to its own copy of the main rule
 * set. The other IHighlightingDefinition members pass through to the cached scheme.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.Themes;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    #region HighlightingDefinition_GlobalDefinesEditor

    class HighlightingDefinition_GlobalDefinesEditor : IHighlightingDefinition
    {
        private IHighlightingDefinition _source;
        private HighlightingRuleSet _mainRuleSet;

        /// <summary>
        /// Cache of loaded schemes keyed by resource path. Entries are never removed, so each
        /// scheme is loaded once per process.
        /// </summary>
        static Dictionary<string, IHighlightingDefinition> _sources = new Dictionary<string, IHighlightingDefinition>();

        internal const string s_nameRuleTypes = "IEC61131.STEditor.Rule.Types";
        internal const string s_nameRuleConstants = "IEC61131.STEditor.Rule.Constants";

        public const string s_ColorID_Types = "Keywords";
        public const string s_ColorID_Constants = "Constants";

        /// <summary>
        /// Loads the scheme as a component resource of this assembly, with the path appended to the
        /// assembly name. A null stream raises InvalidOperationException. On first load, named
        /// colors that have a user setting get a brush bound to that setting; later calls return
        /// the cached definition as it is.
        /// </summary>
        public static IHighlightingDefinition GetStaticDefinition(string xshdSchemeName)
        {
            IHighlightingDefinition def;
            if (!_sources.TryGetValue(xshdSchemeName, out def))
            {
                using (var s = Application.GetResourceStream(
                    new Uri("/" + Assembly.GetExecutingAssembly().GetName().Name + ";component/" + xshdSchemeName, UriKind.RelativeOrAbsolute)).Stream)
                {
                    if (s == null)
                        throw new InvalidOperationException(string.Format(Jalvador.SharedLibrary.Properties.Localizable.ErrFileXNotFound, xshdSchemeName));

                    using (XmlReader reader = new XmlTextReader(s))
                    {
                        _sources[xshdSchemeName] = def = ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(reader, null);
                    }
                }
                foreach (var f in def.NamedHighlightingColors)
                {
                    if (HighlightingBrushFromSettings.HasSettingForColor(f.Name))
                    {
                        f.Foreground = new HighlightingBrushFromSettings(f.Name);
                    }
                }
            }
            return def;
        }

        public HighlightingDefinition_GlobalDefinesEditor(IECContainer project)
        {
            // A null container is rejected up front, because its constants and types feed the
            // rules.
            if (project == null)
                throw new NullReferenceException("project");

            // The resource path depends on the active skin, so each skin gets its own cached
            // scheme.
            _source = GetStaticDefinition(string.Format(@"Themes/{0}/HighlightingSyntaxGlobalDefinesEditor.xshd",
                SkinService.Instance.SkinId));

            // Rules are added to a copy of the cached scheme's rule set, so each instance keeps
            // its own list.
            _mainRuleSet = _source.MainRuleSet.ShallowCopy();

            var sb = new StringBuilder(1024);

            var enumeratedConstants = project.GetEnumeratedConstants(false);
            var constantNames = new List<string>();

            // Leaf constants contribute their own path, and grouped ones contribute each
            // sub-item's path. A path ending in '#' also matches a literal that follows it: "X#"
            // becomes X\#[\w\.\+\-eE]*, which matches "X#1.5e+3".
            foreach (var c in enumeratedConstants)
            {
                if (c.IsLeaf)
                {
                    if (c.VariablePath.EndsWith("#"))
                    {
                        var regexPat = string.Format(@"{0}[\w\.\+\-eE]*", Regex.Escape(c.VariablePath));
                        constantNames.Add(regexPat);
                    }
                    else
                    {
                        constantNames.Add(Regex.Escape(c.VariablePath));
                    }
                }
                else
                {
                    foreach (var cc in c.SubItems)
                    {
                        constantNames.Add(Regex.Escape(cc.VariablePath));
                    }
                }
            }

            var constantNameRule = new HighlightingNamedRule(s_ColorID_Constants);

            // Alternatives are tried in sorted order with backtracking, and the trailing \b
            // rejects a match that ends mid-word.
            sb.Append(@"\b(?:");
            constantNames.Sort();
         
            int i = 0;
            foreach (string name in constantNames)
            {
                if (i++ != 0)
                    sb.Append('|');
                sb.Append(name);
            }
            sb.Append(@")\b");
            // IgnoreCase highlights names in any letter case, and CultureInvariant keeps that case
            // folding independent of the current culture.
            constantNameRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            // Falls back to a default color when the scheme has no Constants color.
            constantNameRule.Color = GetNamedColor(s_ColorID_Constants) ?? new HighlightingColor();
            MainRuleSet.Rules.Add(constantNameRule);
            sb.Clear();

            // user defined, e.g. struct

            List<string> types = new List<string>(project.AvailableTypes);
            // Types come from the container's AvailableTypes and are escaped below, so regex
            // characters in type names match literally.
            types.Sort();

            var typesRule = new HighlightingNamedRule(s_nameRuleTypes);

            sb.Append(@"\b(?:");

           
            int j=0;
            foreach (string type in types)
            {
                if (j++ != 0)
                    sb.Append('|');
                sb.Append(Regex.Escape(type));
            }
            sb.Append(@")\b");
            typesRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            typesRule.Color = GetNamedColor(s_ColorID_Types) ?? new HighlightingColor();
            MainRuleSet.Rules.Add(typesRule);
            sb.Clear();
        }

        #region Class Implementation
        /// <summary>
        /// Name, named rule sets, colors and properties all come from the shared scheme; only
        /// MainRuleSet belongs to the instance.
        /// </summary>
        public virtual string Name
        {
            get { return _source.Name; }
        }

        public virtual HighlightingRuleSet MainRuleSet
        {
            get { return _mainRuleSet; }
        }

        public virtual HighlightingRuleSet GetNamedRuleSet(string name)
        {
            return _source.GetNamedRuleSet(name);
        }

        public virtual HighlightingColor GetNamedColor(string name)
        {
            return _source.GetNamedColor(name);
        }

        public virtual IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get
            {
                return _source.NamedHighlightingColors;
            }
        }

        public virtual IDictionary<string, string> Properties
        {
            get { return _source.Properties; }
        }
        #endregion
    }
    #endregion
}

/*
 * Builds the syntax highlighting for ST previews. It starts from the skin's preview xshd scheme,
 * loaded once per resource path into a static cache. Each instance then adds its own rules for
 * project constants, project types and system function blocks. The cached main rule set is copied
 * per instance and the rules are appended to the copy. Function block names are read from
 * SystemFunctionBlocksCache for the current controller at construction, so a definition reflects
 * the blocks known at that moment. Other IHighlightingDefinition members delegate to the cached
 * scheme.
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
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    #region HighlightingDefinition_PreviewST

    class HighlightingDefinition_PreviewST : IHighlightingDefinition
    {
        private IHighlightingDefinition _source;
        private HighlightingRuleSet _mainRuleSet;

        /// <summary>
        /// Scheme cache keyed by resource path, separate from the global defines editor's cache.
        /// Entries stay for the life of the process.
        /// </summary>
        static Dictionary<string, IHighlightingDefinition> _sources = new Dictionary<string, IHighlightingDefinition>();

        internal const string s_nameRuleTypes = "IEC61131.STEditor.Rule.Types";
        internal const string s_nameRuleConstants = "IEC61131.STEditor.Rule.Constants";
        internal const string s_nameRuleFunctions = "IEC61131.STEditor.Rule.Functions";

        public const string s_ColorID_Types = "Keywords";
        public const string s_ColorID_Constants = "Constants";
        /// <summary>
        /// Functions share the Keywords color with types.
        /// </summary>
        public const string s_ColorID_Functions = "Keywords";

        /// <summary>
        /// Loads a component resource of this assembly with the xshd loader, and throws
        /// InvalidOperationException on a null stream. On first load only, named colors that have a
        /// user setting get a setting-backed brush; later calls return the cached definition.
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

        public HighlightingDefinition_PreviewST(IECContainer project)
        {
            // The container supplies constants and types for the rules, so null is rejected before
            // anything is loaded.
            if (project == null)
                throw new NullReferenceException("project");

            // The resource path depends on the active skin, giving one cached scheme per skin.
            _source = GetStaticDefinition(string.Format(@"Themes/{0}/HighlightingSyntaxPreviewST.xshd", 
                SkinService.Instance.SkinId));

            _mainRuleSet = _source.MainRuleSet.ShallowCopy();

            var sb = new StringBuilder(1024);

            var enumeratedConstants = project.GetEnumeratedConstants(false);
            var constantNames = new List<string>();
           
            // Leaf constants add their path and grouped constants add each sub-item's path. A path
            // ending in '#' is extended to match a following literal: "Y#" becomes
            // Y\#[\w\.\+\-eE]*, which matches "Y#10".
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

            // The group tries names in sorted order and backtracks to later names; \b stops a match
            // from ending inside a longer identifier.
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
            // IgnoreCase matches names in any letter case; CultureInvariant keeps that independent
            // of the current culture.
            constantNameRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            constantNameRule.Color = GetNamedColor(s_ColorID_Constants) ?? new HighlightingColor();
            // Added to this instance's copy of the cached scheme's rule set.
            MainRuleSet.Rules.Add(constantNameRule);
            sb.Clear();

            // user defined, e.g. struct

            List<string> types = new List<string>(project.AvailableTypes);
            // Sorting sets the order of the alternatives. Names are escaped when appended, so
            // regex characters in type names match literally.
            types.Sort();

            var typesRule = new HighlightingNamedRule(s_nameRuleTypes);

            sb.Append(@"\b(?:");


            int j = 0;
            foreach (string type in types)
            {
                if (j++ != 0)
                    sb.Append('|');
                sb.Append(Regex.Escape(type));
            }
            sb.Append(@")\b");
            typesRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            // Types use the Keywords color, with a default color when the scheme has none.
            typesRule.Color = GetNamedColor("Keywords") ?? new HighlightingColor();
            MainRuleSet.Rules.Add(typesRule);
            sb.Clear();

            var fnBlocks = new List<FunctionBlockInfo>();

            // Fills fnBlocks from the shared SystemFunctionBlocksCache service for the current
            // controller.
            ServiceManager.GetService<SystemFunctionBlocksCache>()
                .GetSystemBlocks(ref fnBlocks, MPSingletons.Controller);

            var fnBlocksRule = new HighlightingNamedRule(s_nameRuleFunctions);

            // Plain parentheses here, but ExplicitCapture on the Regex below keeps the group
            // non-capturing.
            sb.Append(@"\b(");

            int k = 0;
            foreach (FunctionBlockInfo info in fnBlocks)
            {
                // Only non-instanciable blocks are listed whose display name is at least two
                // characters long and made only of letters, digits or '_': "ABS" is kept, while
                // "A" and "MY-FB" are not.
                if (!info.IsInstanciable && info.DisplayName.Length > 1)
                {
                    bool valid = true;
                    foreach (char c in info.DisplayName)
                    {
                        if (!(char.IsLetterOrDigit(c) || c == '_'))
                        {
                            valid = false;
                            break;
                        }
                    }
                    if (valid)
                    {
                        if (k++ != 0)
                            sb.Append('|');
                        sb.Append(Regex.Escape(info.DisplayName));
                    }
                }
            }
            sb.Append(@")\b");
            // With no valid blocks the pattern becomes "\b()\b", whose empty alternative matches
            // at word boundaries, so the rule is only added when a block is listed.
            fnBlocksRule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            // Function names use the Keywords color, falling back to a default color.
            fnBlocksRule.Color = GetNamedColor("Keywords") ?? new HighlightingColor();
            if (k > 0)
                MainRuleSet.Rules.Add(fnBlocksRule);
            sb.Clear();
        }

        #region Class Implementation
        /// <summary>
        /// Everything except MainRuleSet comes from the shared cached scheme.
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

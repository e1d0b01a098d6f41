// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting.Xshd): reads an .xshd highlighting definition:
// its named colours, properties and rule sets (spans, keywords, rules, imports).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            XElement root = XDocument.Load(reader, LoadOptions.SetLineInfo).Root;
            if (root == null || root.Name.LocalName != "SyntaxDefinition")
                throw new HighlightingDefinitionInvalidException("The root element must be <SyntaxDefinition>.");
            return new Reader(root, resolver).Read();
        }

        sealed class Reader
        {
            readonly XElement root;
            readonly IHighlightingDefinitionReferenceResolver resolver;
            readonly XmlHighlightingDefinition definition;
            // rule sets and the elements they are read from, filled after all are known (they may refer to each other)
            readonly List<KeyValuePair<HighlightingRuleSet, XElement>> pending = new List<KeyValuePair<HighlightingRuleSet, XElement>>();
            readonly List<KeyValuePair<HighlightingRuleSet, string>> imports = new List<KeyValuePair<HighlightingRuleSet, string>>();

            public Reader(XElement root, IHighlightingDefinitionReferenceResolver resolver)
            {
                this.root = root;
                this.resolver = resolver;
                definition = new XmlHighlightingDefinition((string)root.Attribute("name"));
            }

            public IHighlightingDefinition Read()
            {
                foreach (XElement e in root.Elements())
                {
                    switch (e.Name.LocalName)
                    {
                        case "Color":
                            HighlightingColor color = ReadColor(e);
                            if (string.IsNullOrEmpty(color.Name))
                                throw Error(e, "A named colour needs a name.");
                            if (definition.Colors.ContainsKey(color.Name))
                                throw Error(e, "Duplicate colour name '" + color.Name + "'.");
                            definition.Colors.Add(color.Name, color);
                            break;
                        case "Property":
                            definition.Properties[(string)e.Attribute("name") ?? string.Empty] = (string)e.Attribute("value");
                            break;
                    }
                }
                foreach (XElement e in root.Elements().Where(x => x.Name.LocalName == "RuleSet"))
                {
                    string name = (string)e.Attribute("name");
                    HighlightingRuleSet ruleSet = string.IsNullOrEmpty(name) ? definition.MainRuleSet : new HighlightingRuleSet { Name = name };
                    if (!string.IsNullOrEmpty(name))
                    {
                        if (definition.RuleSets.ContainsKey(name))
                            throw Error(e, "Duplicate rule set name '" + name + "'.");
                        definition.RuleSets.Add(name, ruleSet);
                    }
                    pending.Add(new KeyValuePair<HighlightingRuleSet, XElement>(ruleSet, e));
                }
                for (int i = 0; i < pending.Count; i++)   // nested rule sets are appended while reading
                    FillRuleSet(pending[i].Key, pending[i].Value);
                foreach (KeyValuePair<HighlightingRuleSet, string> import in imports)
                {
                    HighlightingRuleSet source = ResolveRuleSet(import.Value, root);
                    foreach (HighlightingSpan span in source.Spans.ToList())
                        import.Key.Spans.Add(span);
                    foreach (HighlightingRule rule in source.Rules.ToList())
                        import.Key.Rules.Add(rule);
                }
                return definition;
            }

            void FillRuleSet(HighlightingRuleSet ruleSet, XElement e)
            {
                bool ignoreCase = (bool?)e.Attribute("ignoreCase") ?? false;
                foreach (XElement child in e.Elements())
                {
                    switch (child.Name.LocalName)
                    {
                        case "Span":
                            ruleSet.Spans.Add(ReadSpan(child, ignoreCase));
                            break;
                        case "Keywords":
                            ruleSet.Rules.Add(ReadKeywords(child, ignoreCase));
                            break;
                        case "Rule":
                            ruleSet.Rules.Add(new HighlightingRule
                            {
                                Regex = CreateRegex(child, child.Value, ignoreCase),
                                Color = ReadColorReference(child)
                            });
                            break;
                        case "Import":
                            imports.Add(new KeyValuePair<HighlightingRuleSet, string>(ruleSet, (string)child.Attribute("ruleSet")));
                            break;
                    }
                }
            }

            HighlightingSpan ReadSpan(XElement e, bool ignoreCase)
            {
                var span = new HighlightingSpan { SpanColor = ReadColorReference(e) };
                XElement begin = e.Elements().FirstOrDefault(x => x.Name.LocalName == "Begin");
                XElement end = e.Elements().FirstOrDefault(x => x.Name.LocalName == "End");
                string beginText = begin != null ? begin.Value : (string)e.Attribute("begin");
                string endText = end != null ? end.Value : (string)e.Attribute("end");
                if (string.IsNullOrEmpty(beginText))
                    throw Error(e, "A span needs a begin expression.");
                bool multiline = (bool?)e.Attribute("multiline") ?? false;
                span.StartExpression = CreateRegex(e, beginText, ignoreCase);
                span.EndExpression = string.IsNullOrEmpty(endText) ? (multiline ? null : new Regex("$", RegexOptions.CultureInvariant)) : CreateRegex(e, endText, ignoreCase);
                if (begin != null)
                    span.StartColor = ReadColorReference(begin);
                if (end != null)
                    span.EndColor = ReadColorReference(end);
                XElement nested = e.Elements().FirstOrDefault(x => x.Name.LocalName == "RuleSet");
                if (nested != null)
                {
                    span.RuleSet = new HighlightingRuleSet { Name = (string)nested.Attribute("name") };
                    pending.Add(new KeyValuePair<HighlightingRuleSet, XElement>(span.RuleSet, nested));
                }
                else if (e.Attribute("ruleSet") != null)
                {
                    span.RuleSet = ResolveRuleSet((string)e.Attribute("ruleSet"), e);
                }
                return span;
            }

            HighlightingRule ReadKeywords(XElement e, bool ignoreCase)
            {
                List<string> words = e.Elements().Where(x => x.Name.LocalName == "Word").Select(x => x.Value.Trim())
                    .Where(w => w.Length > 0).OrderByDescending(w => w.Length).ToList();
                if (words.Count == 0)
                    throw Error(e, "Keywords need at least one word.");
                var pattern = new StringBuilder();
                // a word boundary only where the word begins/ends with a word character
                pattern.Append(char.IsLetterOrDigit(words[0][0]) || words[0][0] == '_' ? @"\b(?>" : "(?>");
                pattern.Append(string.Join("|", words.Select(Regex.Escape)));
                pattern.Append(")");
                if (words.All(w => char.IsLetterOrDigit(w[w.Length - 1]) || w[w.Length - 1] == '_'))
                    pattern.Append(@"\b");
                return new HighlightingRule
                {
                    Regex = new Regex(pattern.ToString(), RegexOptions.CultureInvariant | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)),
                    Color = ReadColorReference(e)
                };
            }

            HighlightingRuleSet ResolveRuleSet(string reference, XElement at)
            {
                if (string.IsNullOrEmpty(reference))
                    return definition.MainRuleSet;
                int slash = reference.IndexOf('/');
                if (slash >= 0)
                {
                    IHighlightingDefinition other = resolver != null ? resolver.GetDefinition(reference.Substring(0, slash)) : null;
                    HighlightingRuleSet set = other != null ? other.GetNamedRuleSet(reference.Substring(slash + 1)) : null;
                    if (set == null)
                        throw Error(at, "Rule set '" + reference + "' not found.");
                    return set;
                }
                HighlightingRuleSet ruleSet;
                if (!definition.RuleSets.TryGetValue(reference, out ruleSet))
                    throw Error(at, "Rule set '" + reference + "' not found.");
                return ruleSet;
            }

            /// <summary>The colour a color="..." attribute names, or an unnamed one from foreground=/background=/... attributes.</summary>
            HighlightingColor ReadColorReference(XElement e)
            {
                string name = (string)e.Attribute("color");
                if (!string.IsNullOrEmpty(name))
                {
                    int slash = name.IndexOf('/');
                    if (slash >= 0)
                    {
                        IHighlightingDefinition other = resolver != null ? resolver.GetDefinition(name.Substring(0, slash)) : null;
                        HighlightingColor c = other != null ? other.GetNamedColor(name.Substring(slash + 1)) : null;
                        if (c == null)
                            throw Error(e, "Colour '" + name + "' not found.");
                        return c;
                    }
                    HighlightingColor named = definition.GetNamedColor(name);
                    if (named == null)
                        throw Error(e, "Colour '" + name + "' not found.");
                    return named;
                }
                if (e.Attribute("foreground") != null || e.Attribute("background") != null
                    || e.Attribute("fontWeight") != null || e.Attribute("fontStyle") != null)
                {
                    HighlightingColor color = ReadColor(e);
                    color.Name = string.Empty;
                    return color;
                }
                return null;
            }

            HighlightingColor ReadColor(XElement e)
            {
                var color = new HighlightingColor { Name = (string)e.Attribute("name") };
                color.Foreground = ReadBrush(e, "foreground");
                color.Background = ReadBrush(e, "background");
                string weight = (string)e.Attribute("fontWeight");
                if (weight != null)
                    color.FontWeight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight);
                string style = (string)e.Attribute("fontStyle");
                if (style != null)
                    color.FontStyle = (FontStyle)new FontStyleConverter().ConvertFromInvariantString(style);
                return color;
            }

            HighlightingBrush ReadBrush(XElement e, string attribute)
            {
                string text = (string)e.Attribute(attribute);
                if (string.IsNullOrEmpty(text))
                    return null;
                try
                {
                    return new SimpleHighlightingBrush((Color)ColorConverter.ConvertFromString(text));
                }
                catch (FormatException ex)
                {
                    throw Error(e, "Invalid colour '" + text + "': " + ex.Message);
                }
            }

            static Regex CreateRegex(XElement e, string pattern, bool ignoreCase)
            {
                try
                {
                    return new Regex(pattern, RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | (ignoreCase ? RegexOptions.IgnoreCase : RegexOptions.None));
                }
                catch (ArgumentException ex)
                {
                    throw Error(e, "Invalid regular expression '" + pattern + "': " + ex.Message);
                }
            }

            static HighlightingDefinitionInvalidException Error(XElement e, string message)
            {
                var info = (IXmlLineInfo)e;
                return new HighlightingDefinitionInvalidException(info.HasLineInfo()
                    ? string.Format(CultureInfo.InvariantCulture, "{0} (line {1}, column {2})", message, info.LineNumber, info.LinePosition)
                    : message);
            }
        }
    }

    sealed class HighlightingDefinitionInvalidException : Exception
    {
        public HighlightingDefinitionInvalidException(string message)
            : base(message)
        {
        }
    }
}

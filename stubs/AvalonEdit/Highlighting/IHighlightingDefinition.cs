// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): a syntax highlighting definition.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
        HighlightingRuleSet MainRuleSet { get; }
        HighlightingRuleSet GetNamedRuleSet(string name);
        HighlightingColor GetNamedColor(string name);
        IEnumerable<HighlightingColor> NamedHighlightingColors { get; }
        IDictionary<string, string> Properties { get; }
    }

    /// <summary>Finds the definitions that another definition refers to by name.</summary>
    public interface IHighlightingDefinitionReferenceResolver
    {
        IHighlightingDefinition GetDefinition(string name);
    }

    /// <summary>A definition read from .xshd: named colours, rule sets and properties.</summary>
    sealed class XmlHighlightingDefinition : IHighlightingDefinition
    {
        readonly Dictionary<string, HighlightingColor> colors = new Dictionary<string, HighlightingColor>();
        readonly Dictionary<string, HighlightingRuleSet> ruleSets = new Dictionary<string, HighlightingRuleSet>();
        readonly Dictionary<string, string> properties = new Dictionary<string, string>();

        public XmlHighlightingDefinition(string name)
        {
            Name = name;
            MainRuleSet = new HighlightingRuleSet();
        }

        public string Name { get; private set; }
        public HighlightingRuleSet MainRuleSet { get; private set; }
        public IDictionary<string, string> Properties { get { return properties; } }
        public IEnumerable<HighlightingColor> NamedHighlightingColors { get { return colors.Values; } }
        internal Dictionary<string, HighlightingColor> Colors { get { return colors; } }
        internal Dictionary<string, HighlightingRuleSet> RuleSets { get { return ruleSets; } }

        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            if (string.IsNullOrEmpty(name))
                return MainRuleSet;
            HighlightingRuleSet ruleSet;
            return ruleSets.TryGetValue(name, out ruleSet) ? ruleSet : null;
        }

        public HighlightingColor GetNamedColor(string name)
        {
            HighlightingColor color;
            return name != null && colors.TryGetValue(name, out color) ? color : null;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

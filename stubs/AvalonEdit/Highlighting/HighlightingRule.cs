// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): rules, spans and rule sets of a definition.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>Text that matches Regex gets Color.</summary>
    public class HighlightingRule
    {
        public Regex Regex { get; set; }
        public HighlightingColor Color { get; set; }

        public override string ToString()
        {
            return "[HighlightingRule " + Regex + "]";
        }
    }

    /// <summary>Text from a match of StartExpression to a match of EndExpression, highlighted by RuleSet.</summary>
    public class HighlightingSpan
    {
        public Regex StartExpression { get; set; }
        public Regex EndExpression { get; set; }
        public HighlightingRuleSet RuleSet { get; set; }
        public HighlightingColor StartColor { get; set; }
        public HighlightingColor SpanColor { get; set; }
        public HighlightingColor EndColor { get; set; }

        public override string ToString()
        {
            return "[HighlightingSpan " + StartExpression + " ... " + EndExpression + "]";
        }
    }

    public class HighlightingRuleSet
    {
        readonly List<HighlightingSpan> spans = new List<HighlightingSpan>();
        readonly List<HighlightingRule> rules = new List<HighlightingRule>();

        public string Name { get; set; }
        public IList<HighlightingSpan> Spans { get { return spans; } }
        public IList<HighlightingRule> Rules { get { return rules; } }

        public override string ToString()
        {
            return "[HighlightingRuleSet " + Name + "]";
        }
    }
}

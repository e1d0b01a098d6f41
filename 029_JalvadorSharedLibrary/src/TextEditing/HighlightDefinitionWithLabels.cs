/*
 * Wraps an AvalonEdit highlighting definition, passing name, named rule sets, colors and
 * properties through to it while exposing its own copy of the main rule set. In that copy it looks
 * for the rules whose colors are named Label and Comment. UpdateLabelRule adds, refreshes or
 * removes one extra rule that highlights the current label names in the Label color. Only the
 * copy's rule list changes, so the source's main rule set keeps its original rules.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class HighlightDefinitionWithLabels : IHighlightingDefinition
    {
        private IHighlightingDefinition _source;
        private HighlightingRule _ruleLabelUsage;
        private bool _ruleLabelIsActive;
        private ProgramCodeLabels _labels;
        private HighlightingRuleSet _mainRuleSet;


        /// <summary>
        /// source is required and a null throws NullReferenceException; labels may be null, which
        /// makes UpdateLabelRule treat the label list as empty.
        /// </summary>
        public HighlightDefinitionWithLabels(IHighlightingDefinition source,
            ProgramCodeLabels labels,
            params HighlightingRule[] extra)
        {
            if (source == null)
                throw new NullReferenceException(nameof(source));
            _source = source;
            _labels = labels;
            _ruleLabelUsage = new HighlightingRule();
            _mainRuleSet = source.MainRuleSet.ShallowCopy();

            // Names are compared ignoring case, and the scan stops as soon as both rules are set.
            // The usage rule takes the Label color so label uses look like declarations; without a
            // Label rule it gets no color.
            foreach (var rule in _mainRuleSet.Rules)
            {
                if (string.Equals(rule.Color.Name, "Label", StringComparison.OrdinalIgnoreCase))
                {
                    this.RuleLabelDeclaration = rule;
                    _ruleLabelUsage.Color = rule.Color;
                }
                else if (string.Equals(rule.Color.Name, "Comment", StringComparison.OrdinalIgnoreCase))
                {
                    this.RuleComment = rule;
                }

                if (this.RuleLabelDeclaration != null && this.RuleComment != null)
                    break;
            }
        }




        public virtual string Name => _source.Name;

        public virtual HighlightingRuleSet MainRuleSet => _mainRuleSet;

        public virtual HighlightingRuleSet GetNamedRuleSet(string name) => _source.GetNamedRuleSet(name);

        public virtual HighlightingColor GetNamedColor(string name) => _source.GetNamedColor(name);

        public virtual IEnumerable<HighlightingColor> NamedHighlightingColors => _source.NamedHighlightingColors;

        public virtual IDictionary<string, string> Properties => _source.Properties;

        /// <summary>
        /// Rebuilds one case-insensitive pattern that alternates all label names between word
        /// boundaries: labels Start and Loop give \b(?:Start|Loop)\b, with the trailing '|'
        /// overwritten by ')'. The rule is added to the copied set only once and removed when no
        /// labels remain.
        /// </summary>
        public void UpdateLabelRule()
        {
            if (_labels != null && _labels.Count > 0)
            {
                StringBuilder sb = new StringBuilder(512);
                sb.Append(@"\b(?:");
                foreach (var label in _labels)
                {
                    sb.Append(label.Name);
                    sb.Append('|');
                }
                sb[sb.Length - 1] = ')';
                sb.Append(@"\b");
                _ruleLabelUsage.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase);
                if (!_ruleLabelIsActive)
                {
                    this._mainRuleSet.Rules.Add(_ruleLabelUsage);
                    _ruleLabelIsActive = true;
                }
            }
            else
            {
                if (_ruleLabelIsActive)
                {
                    _ruleLabelIsActive = false;
                    _mainRuleSet.Rules.Remove(_ruleLabelUsage);
                }
            }
        }

        public HighlightingRule RuleLabelDeclaration { get; private set; }
        /// <summary>
        /// Null while the label usage rule is not in the rule set.
        /// </summary>
        public HighlightingRule RuleCurrentLabels => _ruleLabelIsActive ? _ruleLabelUsage : null;
        public HighlightingRule RuleComment { get; private set; }
    }
}

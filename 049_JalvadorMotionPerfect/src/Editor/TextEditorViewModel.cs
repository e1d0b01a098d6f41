/*
 * Wraps an AvalonEdit highlighting definition so that names from a ProgramCodeLabels collection
 * are also colored wherever they are used. The constructor takes the source's main rule set
 * through ShallowCopy and looks in it for the rules whose color is named "Label" and "Comment".
 * All other members pass straight through to the source. UpdateLabelRule rebuilds one
 * case-insensitive whole-word regex from the current label names and adds or removes that rule in
 * the held rule set, so it has to be called again whenever the labels change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Indentation;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Microsoft.Win32;
using ICSharpCode.AvalonEdit.Utils;

namespace Jalvador.MotionPerfect.Editor
{
    internal class HighlightDefinitionWithLabels : IHighlightingDefinition
    {
        IHighlightingDefinition _source;
        HighlightingRule _ruleLabelUsage;
        bool _ruleLabelIsActive;
        ProgramCodeLabels _labels;
        HighlightingRuleSet _mainRuleSet;

        public HighlightDefinitionWithLabels(IHighlightingDefinition source, ProgramCodeLabels labels, params HighlightingRule[] extra)
        {
            if (source == null)
            {
                throw new NullReferenceException("source");
            }
            _source = source;
            _labels = labels;
            _ruleLabelUsage = new HighlightingRule();
            // UpdateLabelRule later adds and removes rules on this set, which is what MainRuleSet
            // returns.
            _mainRuleSet = source.MainRuleSet.ShallowCopy();

            // Find the label definition rule and the comment rule
            foreach (HighlightingRule rule in _mainRuleSet.Rules)
            {
                // Rules are recognised by the name of their color, ignoring case; the usage rule
                // borrows the declaration's color so declared and used labels look the same.
                if (string.Compare(rule.Color.Name, "Label", ignoreCase: true) == 0)
                {
                    RuleLabelDeclaration = rule;
                    _ruleLabelUsage.Color = rule.Color;
                }
                else if (string.Compare(rule.Color.Name, "Comment", ignoreCase: true) == 0)
                {
                    RuleComment = rule;
                }
                // The scan stops once both are found; if either is absent its property stays null.
                if (RuleLabelDeclaration != null && RuleComment != null)
                {
                    break;
                }
            }
        }

        public string Name
        {
            get { return _source.Name; }
        }

        public HighlightingRuleSet MainRuleSet
        {
            get { return _mainRuleSet; }
        }

        public HighlightingRuleSet GetNamedRuleSet(string name)
        {
            return _source.GetNamedRuleSet(name);
        }

        public HighlightingColor GetNamedColor(string name)
        {
            return _source.GetNamedColor(name);
        }

        public IEnumerable<HighlightingColor> NamedHighlightingColors
        {
            get { return _source.NamedHighlightingColors; }
        }

        public IDictionary<string, string> Properties => _source.Properties;

        public void UpdateLabelRule()
        {
            if (_labels != null && _labels.Count > 0)
            {
                // Example: labels "Start" and "Loop" build \b(?:Start|Loop|, then the trailing '|'
                // is overwritten with ')' and \b appended, giving \b(?:Start|Loop)\b.
                StringBuilder exp = new StringBuilder(512);
                exp.Append(@"\b(?:");
                foreach (CodeLabel label in _labels)
                {
                    exp.Append(label.Name);
                    exp.Append('|');
                }
                exp[exp.Length - 1] = ')';
                exp.Append(@"\b");
                _ruleLabelUsage.Regex = new Regex(exp.ToString(), RegexOptions.IgnoreCase);

                // The same rule object is added only once; later calls just replace its Regex.
                if (!_ruleLabelIsActive)
                {
                    _mainRuleSet.Rules.Add(_ruleLabelUsage);
                    _ruleLabelIsActive = true;
                    return;
                }
            }
            else if (_ruleLabelIsActive)
            {
                _ruleLabelIsActive = false;
                _mainRuleSet.Rules.Remove(_ruleLabelUsage);
            }
        }

        public HighlightingRule RuleLabelDeclaration { get; private set; }
        /// <summary>
        /// Returns null while the usage rule is not in the rule set.
        /// </summary>
        public HighlightingRule RuleCurrentLabels
        {
            get
            {
                if (!_ruleLabelIsActive)
                {
                    return null;
                }
                return _ruleLabelUsage;
            }
        }
        public HighlightingRule RuleComment { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    /// <summary>
    /// BASIC highlighting: the labels of the program plus two case-insensitive whole-word rules
    /// built from the controller's token table, one for commands (functions, keywords, modifiers)
    /// and one for system variables and constants. Each rule is cached on the controller under its
    /// own key and reused only while its Id matches the controller type and version.
    /// </summary>
    internal class HighlightDefinition_BAS : HighlightDefinitionWithLabels
    {
        internal const String s_nameRuleVariables = "Editor.Rule.ControllerVariables_BAS";
        internal const String s_nameRuleCommands = "Editor.Rule.ControllerCommands_BAS";
        private HighlightingNamedRule _ruleVariables;
        private HighlightingNamedRule _ruleCommands;

        public HighlightDefinition_BAS(IHighlightingDefinition source, ProgramCodeLabels labels, IController c)
            : base(source, labels)
        {
            // With no controller, no controller rules are added.
            if (c != null && c.TokenTable != null)
            {
                String consolidatedControllerID = c.GetControllerTypeAndVersion();
                _ruleCommands = GetRule(c, s_nameRuleCommands, consolidatedControllerID, "ControllerCommands",
                    t => t._type == TokenType_t.Normal || t._type == TokenType_t.Special || t._type == TokenType_t.TokenModifier);
                _ruleVariables = GetRule(c, s_nameRuleVariables, consolidatedControllerID, "ControllerVariables",
                    t => t._type == TokenType_t.SystemVariable || t._type == TokenType_t.Constant);
            }
            UpdateLabelRule();
        }

        /// <summary>
        /// Takes the cached rule of the controller, or builds it from the matching token names;
        /// null when no token matches. The rule is added to this definition's MainRuleSet.
        /// </summary>
        private HighlightingNamedRule GetRule(IController c, string ruleName, string controllerID, string colorName, Func<TokenBase_t, bool> filter)
        {
            var rule = c.GetAttachedObject(ruleName) as HighlightingNamedRule;
            if (rule != null && rule.Id != controllerID)
            {
                // Controller is probably different - the rule needs to be regenerated.
                rule = null;
            }
            if (rule == null)
            {
                // Descending ordinal order puts a longer name before any of its prefixes, so the
                // atomic group matches the longest name.
                var names = c.TokenTable.FilterTokens<TokenBase_t>(filter)
                    .Select(t => t._name)
                    .Where(n => !string.IsNullOrEmpty(n) && char.IsLetter(n[0]))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderByDescending(n => n, StringComparer.Ordinal)
                    .ToList();
                if (names.Count == 0)
                    return null;
                StringBuilder sb = new StringBuilder(1024);
                sb.Append(@"\b(?>");
                sb.Append(string.Join("|", names.Select(Regex.Escape)));
                sb.Append(@")\b");
                rule = new HighlightingNamedRule(ruleName, controllerID);
                rule.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
                rule.Color = GetNamedColor(colorName) ?? new HighlightingColor();
                c.SetAttachedObject(ruleName, rule);
            }
            MainRuleSet.Rules.Add(rule);
            return rule;
        }

        public HighlightingNamedRule RuleControllerCommands { get { return _ruleCommands; } }

        public HighlightingNamedRule RuleControllerVariables { get { return _ruleVariables; } }
    }
}

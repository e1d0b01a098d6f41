/*
 * Builds MC_CONFIG syntax highlighting by adding two generated regex rules, one for controller
 * commands and one for controller variables, to a base definition. Each rule is cached on the
 * controller under a fixed name and tagged with the controller's type-and-version string. It is
 * rebuilt only when that tag no longer matches, or when no rule is cached yet. Both the rebuilt
 * and the reused rules are added to the main rule set. With no controller, no rules are added.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.MotionPerfect.Editor.BASIC;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// The labels part of the base definition is given null here.
    /// </summary>
    internal class HighlightDefinition_MC_CONFIG : HighlightDefinitionWithLabels
    {
        /// <summary>
        /// Keys under which the generated rules are stored on the controller with
        /// SetAttachedObject.
        /// </summary>
        internal const String s_nameRuleVariables = "Editor.Rule.ControllerVariables_MC";
        internal const String s_nameRuleCommands = "Editor.Rule.ControllerCommands_MC";
        private HighlightingNamedRule _ruleVariables;
        private HighlightingNamedRule _ruleCommands;

        public HighlightDefinition_MC_CONFIG(IHighlightingDefinition source, 
            List<TokenBase_t> vars,
            List<TokenBase_t> cmds,
            IController c)
            : base(source, null)
        {
            if (c != null)
            {
                // Used as the rule Id; a cached rule with a different Id belongs to another
                // controller type or version.
                String consolidatedControllerID = c.GetControllerTypeAndVersion();
                StringBuilder sb = new StringBuilder(1024);
                _ruleCommands = c.GetAttachedObject(s_nameRuleCommands) as HighlightingNamedRule;
                if (_ruleCommands != null && _ruleCommands.Id != consolidatedControllerID)
                { 
                    // Controller is probably different - the rule needs to be regenerated.
                    _ruleCommands = null;
                }
                // The command rule is built only when there are commands; otherwise a still-valid
                // cached rule, or none, is used.
                if (_ruleCommands == null && cmds.Count > 0)
                {
                    sb.Length = 0;
                    _ruleCommands = new HighlightingNamedRule(s_nameRuleCommands, consolidatedControllerID);
                    // \b on both sides limits matches to whole words, and the atomic group (?>…)
                    // stops retries with other alternatives once one has matched.
                    sb.Append(@"\b(?>");
                    // Sorts the caller's list in place, in descending order. This is needed
                    // because of the atomic group: for the input AXIS_ENABLE, the alternative
                    // AXIS_ENABLE comes before AXIS. If AXIS came first it would match, the
                    // closing \b would fail on the underscore, and no other alternative would be
                    // tried.
                    cmds.Sort((x, y) => { return String.Compare(y._name, x._name); });
                    Int32 n = 0;
                    foreach (TokenBase_t s in cmds)
                    {
                        // Puts a separator before every name except the first, e.g. A, B, C gives
                        // A|B|C.
                        if (n++ > 0) { sb.Append('|'); }
                        sb.Append(s._name);
                    }
                    sb.Append(@")\b");
                    _ruleCommands.Regex = new Regex(
                        sb.ToString(),
                        RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
                    // Falls back to a default colour when the skin defines no ControllerCommands
                    // colour.
                    _ruleCommands.Color = GetNamedColor("ControllerCommands") ?? new HighlightingColor();
                    // Stores the new rule so later definitions for the same controller reuse it
                    // instead of rebuilding the pattern.
                    c.SetAttachedObject(s_nameRuleCommands, _ruleCommands);
                }
                if (_ruleCommands != null)
                {
                    MainRuleSet.Rules.Add(_ruleCommands);
                }

                {
                    _ruleVariables = c.GetAttachedObject(s_nameRuleVariables) as HighlightingNamedRule;
                    if (_ruleVariables != null && _ruleVariables.Id != consolidatedControllerID)
                    { 
                        // Controller is probably different - the rule needs to be regenerated.
                        _ruleVariables = null;
                    }
                    // Unlike commands, a null variable list is tolerated.
                    if (_ruleVariables == null && vars != null && vars.Count > 0)
                    {
                        sb.Length = 0; // Reset StringBuilder
                        sb.Append(@"\b(?>"); // Add Word Boundary & Atomic Grouping
                        _ruleVariables = new HighlightingNamedRule(s_nameRuleVariables, consolidatedControllerID);
                        // Same descending in-place sort as for commands, for the same reason.
                        vars.Sort((x, y) => { return String.Compare(y._name, x._name); });
                        Int32 n = 0;
                        foreach (TokenBase_t s in vars)
                        {
                            if (n++ > 0) 
                            { 
                                sb.Append('|'); 
                            }
                            sb.Append(s._name);
                        }
                        sb.Append(@")\b");
                        _ruleVariables.Regex = new Regex(
                            sb.ToString(),
                            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
                        _ruleVariables.Color = GetNamedColor("ControllerVariables") ?? new HighlightingColor();
                        c.SetAttachedObject(s_nameRuleVariables, _ruleVariables);
                    }
                    if (_ruleVariables != null)
                    {
                        MainRuleSet.Rules.Add(_ruleVariables);
                    }
                }
            }
        }

        /// <summary>
        /// Null when there was no controller, or no variables and no valid cached rule.
        /// </summary>
        public HighlightingNamedRule RuleControllerVariables { get { return _ruleVariables; } }
    }
}

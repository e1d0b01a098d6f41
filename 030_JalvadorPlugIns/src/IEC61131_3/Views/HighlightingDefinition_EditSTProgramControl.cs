using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.AvalonEdit.Highlighting;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Highlighting of the ST program editor: the preview's rules (constants, types, system
    /// functions) and the function blocks of the project and its libraries, in the functions'
    /// colour.
    /// </summary>
    class HighlightingDefinition_EditSTProgramControl : HighlightingDefinition_PreviewST
    {
        internal const string s_nameRuleProjectBlocks = "IEC61131.STEditor.Rule.ProjectBlocks";

        public HighlightingDefinition_EditSTProgramControl(IECContainer project)
            : base(project)
        {
            List<string> names = project.UDFBs.Concat(project.LibFBs).Select(b => b.DisplayName)
                                        .Where(n => n.Length > 0 && n.All(c => char.IsLetterOrDigit(c) || c == '_')).ToList();
            if (!names.Any())
                return;
            HighlightingNamedRule rule = new HighlightingNamedRule(s_nameRuleProjectBlocks);
            StringBuilder pattern = new StringBuilder(@"\b(?:");
            pattern.Append(string.Join("|", names.Select(Regex.Escape)));
            pattern.Append(@")\b");
            rule.Regex = new Regex(pattern.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            rule.Color = GetNamedColor(s_ColorID_Functions) ?? new HighlightingColor();
            MainRuleSet.Rules.Add(rule);
        }
    }
}

/*
 * Builds a new rule set with the source's name and the same span and rule objects in new
 * collections, so adding or removing entries on the copy leaves the source's lists unchanged.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
    using ICSharpCode.AvalonEdit.Highlighting;

    public static class HighlightingRuleSet_Extensions
    {
        public static HighlightingRuleSet ShallowCopy(this HighlightingRuleSet source)
        {
            var mainRuleSet = new HighlightingRuleSet();
            mainRuleSet.Name = source.Name;
            foreach (var span in source.Spans)
            {
                mainRuleSet.Spans.Add(span);
            }
            foreach (var rule in source.Rules)
            {
                mainRuleSet.Rules.Add(rule);
            }

            return mainRuleSet;
        }
    }
}

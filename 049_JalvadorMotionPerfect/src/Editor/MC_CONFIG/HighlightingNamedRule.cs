using System;
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// A highlighting rule kept on the controller (as an attached object under its Name) so that
    /// editors share it; Id is the controller type and version the rule was built for, so a rule of
    /// another controller is rebuilt.
    /// </summary>
    internal class HighlightingNamedRule : HighlightingRule
    {
        public HighlightingNamedRule(String name, String id)
        {
            Name = name;
            Id = id;
        }

        public String Name { get; private set; }

        public String Id { get; private set; }
    }
}

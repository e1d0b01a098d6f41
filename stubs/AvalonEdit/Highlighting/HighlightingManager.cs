// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Highlighting): the registry of highlighting definitions by
// name; it starts with a small built-in "XML" definition.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        static readonly HighlightingManager instance = new HighlightingManager();

        const string builtInXml =
            "<SyntaxDefinition name='XML'>" +
            "<Color name='Comment' foreground='Green'/>" +
            "<Color name='CData' foreground='Blue'/>" +
            "<Color name='XmlTag' foreground='DarkMagenta'/>" +
            "<Color name='AttributeName' foreground='Red'/>" +
            "<Color name='AttributeValue' foreground='Blue'/>" +
            "<RuleSet>" +
            "<Span color='Comment' multiline='true' begin='&lt;!--' end='--&gt;'/>" +
            "<Span color='CData' multiline='true' begin='&lt;!\\[CDATA\\[' end='\\]\\]&gt;'/>" +
            "<Span color='AttributeValue' multiline='true' begin='\"' end='\"'/>" +
            "<Rule color='XmlTag'>&lt;/?[\\w:.-]+|/?&gt;</Rule>" +
            "<Rule color='AttributeName'>[\\w:.-]+(?=\\s*=)</Rule>" +
            "</RuleSet>" +
            "</SyntaxDefinition>";

        readonly Dictionary<string, IHighlightingDefinition> byName = new Dictionary<string, IHighlightingDefinition>(StringComparer.OrdinalIgnoreCase);

        public static HighlightingManager Instance { get { return instance; } }

        HighlightingManager()
        {
            using (var reader = XmlReader.Create(new StringReader(builtInXml)))
                byName.Add("XML", HighlightingLoader.Load(reader, this));
        }

        /// <summary>The definition of that name (the built-in "XML"), or null.</summary>
        public IHighlightingDefinition GetDefinition(string name)
        {
            IHighlightingDefinition definition;
            return name != null && byName.TryGetValue(name, out definition) ? definition : null;
        }
    }
}

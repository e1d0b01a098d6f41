/*
 * Presents a snippet source as an entry in the BASIC toolbox. Its name, id and details are read
 * from the wrapped snippet, and dragging the entry starts a text drag of the snippet's shortcut
 * tagged with a fixed type descriptor.
 */
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.MotionPerfect.Editor.BAS.Toolbox
{
    public class BASSnippetToolBoxComponent : BASToolBoxComponent
    {
        public const string ObjectTypeDescriptor = "MINOLIN_SNIPPET";

        private SnippetSource _codeSnippets;

        /// <summary>
        /// Uses the snippet's own ToolboxImageKey as the entry's icon.
        /// </summary>
        public BASSnippetToolBoxComponent(SnippetSource codeSnippet)
            : base(codeSnippet.ToolboxImageKey)
        {
            _codeSnippets = codeSnippet;
        }

        /// <summary>
        /// Lets the caller choose the icon instead of taking the snippet's ToolboxImageKey.
        /// </summary>
        public BASSnippetToolBoxComponent(SnippetSource codeSnippet, ResourceKey icon)
            : base(icon)
        {
            _codeSnippets = codeSnippet;
        }

        public override void DoDragDrop(DependencyObject source)
        {
            // The drag carries only the snippet's Shortcut text, not the whole snippet, marked
            // with ObjectTypeDescriptor.
            DragDropHelper.DoDragDropText(source, _codeSnippets.Shortcut, ObjectTypeDescriptor);
        }

        /// <summary>
        /// Returns the wrapped SnippetSource object itself, not a copy of its text.
        /// </summary>
        public override object Source
        {
            get
            {
                return _codeSnippets;
            }
        }

        public override string DetailedInfo
        {
            get
            {
                return _codeSnippets.Description;
            }
        }

        public override string Name
        {
            get
            {
                return _codeSnippets.Title;
            }
        }

        public override string Id
        {
            get
            {
                return _codeSnippets.Id;
            }
        }

        /// <summary>
        /// Keyword, Comment and Description all return Name, so each one gives the snippet's Title.
        /// </summary>
        public override string Keyword
        {
            get
            {
                return Name;
            }
        }

        public override string Comment
        {
            get
            {
                return Name;
            }
        }

        public override string Description
        {
            get
            {
                return Name;
            }
        }

        public override string HelpKeyword
        {
            get
            {
                // Prefixes the help word with the BASIC help path, for example a HelpWord of
                // "MOVE" gives "MinoLin/MOVE".
                return "MinoLin/" + _codeSnippets.HelpWord;
            }
        }
    }
}

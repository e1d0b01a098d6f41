/*
 * Toolbox entries for the IEC editors. Each entry holds display data and a code snippet, and
 * dragging it hands the snippet to DragDropHelper.DoDragDropText. The subclasses differ only in
 * the clipboard format string they pass to the base constructor, so a drop target can tell which
 * editor the snippet belongs to. Only the id is checked for null.
 */
using System;
using System.Windows;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    #region EditorToolBoxComponent class

    /// <summary>
    /// Base for all editor toolbox entries. It stores the values handed in by a subclass and serves
    /// them back through the ToolBoxComponentBase overrides.
    /// </summary>
    internal class EditorToolBoxComponent : ToolBoxComponentBase
    {
        public EditorToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source, string clipboardFormat)
            : base(source)
        {
            _name = name;
            _keyword = keyword;
            // A null id throws ArgumentNullException. The other arguments are stored as given, so
            // a null name, keyword, code or comment replaces the empty-string defaults.
            _id = id ?? throw new ArgumentNullException("id");
            _code = code;
            _comment = comment;
            _iconKey = iconKey;
            _clipboardFormat = clipboardFormat;
        }

        private string _id;
        private ResourceKey _iconKey;
        private string _clipboardFormat;
        /// <summary>
        /// These initializers run before the constructor body, which always assigns the fields
        /// again, so they only matter if a value is never set.
        /// </summary>
        private string _name = string.Empty;
        private string _keyword = string.Empty;
        private string _code = string.Empty;
        private string _comment = string.Empty;

        public override string Name
            => _name;

        public override string Id
            => _id;

        public override string Keyword
            => _keyword;

        public override ResourceKey IconKey
            => _iconKey;

        /// <summary>
        /// Drags the stored code as text tagged with this entry's clipboard format. The drag is
        /// started from the given source element.
        /// </summary>
        public override void DoDragDrop(DependencyObject source)
            => DragDropHelper.DoDragDropText(source, _code, _clipboardFormat);

        public override string Comment
            => _comment;

        /// <summary>
        /// Description is the same text as Comment; subclasses only change it by overriding one of
        /// them.
        /// </summary>
        public override string Description
            => Comment;
    }

    #endregion // EditorToolBoxComponent class

    #region FBDToolBoxComponent class

    internal class FBDToolBoxComponent : EditorToolBoxComponent
    {
        public const string ObjectTypeDescriptor = "CF_K5FBD";

        public FBDToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source)
            : base(name, keyword, id, code, comment, iconKey, source, ObjectTypeDescriptor)
        { }
    }

    #endregion // FBDToolBoxComponent class

    #region LadderToolBoxComponent class

    internal class LadderToolBoxComponent : EditorToolBoxComponent
    {
        public const string ObjectTypeDescriptor = "CF_K5LD";

        public LadderToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source)
            : base(name, keyword, id, code, comment, iconKey, source, ObjectTypeDescriptor)
        { }
    }

    #endregion // LadderToolBoxComponent class

    #region FreeFormLadderToolBoxComponent class

    internal class FreeFormLadderToolBoxComponent : EditorToolBoxComponent
    {
        public const string ObjectTypeDescriptor = "K5CF_FFLD";
        public FreeFormLadderToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source)
            : base(name, keyword, id, code, comment, iconKey, source, ObjectTypeDescriptor)
        { }
    }

    #endregion // FreeFormLadderToolBoxComponent class

    #region SFCToolBoxComponent class

    internal class SFCToolBoxComponent : EditorToolBoxComponent
    {
        public const string ObjectTypeDescriptor = "CF_K5SFC";

        public SFCToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source)
            : base(name, keyword, id, code, comment, iconKey, source, ObjectTypeDescriptor)
        { }
    }

    #endregion // SFCToolBoxComponent class

    #region STToolBoxComponent class

    internal class STToolBoxComponent : EditorToolBoxComponent
    {
        /// <summary>
        /// The ST entry uses the standard WPF text format rather than a custom one, so its snippet
        /// is offered as plain text. This is the only subclass whose descriptor is a static
        /// readonly field and not a constant.
        /// </summary>
        public static readonly string ObjectTypeDescriptor = DataFormats.Text;

        public STToolBoxComponent(string name, string keyword, string id, string code, string comment, ResourceKey iconKey, object source)
            : base(name, keyword, id, code, comment, iconKey, source, ObjectTypeDescriptor)
        { }
    }

    #endregion // STToolBoxComponent class
}

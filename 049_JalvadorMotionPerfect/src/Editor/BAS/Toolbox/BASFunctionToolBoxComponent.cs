/*
 * Wraps a code label as a draggable toolbox and IntelliSense entry. Name, Id and Keyword all come
 * from the label's name. When the label is a LibraryFunction, its Description supplies
 * DetailedInfo, Comment and Description; otherwise all three are null. Dragging sends the name as
 * text tagged with ObjectTypeDescriptor.
 */
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.BAS.Toolbox
{
    public class BASFunctionToolBoxComponent : BASToolBoxComponent
    {
        #region public constants

        /// <summary>
        /// Passed to DragDropHelper together with the entry's name when a drag starts.
        /// </summary>
        public const string ObjectTypeDescriptor = "MINOLIN_FUNCTION";

        #endregion

        #region private/public fields


        private readonly CodeLabel _source;
        private readonly LibraryFunction _function;
        #endregion

        #region constructors

        /// <summary>
        /// Supplies no icon, so the base IconKey stays null.
        /// </summary>
        public BASFunctionToolBoxComponent(CodeLabel source) : base(null)
        {
            _source = source;
            // Null when the label is not a LibraryFunction, which leaves the description-based
            // members null.
            _function = _source as LibraryFunction;
        }

        public BASFunctionToolBoxComponent(CodeLabel source, ResourceKey icon) : base(icon)
        {
            _source = source;
            _function = _source as LibraryFunction;
        }

        #endregion

        #region public IToolBoxItem

        public override object Source => _source;

        public override string DetailedInfo => _function?.Description;

        public override void DoDragDrop(DependencyObject source)
        {
            DragDropHelper.DoDragDropText(source, this.Name, ObjectTypeDescriptor);
        }

        #endregion

        #region INamed

        public override string Name => _source.Name;

        /// <summary>
        /// Id equals Name, so two labels with the same name yield the same Id.
        /// </summary>
        public override string Id => _source.Name;

        #endregion

        #region IIntellisenseObject

        public override string Keyword => Name;

        public override string Comment => DetailedInfo;

        public override string Description => DetailedInfo;

        public override string HelpKeyword => "MinoLin/FUNCTION";

        #endregion
    }
}

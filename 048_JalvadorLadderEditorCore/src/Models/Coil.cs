/*
 * Models a coil cell whose CoilType is set through its setter at construction. Each change of the
 * type raises a notification and marks the network's owner as modified.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Coil : Cell
    {
        #region Fields

        private CoilType _coilType;

        #endregion

        #region Constructor

        public Coil(Network owner, CoilType coilType)
            : base(owner)
        {
            // A non-default type therefore notifies and calls RaiseModified during construction,
            // after the base has registered the cell.
            CoilType = coilType;
        }

        #endregion

        #region Properties

        public CoilType CoilType
        {
            get { return _coilType; }
            set
            {
                if (_coilType != value)
                {
                    _coilType = value;
                    NotifyPropertyChanged("CoilType");
                    RaiseModified();
                }
            }
        }
        #endregion

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitCoil(this);
        }
    }
}

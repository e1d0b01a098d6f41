/*
 * Models a data cell whose DataType the insert visitors check to decide where it may connect. Each
 * change after construction raises a notification and marks the network's owner as modified.
 */
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore.Models
{
    public class Data : Cell
    {
        #region Fields

        private DataType _dataType;

        #endregion

        #region Constructor

        public Data(Network owner, DataType dataType)
            : base(owner)
        {
            // Assigned straight to the field, so construction neither notifies nor marks the
            // owner, unlike the coil and contact constructors.
            _dataType = dataType;
        }

        #endregion

        #region Properties

        public DataType DataType
        {
            get { return _dataType; }
            set
            {
                if (_dataType != value)
                {
                    _dataType = value;
                    NotifyPropertyChanged("DataType");
                    RaiseModified();
                }
            }
        }

        #endregion

        public override T AcceptVisitor<T>(IElementVisitor<T> visitor)
        {
            return visitor.VisitData(this);
        }
    }
}

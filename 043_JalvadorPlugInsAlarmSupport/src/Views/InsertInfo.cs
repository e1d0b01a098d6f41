/*
 * Holds the observable state of a button's insert command: the target position, whether insertion
 * is allowed, and whether a copy of the selection is inserted. Each setter raises a change
 * notification only when the new value differs from the stored one.
 */
using System.Windows.Controls;

using Jalvador.BaseLib;

namespace Jalvador.PlugIns.AlarmSupport.Views
{
    public class InsertInfo : NotifyPropertyChangedBase
    {
        int _insertPos;
        bool _canInsert;
        bool _insertCopy; // when true will insert a copy of selection

        public int InsertPos
        {
            get => _insertPos;
            set
            {
                if(_insertPos != value)
                {
                    _insertPos = value;
                    NotifyPropertyChanged(nameof(InsertPos));
                }
            }
        }

        public bool CanInsert
        {
            get => _canInsert;
            set
            {
                if(_canInsert != value)
                {
                    _canInsert = value;
                    NotifyPropertyChanged(nameof(CanInsert));
                }
            }
        }

        public bool InsertCopy
        {
            get => _insertCopy;
            set
            {
                if(_insertCopy != value)
                {
                    _insertCopy = value;
                    NotifyPropertyChanged(nameof(InsertCopy));
                }
            }
        }

        public InsertInfo()
        {
            // The field starts at 0, so this assignment to -1 goes through the setter and raises a
            // notification.
            InsertPos = -1; // not part of a collection
        }

        /// <summary>
        /// Reuses the InsertInfo already set as the button's parameter, so anything bound to that
        /// instance sees the update. A new one is created and attached only when the parameter is
        /// absent or of another type.
        /// </summary>
        public static void SetCommandParameter(Button btn, int insertAt, bool insertCopy)
        {
            var cp = btn.CommandParameter as InsertInfo;

            if(cp == null)
            {
                cp = new InsertInfo();

                btn.CommandParameter = cp;
            }

            cp.InsertPos = insertAt;
            cp.InsertCopy = insertCopy;
        }
    }
}

/*
 * Holds a function text and two integers, Sm and Su, as change-notifying properties, with a
 * derived flag telling whether the function is MBOXSTATE and a copy method.
 */
using Jalvador.BaseLib;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class FieldMemoryManagerUnit : NotifyPropertyChangedBase
    {
        string _function;
        int _sm;
        int _su;

        /// <summary>
        /// Case-insensitive, so "MboxState" also matches; a null function never matches and gives
        /// false.
        /// </summary>
        public bool IsMboxState
        {
            get { return string.Compare(_function, "MBOXSTATE", true) == 0; }
        }

        public string Function
        {
            get { return _function; }
            set
            {
                if (_function != value)
                {
                    _function = value;

                    NotifyPropertyChanged("Function");
                    // IsMboxState is derived from Function, so its notification has to be raised
                    // with it.
                    NotifyPropertyChanged("IsMboxState");
                }
            }
        }

        public int Sm
        {
            get { return _sm; }
            set
            {
                if (_sm != value)
                {
                    _sm = value;

                    NotifyPropertyChanged("Sm");
                }
            }
        }

        public int Su
        {
            get { return _su; }
            set
            {
                if (_su != value)
                {
                    _su = value;

                    NotifyPropertyChanged("Su");
                }
            }
        }

        /// <summary>
        /// Returns a separate object with the same three values, so editing the copy leaves this
        /// one unchanged.
        /// </summary>
        public FieldMemoryManagerUnit Clone()
        {
            return new FieldMemoryManagerUnit { Function = this.Function, Sm = this.Sm, Su = this.Su };
        }
    }
}

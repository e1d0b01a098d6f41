/*
 * Adds a static PropertyChangedStatic event shared by all instances and raised after the instance
 * notification; it fires even while the base has notifications disabled, because only the base
 * call checks that flag.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalvador.BaseLib
{
    #region Extended NotifyPropertyChanged interface

    public class NotifyPropertyChangedBaseEx : NotifyPropertyChangedBase
    {
        public static event PropertyChangedEventHandler PropertyChangedStatic;

        protected override void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.NotifyPropertyChanged(propertyName);
            var h = PropertyChangedStatic;
            if (h != null)
            {
                h(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
    #endregion Extended NotifyPropertyChanged interface

}

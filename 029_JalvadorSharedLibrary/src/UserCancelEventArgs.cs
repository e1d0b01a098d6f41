/*
 * Extends CancelEventArgs with a settable UserPrompted flag that starts out false.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public class UserCancelEventArgs : CancelEventArgs
    {
        public UserCancelEventArgs() : base ()
        {
        }

        public bool UserPrompted
        {
            get;
            set;
        }
  
    }
}

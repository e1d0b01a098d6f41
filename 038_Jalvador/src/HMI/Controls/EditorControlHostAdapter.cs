/*
 * Uses reflection to find the control that an object exposes through a public property named
 * Control. It returns null when the argument is null, when the type has no such property, or when
 * the property's value is not a Control.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Jalvador.HMI.Controls
{
    internal class EditorControlHostAdapter
    {
        public static Control GetHostedBy(Control c)
        {
            Control retval = null;

            // A non-client component's pseudo parent
            // property.
            if (c != null)
            {
                // The PropertyInfo is cached for the last type seen and looked up again when an
                // object of another type arrives. If the property is missing, the cache stays null
                // and the lookup repeats on every call.
                if ((_miControlProperty == null)
                        || (c.GetType() != _miControlProperty.ReflectedType))
                {
                    _miControlProperty = c.GetType().GetProperty("Control");
                }

                if (_miControlProperty != null)
                {
                    object obj = _miControlProperty.GetValue(c, null);

                    retval = obj as Control;
                }
            }

            return retval;
        }

        private static PropertyInfo _miControlProperty = null;
    }
}

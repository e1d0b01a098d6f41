/*
 * Builds WPF and Windows Forms cursors, either from a file next to an assembly or from an
 * application resource. The file overloads all funnel into the assembly-based method. The resource
 * methods look up a ComponentResourceKey and accept a URI string; the WPF method also accepts an
 * element whose Cursor is reused.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Cursors = System.Windows.Input.Cursors;
using MouseCursor = System.Windows.Forms.Cursor;

namespace Jalvador.SharedLibrary
{
    public static class CursorLoader
    {
        public static Cursor LoadCursorFromFile(string cursorName)
        {
            return CursorLoader.LoadCursorFromFile(cursorName, typeof(CursorLoader).Assembly);
        }

        /// <summary>
        /// Type is the name of the generic parameter here, so the file is looked up beside the
        /// assembly of the type argument.
        /// </summary>
        public static Cursor LoadCursorFromFile<Type>(string cursorName)
        {
            return CursorLoader.LoadCursorFromFile(cursorName, typeof(Type).Assembly);
        }

        /// <summary>
        /// Loads the cursor file located in the 'containerAssembly's path.
        /// </summary>
        public static Cursor LoadCursorFromFile(string cursorName, Assembly containerAssembly)
        {
            // A blank name returns null before the assembly is checked. A blank name with a null
            // assembly therefore does not throw.
            if (string.IsNullOrWhiteSpace(cursorName))
                return null;

            if (containerAssembly == null)
                throw new ArgumentNullException("containerAssembly");

            // The name is resolved against the folder of the assembly's Location. An absolute
            // cursorName makes Path.Combine return it unchanged.
            string cursorPath = Path.Combine(Path.GetDirectoryName(containerAssembly.Location), cursorName);

            return new Cursor(cursorPath);
        }

        public static Cursor LoadCursorFromResource(ComponentResourceKey cursorKey, FrameworkElement resourceContext = null)
        {
            Cursor resKey = null;
            if (cursorKey != null)
            {
                object _res;
                if (resourceContext != null)
                {
                    // With an element, FindResource searches from that element upward and then the
                    // application resources. Without one, only Application.Current is searched.
                    // Both throw when the key is not found.
                    _res = resourceContext.FindResource(cursorKey);
                }
                else
                {
                    _res = Application.Current.FindResource(cursorKey);
                }

                string path = _res as string;
                if (path != null)
                {
                    // A string resource must be an absolute URI that Application.GetResourceStream
                    // can open, such as a pack URI to an embedded cursor.
                    resKey = new Cursor(Application.GetResourceStream(new Uri(path, UriKind.Absolute)).Stream);
                }
                else
                {
                    var refEl = _res as FrameworkElement;
                    if (refEl != null)
                    {
                        // An element resource lends its own Cursor. Any other resource type leaves
                        // the result null.
                        resKey = refEl.Cursor;
                    }
                }
            }

            return resKey;
        }
        /// <summary>
        /// Uses the same lookup as LoadCursorFromResource but builds a Windows Forms cursor. Only
        /// string resources are handled; anything else returns null.
        /// </summary>
        public static MouseCursor LoadFormsCursorFromResource(ComponentResourceKey cursorKey, FrameworkElement resourceContext)
        {
            MouseCursor resKey = null;
            if (cursorKey != null)
            {
                object _res;
                if (resourceContext != null)
                {
                    _res = resourceContext.FindResource(cursorKey);
                }
                else
                {
                    _res = Application.Current.FindResource(cursorKey);
                }

                string path = _res as string;
                if (path != null)
                {
                    resKey = new MouseCursor(Application.GetResourceStream(new Uri(path, UriKind.Absolute)).Stream);
                }
            }

            return resKey;
        }
    }
}

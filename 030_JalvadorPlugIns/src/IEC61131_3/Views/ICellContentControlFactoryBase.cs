/*
 * Contract for the editor behind a CellContentControl: it creates the editing element, starts
 * editing with optional forced text, ends with or without commit, and reports whether editing is
 * active.
 */
using System.Windows;

using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    public interface ICellContentControlFactoryBase
    {
        object CreateEditingElement(Style editingElementStyle, CellContentControl control);
        void BeginEdit(object editingElement, string forceText);
        void EndEdit(object editingElement, bool commit);
        bool IsEditing(object editingElement);
    }
}

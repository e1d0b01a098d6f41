/*
 * Creates editing elements for a CellContentControl and drives their edit cycle: BeginEdit can
 * force text into the element, EndEdit commits or discards the edit, and IsEditing reports whether
 * an edit is in progress.
 */
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface ICellContentControlFactoryBase
    {
        object CreateEditingElement(Style editingElementStyle, CellContentControl control);
        void BeginEdit(object editingElement, string forceText);
        void EndEdit(object editingElement, bool commit);
        bool IsEditing(object editingElement);
    }
}

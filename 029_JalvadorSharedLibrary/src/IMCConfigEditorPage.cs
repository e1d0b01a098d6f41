/*
 * One page of the config parameter editor. It is initialized with the editor and exposes a
 * category, a UI element and an editing flag. It adds and clears its own toolbar items and is
 * XML-serializable.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigEditorPage : IXmlSerializable
    {
        void Initialize(IMCConfigParameterEditor context);
        bool IsEditing { get; set; }
        string Category { get; }
        UIElement UI { get; }
        void FillToolBar(ToolBar control);
        void ClearToolBar(ToolBar control);
    }
}

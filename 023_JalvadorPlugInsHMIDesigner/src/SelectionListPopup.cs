using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.HMIComponents.Editor;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Lists the controls of the page open in an editor; picking one selects it in the editor.
    /// </summary>
    public class SelectionListPopup : Popup
    {
        public SelectionListPopup(PageEditor editor)
        {
            StaysOpen = false;
            var list = new ListBox
            {
                ItemsSource = editor.EditorControl.Hosts.OfType<ControlHost>().OrderBy(h => h.ContentName).ToList(),
                DisplayMemberPath = nameof(ContentHost.ContentName),
                MaxHeight = 400,
                MinWidth = 160
            };
            list.SelectionChanged += (s, e) =>
            {
                if (list.SelectedItem is ControlHost host)
                {
                    editor.EditorControl.Selection.Replace(host, true);
                    IsOpen = false;
                }
            };
            Child = new Border { Child = list, BorderThickness = new Thickness(1), BorderBrush = SystemColors.ActiveBorderBrush };
        }
    }
}

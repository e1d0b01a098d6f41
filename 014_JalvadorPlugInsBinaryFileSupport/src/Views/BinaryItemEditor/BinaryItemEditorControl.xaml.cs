using System.Collections;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.BinaryFileSupport.Views.BinaryItemEditor
{
    /// <summary>
    /// Interaction logic for BinaryItemEditorControl.xaml: shows the bytes of a binary item's file
    /// (read only).
    /// </summary>
    public partial class BinaryItemEditorControl : UserControl, IDocumentControl
    {
        public BinaryItemEditorControl(BinaryItem item, IDocumentContainer container)
        {
            Item = item;
            Container = container;
            InitializeComponent();
            Reload();
        }

        public BinaryItem Item { get; }

        /// <summary>
        /// Reads the item's file again (nothing while it has none).
        /// </summary>
        public void Reload()
        {
            __lbLines.ItemsSource = File.Exists(Item.FileNameAndPath) ? HexDump.Lines(File.ReadAllBytes(Item.FileNameAndPath)).ToList() : null;
        }

        public IDocumentContainer Container { get; }
        public IInputElement DefaultFocusedElement => __lbLines;
        public IToolBarContainer ToolBars => null;
        public IDocumentControlSettings Settings => null;
        public IEnumerable DataPath => new object[] { Item.Group, Item }.Where(p => p != null);
        public string HelpKeyword => "MotionPerfect/Binary_File";
    }
}

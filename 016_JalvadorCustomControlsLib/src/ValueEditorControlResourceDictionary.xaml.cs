/*
 * Code-behind for a XAML resource dictionary with one shared static Instance. Its PreviewKeyDown
 * handler forwards to the PreviewKeyDownToTraversalRequest extension on the sending
 * FrameworkElement.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.SharedLibrary;

namespace Jalvador.CustomControlsLib
{
    /// <summary>
    /// Interaction logic for ValueEditorControlResourceDictionary.xaml
    /// </summary>
    public partial class ValueEditorControlResourceDictionary : ResourceDictionary
    {
        public static readonly ValueEditorControlResourceDictionary Instance = new ValueEditorControlResourceDictionary();

        public ValueEditorControlResourceDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender is cast with as, so it is expected to be a FrameworkElement.
        /// </summary>
        private void PreviewKeyDownToTraversalRequest(object sender, KeyEventArgs e)
        {
            (sender as FrameworkElement).PreviewKeyDownToTraversalRequest(sender, e);
        }
    }
}

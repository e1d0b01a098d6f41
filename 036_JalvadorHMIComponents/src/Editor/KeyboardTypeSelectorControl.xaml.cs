namespace Jalvador.HMIComponents.Editor
{
    using System.Windows.Controls;

    /// <summary>
    /// The keyboard layout chooser that focused edit of a virtual keyboard shows; its
    /// DataContext is the VirtKeyboardEventDetector.
    /// </summary>
    public partial class KeyboardTypeSelectorControl : UserControl
    {
        public KeyboardTypeSelectorControl()
        {
            InitializeComponent();
        }
    }
}

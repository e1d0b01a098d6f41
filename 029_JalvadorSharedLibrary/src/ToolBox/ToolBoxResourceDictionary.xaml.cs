using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.ToolBox.SettingsModel;

namespace Jalvador.SharedLibrary.ToolBox
{
    public partial class ToolBoxResourceDictionary : ResourceDictionary
    {
        #region Fields

        /// <summary>
        /// Shared instance so the templates and their event handlers are loaded once.
        /// </summary>
        public static readonly ToolBoxResourceDictionary Instance = new ToolBoxResourceDictionary();
        #endregion

        public ToolBoxResourceDictionary()
        {
            InitializeComponent();
        }

        #region events handling
        //Method that handles the click on the selection check box of a category or of a component
        private void OnItemSelectCheckBox_Click(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            if (checkBox == null) { return; }

            Category cat = checkBox.DataContext as Category;
            if (cat != null)
            {
                foreach (Component component in cat.Components)
                {
                    // An indeterminate category (null) counts as selected, so clicking a mixed
                    // checkbox selects every component.
                    component.IsSelected = cat.IsSelected.GetValueOrDefault(true);
                }
            }
            else
            {
                SettingsModel.Component component = checkBox.DataContext as SettingsModel.Component;
                if (component != null)
                {
                    (component.Parent as Category)?.UpdateIsSelected();
                }
            }
        }

        //Visual and data changing event/effect of the toll icons. By clicking on the toolBox 
        private void Item_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The handlers live in a shared dictionary, so the tree view that owns the item is
            // found by walking up the visual tree; items outside one get no drag handling.
            ToolBoxItemTreeView view = (sender as DependencyObject).FindVisualParent<ToolBoxItemTreeView>();
            if (view != null)
            {
                view.DragDropHelper.OnMouseDown(sender as FrameworkElement, e);
            }
        }

        //Drop the tool in the choosen panel if the button is not anymore pressed down
        private void Item_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ToolBoxItemTreeView view = (sender as DependencyObject).FindVisualParent<ToolBoxItemTreeView>();
            if (view != null)
            {
                view.DragDropHelper.OnMouseUp(sender as FrameworkElement, e);
            }
        }

        // Follow the item in the space depending of the wished position
        private void Item_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ToolBoxItemTreeView view = (sender as DependencyObject).FindVisualParent<ToolBoxItemTreeView>();
            if (view != null)
            {
                view.DragDropHelper.OnMouseMove(sender as FrameworkElement, e);
            }
        }
        #endregion

        #region static method
        /// <summary>
        /// to give the size for the software icons
        /// </summary>
        /// <param name="sizing">Icon size: none, small, large or real size</param>
        public static Size GetIconSize(IconSizing sizing)
        {
            switch (sizing)
            {
                // A zero size hides icons.
                case IconSizing.None: return new Size(0, 0);
                case IconSizing.Small: return new Size(16, 16);
                case IconSizing.Large: return new Size(32, 32);
                case IconSizing.Medium: return new Size(24, 24);
                // Infinity means no size constraint, so the icon keeps its natural size. Unknown
                // values fall back to the same.
                case IconSizing.RealSize: return new Size(double.PositiveInfinity, double.PositiveInfinity);
                default: return new Size(double.PositiveInfinity, double.PositiveInfinity);
            }
        }
        #endregion
    }
}

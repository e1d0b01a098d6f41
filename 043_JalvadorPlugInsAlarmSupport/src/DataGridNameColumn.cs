/*
 * Provides a data grid template column that renders only Alarm rows, using a cell template looked
 * up from resources and filled with the alarm's name. It also defines an attached IsEditing
 * property whose change callback selects all text in a TextBox and moves focus and keyboard focus
 * to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AlarmSupport
{
    public class DataGridNameColumn : DataGridTemplateColumn
    {
        private DataTemplate _dtNameCell;

        /// <summary>
        /// The callback runs on every change, to true or to false, and acts only when the target is
        /// a TextBox.
        /// </summary>
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.RegisterAttached(
            name          : "IsEditing",
            propertyType  : typeof(bool),
            ownerType     : typeof(DataGridNameColumn),
            defaultMetadata: new UIPropertyMetadata(
            BaseLib.BoxedBool.False,
            (o, e) =>
            {
                if (o is TextBox tb)
                {
                    tb.SelectAll();
                    tb.Focus();
                    Keyboard.Focus(tb);
                }
            }));

        /// <summary>
        /// Attached-property setter, needed to set IsEditing from XAML.
        /// </summary>
        public static void SetIsEditing(UIElement target,
                                        bool      value)
        {
            target.SetValue(IsEditingProperty,
                            value);
        }

        /// <summary>
        /// Attached-property getter, which unboxes the stored bool.
        /// </summary>
        public static bool GetIsEditing(UIElement target)
        {
            return (bool) target.GetValue(IsEditingProperty);
        }

        #region Overrides of DataGridColumn

        protected override FrameworkElement GenerateElement(DataGridCell cell,
                                                            object dataItem)
        {
            var index = DataGridRow.GetRowContainingElement(cell).GetIndex();

            var alarm = dataItem as Alarm;

            if (alarm != null)
            {
                // The "dtNameCell" template is looked up once from the cell's resources, cached
                // and set as CellTemplate so the base class uses it. Later rows reuse the cached
                // value.
                if (_dtNameCell == null)
                {
                    _dtNameCell = cell.FindResource("dtNameCell") as DataTemplate;

                    CellTemplate = _dtNameCell;
                }

                var el = base.GenerateElement(cell,
                                              dataItem);

                if (el != null)
                {
                    // The content is set to the name's value at generation time. It is not bound,
                    // so a later rename is not reflected until the element is generated again.
                    el.SetValue(ContentPresenter.ContentProperty,
                                alarm.Name);
                }

                return el;
            }

            // Rows that are not an Alarm get no element at all.
            return null;
        }

        #endregion Overrides of DataGridColumn
    }
}

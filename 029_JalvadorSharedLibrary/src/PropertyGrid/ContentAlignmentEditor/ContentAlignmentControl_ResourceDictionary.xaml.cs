/*
 * Code-behind for a resource dictionary whose alignment buttons share one click handler. Instance
 * lazily creates one dictionary per thread because the field is thread-static, so its WPF objects
 * are only reused on the thread that built them. The handler finds the enclosing
 * ContentAlignmentControl and turns the clicked button's ContentTemplate back into an alignment
 * through that control's ValueToContentConverter. It then stores the result as the control's
 * selected value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Jalvador.SharedLibrary.PropertyGrid.ContentAlignmentEditor
{
    /// <summary>
    /// Interaction logic for ContentAlignmentControl_ResourceDictionary.xaml
    /// </summary>
    public partial class ContentAlignmentControl_ResourceDictionary : ResourceDictionary
    {
        [ThreadStatic]
        private static ContentAlignmentControl_ResourceDictionary s_instance;

        public ContentAlignmentControl_ResourceDictionary()
        {
            InitializeComponent();
        }

        public static ContentAlignmentControl_ResourceDictionary Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new ContentAlignmentControl_ResourceDictionary();
                }
                return s_instance;
            }
        }

        void OnAlignmentBtn_Click(object sender, RoutedEventArgs e)
        {
            ButtonBase checkBox = sender as ButtonBase;

            if (checkBox != null)
            {
                ContentAlignmentControl alignmentControl = UIExtensions.FindVisualParent<ContentAlignmentControl>(checkBox, int.MaxValue);

                if (alignmentControl.ValueToContentConverter != null)
                {
                    // ConvertBack receives the button's ContentTemplate, so the converter's
                    // Content properties must hold the same template objects the buttons use. A
                    // template that matches none of them gives UnsetValue, which the as-cast below
                    // turns into null.
                    object alignmentStr = alignmentControl.ValueToContentConverter.ConvertBack(checkBox.ContentTemplate, typeof(string), null, CultureInfo.InvariantCulture);
                    String oldAlignment = (alignmentStr != null ? alignmentStr.ToString() : null);
                    // SelectedValue is stored and FireUserSelectionChanged is called only when
                    // this comparison finds SelectedValue different from the converted alignment.
                    if (alignmentControl.SelectedValue != oldAlignment)
                    {
                        // A converted result that isn't a string is stored as null.
                        alignmentControl.SelectedValue = alignmentStr as string;
                        alignmentControl.FireUserSelectionChanged();
                    }
                }
            }
        }
    }
}

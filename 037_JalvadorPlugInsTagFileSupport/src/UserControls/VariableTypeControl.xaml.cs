/*
 * Defines a user control whose label, text, integer active type, integer note tag, group string
 * and selection flag are dependency properties, so a parent view can bind or style them. The
 * control makes itself its own DataContext, and RadioButton_Checked sets IsSelected to true. No
 * code here sets it back to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.TagFileSupport.UserControls
{
    /// <summary>
    /// VariableTypeControl.xaml 的互動邏輯
    /// </summary>
    public partial class VariableTypeControl : UserControl
    {
        public VariableTypeControl()
        {
            InitializeComponent();

            // Bindings inside the control's XAML that name no source resolve against these
            // properties. Bindings written on this control's attributes in a parent view also
            // resolve against the control unless they name a source or the parent replaces
            // DataContext.
            DataContext = this;
        }

        /// <summary>
        /// LabelContent and Text default to an empty string rather than null, so bound text shows
        /// blank until set.
        /// </summary>
        public static readonly DependencyProperty LabelContentProperty = 
            DependencyProperty.Register(
                nameof(LabelContent), 
                typeof(string), 
                typeof(VariableTypeControl), 
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty TextProperty =
           DependencyProperty.Register(
               nameof(Text),
               typeof(string),
               typeof(VariableTypeControl),
               new PropertyMetadata(string.Empty));

        /// <summary>
        /// Plain integer with default 0; no range is enforced here.
        /// </summary>
        public static readonly DependencyProperty ActiveTypeProperty =
          DependencyProperty.Register(
              nameof(ActiveType),
              typeof(int),
              typeof(VariableTypeControl),
              new PropertyMetadata(0));

        public static readonly DependencyProperty NoteTagProperty =
          DependencyProperty.Register(
              nameof(NoteTag),
              typeof(int),
              typeof(VariableTypeControl),
              new PropertyMetadata(0));

        public int ActiveType
        {
            get => (int)GetValue(ActiveTypeProperty);
            set => SetValue(ActiveTypeProperty, value);
        }

        public int NoteTag
        {
            get => (int)GetValue(NoteTagProperty);
            set => SetValue(NoteTagProperty, value);
        }

        /// <summary>
        /// Default "1", so every instance not given a Group carries the same value.
        /// </summary>
        public static readonly DependencyProperty GroupProperty =
          DependencyProperty.Register(
              nameof(Group),
              typeof(string),
              typeof(VariableTypeControl),
              new PropertyMetadata("1"));

        public string Group
        {
            get => (string)GetValue(GroupProperty);
            set => SetValue(GroupProperty, value);
        }

        /// <summary>
        /// Defaults to false and only becomes true through RadioButton_Checked or an outside
        /// assignment.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
                nameof(IsSelected),
                typeof(bool),
                typeof(VariableTypeControl),
                new PropertyMetadata(false));

        public string LabelContent
        {
            get => (string)GetValue(LabelContentProperty);
            set => SetValue(LabelContentProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// Only the checked transition is handled, so unchecking leaves IsSelected true.
        /// </summary>
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            IsSelected = true;
        }
    }
}

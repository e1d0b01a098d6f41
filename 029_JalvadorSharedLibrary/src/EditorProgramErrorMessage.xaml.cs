using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// ToolTip for message that comes as text description from motion program text compilers or runtime evaluation.
    /// </summary>
    public partial class EditorProgramErrorMessage : ContentControl, IAnnotationRuntimePosition
    {
        #region Properties

        public enum IconId
        {
            CompileError,
            RuntimeError,
            Warning,
            /// <summary>The IEC plug-in's name for a compile error.</summary>
            Error = CompileError
        }

        /// <summary>
        /// Only UIElement values are shown. They are appended to the stack panel after the text and
        /// content, and any other value is ignored. The old element is removed first, so at most
        /// one MoreInfo element is present. The comparison is by reference.
        /// </summary>
        static void MoreInfoPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != e.OldValue)
            {
                EditorProgramErrorMessage message = d as EditorProgramErrorMessage;
                if (e.OldValue != null && e.OldValue is UIElement)
                    message.__StackPanel.Children.Remove(e.OldValue as UIElement);

                if (e.NewValue != null && e.NewValue is UIElement)
                    message.__StackPanel.Children.Add(e.NewValue as UIElement);
            }
        }

        /// <summary>
        /// Additional optional info in non-text format to show in the description.
        /// </summary>
        public static readonly DependencyProperty MoreInfoProperty =
            DependencyProperty.Register("MoreInfo", typeof(object), typeof(EditorProgramErrorMessage), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange, MoreInfoPropertyChanged));

        public object MoreInfo
        {
            get => GetValue(MoreInfoProperty);
            set => SetValue(MoreInfoProperty, value);
        }

        /// <summary>
        /// gets or sets the icon type for the control.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(IconId), typeof(EditorProgramErrorMessage));

        /// <summary>
        /// gets or sets the icon type for the control.
        /// </summary>
        public IconId Icon
        {
            get => (IconId)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        #endregion

        public EditorProgramErrorMessage()
        {
            InitializeComponent();
            // Not focusable, so showing the message does not take focus from the editor.
            Focusable = false;
            // -1 marks a message not yet tied to a program line; SetFrom assigns the real line.
            Line = -1;
        }

        public string Text
        {
            get => __Text.Text;
            set => __Text.Text = value;
        }

        public object ErrorMessageContent
        {
            get => __Content.Content;
            set
            {
                __Content.Content = value;
                // Collapsed when empty, so a null content takes no space under the text.
                __Content.Visibility = value != null ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public int Line
        {
            get;
            set;
        }

        public BalloonDecorator Balloon => __Balloon;

        public void SetFrom(string error, int line)
        {
            Text = error;
            Line = line;
        }

        public void LineAlignmentNotification(HorizontalAlignment halign, VerticalAlignment valign)
        {
            // The pointer follows the alignment. With valign Top the pointer sits on the bottom
            // edge, otherwise on the top edge, and it sits on the side given by halign.
            if (halign == HorizontalAlignment.Right) //x will be aligned to the right of the viewport
                __Balloon.PointerPosition = valign != VerticalAlignment.Top ? BalloonDecorator.BalloonPointerPosition.TopRight : BalloonDecorator.BalloonPointerPosition.BottomRight;
            else
                __Balloon.PointerPosition = valign != VerticalAlignment.Top ? BalloonDecorator.BalloonPointerPosition.TopLeft : BalloonDecorator.BalloonPointerPosition.BottomLeft;
        }
    }
}

// Stands in for AvalonEdit (ICSharpCode.AvalonEdit.Editing): base of the margins left of the text. A text area
// gives each margin added to its LeftMargins its TextView.
using System.Windows;

using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    public abstract class AbstractMargin : FrameworkElement
    {
        static readonly DependencyProperty TextViewProperty =
            DependencyProperty.Register("TextView", typeof(TextView), typeof(AbstractMargin),
                new FrameworkPropertyMetadata(OnTextViewChanged));

        /// <summary>The project's own addition to its editor build: the margin's background brush (the one of
        /// Control, so a style setting Control.Background reaches it).</summary>
        public static readonly DependencyProperty BackgroundProperty =
            System.Windows.Controls.Control.BackgroundProperty.AddOwner(typeof(AbstractMargin));

        public System.Windows.Media.Brush Background
        {
            get { return (System.Windows.Media.Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public TextView TextView
        {
            get { return (TextView)GetValue(TextViewProperty); }
            set { SetValue(TextViewProperty, value); }
        }

        static void OnTextViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((AbstractMargin)d).OnTextViewChanged((TextView)e.OldValue, (TextView)e.NewValue);
        }

        protected virtual void OnTextViewChanged(TextView oldTextView, TextView newTextView)
        {
        }
    }
}

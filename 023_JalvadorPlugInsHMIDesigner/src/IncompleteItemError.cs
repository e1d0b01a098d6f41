using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The error tooltip of an editor popup whose item is incomplete or faulty: the message and,
    /// under it, the item it is about.
    /// </summary>
    public class IncompleteItemError : ContentControl
    {
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(IncompleteItemError), new PropertyMetadata(null, OnTextChanged));

        public static readonly DependencyProperty ItemStringProperty =
            DependencyProperty.Register("ItemString", typeof(string), typeof(IncompleteItemError), new PropertyMetadata(null, OnTextChanged));

        public IncompleteItemError(string message)
        {
            Message = message;
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public string ItemString
        {
            get { return (string)GetValue(ItemStringProperty); }
            set { SetValue(ItemStringProperty, value); }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var error = (IncompleteItemError)d;
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = error.Message, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap });
            if (!string.IsNullOrEmpty(error.ItemString))
                panel.Children.Add(new TextBlock { Text = error.ItemString, TextWrapping = TextWrapping.Wrap });
            error.Content = panel;
        }
    }
}

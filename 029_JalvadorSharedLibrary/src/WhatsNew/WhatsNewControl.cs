/*
 * Hosts the What's New view, which expects a ViewModel as DataContext and shows announcements
 * through two navigator lists and a page list. Selecting an entry in any of these lists updates
 * the view model's SelectedItem and clears the other navigator, so at most one navigator shows a
 * selection. An attached RtfText property lets bindings fill a RichTextBox with RTF content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Text;
using System.IO;

namespace Jalvador.SharedLibrary.WhatsNew
{
  /// <summary>
  /// Implémentation d'un objet <see cref="UserControl"/>.
  /// </summary>
  ///
  public partial class WhatsNewControl : UserControl
  {
    public static readonly DependencyProperty ProductTitleProperty =
        DependencyProperty.Register("ProductTitle", typeof(string), typeof(WhatsNewControl), new PropertyMetadata(null));

    public string ProductTitle
    {
      get { return (string)GetValue(ProductTitleProperty); }
      set { SetValue(ProductTitleProperty, value); }
    }

    public bool IsIncludedByRunningProgram
    {
      get { return false; }
    }

    public WhatsNewControl()
    {
      InitializeComponent();
    }

    private ViewModel GetModel()
    {
      return DataContext as ViewModel;
    }
    public static DependencyProperty RtfTextProperty = DependencyProperty.RegisterAttached(
        "RtfText", typeof(string), typeof(WhatsNewControl), new FrameworkPropertyMetadata(OnRtfTextChanged));

    /// <summary>
    /// Only RichTextBox targets are handled. An empty value clears the document; otherwise the
    /// string is encoded as UTF-8 and parsed as RTF, replacing the whole content.
    /// </summary>
    static void OnRtfTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var richTextBox = d as RichTextBox;
      if (richTextBox != null)
      {
        string text = e.NewValue?.ToString() ?? string.Empty;
        TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
        if (string.IsNullOrEmpty(text))
        {
          textRange.Text = text;
          return;
        }

        using (MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
          textRange.Load(memoryStream, DataFormats.Rtf);
      }
    }

    public static string GetRtfText(UIElement element)
    {
      return (string)element.GetValue(RtfTextProperty);
    }

    public static void SetRtfText(UIElement element, string value)
    {
      element.SetValue(RtfTextProperty, value);
    }

    private void OnPageListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Selector list = sender as Selector;
      if (list != null)
      {
        Announcement item = list.SelectedItem as Announcement;
        if (item != null)
        {
          // Keeps the main navigator and the model on the chosen page, and clears the summary
          // navigator.
          __navigator.SelectedItem = GetModel().SelectedItem = item;
          __navigatorSummary.SelectedItem = null;
        }
      }
    }
    /// <summary>
    /// Clearing the other navigator raises its own SelectionChanged with SelectedIndex -1, which
    /// the index checks ignore, so the two handlers do not undo each other's selection.
    /// </summary>
    private void OnNavigatorSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      Announcement ann = null;
      if (sender == __navigator)
      {
        if (__navigator.SelectedIndex >= 0)
        {
          ann = __navigator.SelectedItem as Announcement;
          GetModel().SelectedItem = ann;
          __navigatorSummary.SelectedIndex = -1;
        }
      }
      else
      {
        if (sender == __navigatorSummary)
        {
          if (__navigatorSummary.SelectedIndex >= 0)
          {
            ann = __navigatorSummary.SelectedItem as Announcement;
            GetModel().SelectedItem = ann;
            __navigator.SelectedIndex = -1;
          }
        }
      }
    }
  }
}

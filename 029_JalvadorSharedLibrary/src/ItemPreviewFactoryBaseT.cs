using System.Windows;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Factory offering item views/editors for the specific functionality or purpose of
  /// being preview item.
  /// </summary>
  public class ItemPreviewFactoryBaseT<TV, TE> : IItemViewFactory
   where TV : System.Windows.FrameworkElement, new()
   where TE : IViewManipulator, new()
  {
    #region IItemViewFactory Members
    /// <summary>
    /// The view is built with a parameterless constructor, and the data context is the only state
    /// set on it.
    /// </summary>
    public virtual System.Windows.FrameworkElement CreateView(object dataContext, IMainWindow mainWindow)
    {
      var view = new TV();
      view.DataContext = dataContext;
      return view;
    }

    /// <summary>
    /// The main window is set before the view, in case the editor's View setter depends on it.
    /// </summary>
    public virtual IViewManipulator CreateEditor(FrameworkElement view, IMainWindow mainWindow)
    {
      var editor = new TE();
      editor.MainWindow = mainWindow;
      editor.View = view;
      return editor;
    }
    #endregion
  }
}

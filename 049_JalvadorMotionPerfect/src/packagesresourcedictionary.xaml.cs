using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.MotionPerfect.Templates;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// Menus and hyperlink styles used for packages and project templates.
  /// </summary>
  public partial class PackagesResourceDictionary : ResourceDictionary
  {
    /// <summary>
    /// Each thread gets its own instance because WPF resources belong to the thread that created
    /// them. The field has no initializer, since a ThreadStatic initializer would run on only one
    /// thread.
    /// </summary>
    [ThreadStatic]
    private static PackagesResourceDictionary _instance;
    #region Constructors
    /// <summary>
    /// Initializes a new instance of the PackagesResourceDictionary class.
    /// </summary>
    public PackagesResourceDictionary()
    {
      InitializeComponent();
    }
    #endregion

    /// <summary>
    /// Opens the predefined object help file for the selected package link.
    /// </summary>
    /// <param name="sender">The link</param>
    /// <param name="e">The event arguments.</param>
    private void OnOpenPackageHelpFileClick(object sender, RoutedEventArgs e)
    {
      // Attached through style EventSetters on RequestNavigate. The link's DataContext is the item
      // the template is bound to.
      Hyperlink link = sender as Hyperlink;

      if (link != null)
      {
        var package = link.DataContext as IPredefinedObject;

        if (package != null)
        {
          ((IMainWindow)MainWindow.Instance).RunTryCatchBlock(() =>
          {
            PredefinedObjects.PredefinedObject.DisplayLocalizedHelpFile(package);
          });
        }
      }
    }

    /// <summary>
    /// Opens the project template html file for the selected select template link.
    /// </summary>
    /// <param name="sender">The link</param>
    /// <param name="e">The event arguments.</param>
    private void OnOpenTemplateHelpFileClick(object sender, RoutedEventArgs e)
    {
      Hyperlink link = sender as Hyperlink;

      if (link != null)
      {
        var template = link.DataContext as ProjectTemplate;

        // A missing or whitespace-only help file name opens nothing. The file is resolved relative
        // to the template's Location.
        if (template != null && !string.IsNullOrWhiteSpace(template.LocalizedHelpFile))
        {
          ((IMainWindow)MainWindow.Instance).RunTryCatchBlock(() =>
          {
            Process.Start(Path.Combine(template.Location, template.LocalizedHelpFile));
          });
        }
      }
    }

    public static PackagesResourceDictionary Instance
    {
      get
      {
        // Created lazily per thread. No lock is needed because the field is not shared between
        // threads.
        if (_instance == null)
        {
          _instance = new PackagesResourceDictionary();
        }
        return _instance;
      }
    }
  }
}

/*
 * Dialog that shows the image browser over a given item list and reports the variants picked.
 * SelectedItems is the browser's live selection, so read it after the dialog has closed with true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner.ImageLibrary
{
   public partial class LibraryImageSelectWindow : Window
   {
      public IEnumerable<ImageVariant> SelectedItems => __imageLibraryBrowser?.SelectedItemVariants;

      public LibraryImageSelectWindow(IList<ImageItem> allItems)
      {
         InitializeComponent();
         __imageLibraryBrowser.AllItems = allItems;
      }

      /// <summary>
      /// Setting DialogResult closes the window when it was opened with ShowDialog.
      /// </summary>
      private void Button_OkClick(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }

      private void Button_CancelClick(object sender, RoutedEventArgs e)
      {
         DialogResult = false;
      }
   }
}

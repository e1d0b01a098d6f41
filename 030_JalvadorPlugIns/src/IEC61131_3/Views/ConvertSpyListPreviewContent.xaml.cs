/*
 * Shows a second task dialog listing each spy list and its entries, and returns the items the user
 * confirmed. SelectConvertOptions places the window manually at left/top and gives the content the
 * passed width and height. It returns the SpyListData items only when the result is OK, and null
 * for any other result.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Interaction logic for ConvertSpyListPreviewContent.xaml
    /// </summary>
    public partial class ConvertSpyListPreviewContent
    {
        public List<SpyListData> SpyLists { get; private set; }
        
        private ConvertSpyListPreviewContent(Dictionary<string, List<string>> spyLists)
        {
            SpyLists = new List<SpyListData>();
            // Starting at 4 makes the last argument cycle 1, 2, 3, 4: the first list gets (4 % 4)
            // + 1 = 1, the second 2, and the fifth 1 again.
            int fmask = 4;

            foreach (var spyList in spyLists)
            {
                SpyLists.Add(new SpyListData(spyList.Key, spyList.Value, ((fmask++) % 4) + 1));
            }

            // The page is its own DataContext, so the XAML binds to SpyLists directly.
            this.DataContext = this;
            InitializeComponent();
        }

        public static IEnumerable<SpyListData> SelectConvertOptions(IMainWindow mainWindow, 
            Dictionary<string, List<string>> spyLists, int width, int height, int left, int top)
        {

            var dialog = new TaskDialog();
            MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Hide);

            dialog.Header = Localizable.StrConvertSpyListDetails;
            dialog.TaskDialogWindow.Owner = dialog.ParentWindow = mainWindow.Window;
            dialog.TaskDialogButton = TaskDialogButton.Cancel;

            dialog.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.TaskDialogWindow.Left = left;
            dialog.TaskDialogWindow.Top = top;

            var content = new ConvertSpyListPreviewContent(spyLists)
            {
                Width = width,
                Height = height
            };

            dialog.Content = content;
            dialog.Show();

            // The returned list is the same object the dialog displayed, so changes made to its
            // items while the dialog was shown appear in the result.
            return dialog.Result != TaskDialogResult.OK ? null : content.SpyLists;
        }
    }
}

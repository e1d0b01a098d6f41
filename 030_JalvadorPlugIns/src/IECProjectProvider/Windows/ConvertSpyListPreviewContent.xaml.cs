/*
 * Lets the user review spy lists, each a name with its variable paths, and pick a watch index for
 * each before conversion. SelectConvertOptions opens a TaskDialog at the given position and
 * content size, which match the out values of ConvertSpyListContent.PromptForConvert. It returns
 * the SpyListData entries only when OK is pressed. Each SpyListData derives a task name and a
 * summary with one line per variable from its inputs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using System.Text;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class ConvertSpyListPreviewContent : UserControl
    {
        // Properties
        public List<SpyListData> SpyLists { get; private set; }

        private ConvertSpyListPreviewContent(Dictionary<string, List<string>> spyLists)
        {
            this.SpyLists = new List<SpyListData>();
            // Starting at 4 makes (num % 4) + 1 cycle 1, 2, 3, 4, 1: the first list gets 1 (4 % 4
            // = 0), the second gets 2, and the fifth gets 1 again.
            int num = 4;
            foreach (KeyValuePair<string, List<string>> pair in spyLists)
            {
                this.SpyLists.Add(new SpyListData(pair.Key, pair.Value, (num % 4) + 1));
                num++;
            }
            // DataContext is set before InitializeComponent, so the markup loads with this
            // instance already as its data source.
            this.DataContext = this;
            this.InitializeComponent();
        }

        public static IEnumerable<SpyListData> SelectConvertOptions(IMainWindow mainWindow, Dictionary<string, List<string>> spyLists, int width, int height, int left, int top)
        {
            TaskDialog pelrorix = new TaskDialog();
            MPMessageBox.SetOutlook(pelrorix, MPMessageBox.Outlook.Ask);
            pelrorix.Header = Localizable.StrConvertSpyListDetails;
            pelrorix.TaskDialogWindow.Owner = pelrorix.ParentWindow = mainWindow.Window;
            pelrorix.TaskDialogButton = TaskDialogButton.OKCancel;
            pelrorix.TaskDialogWindow.WindowStartupLocation = WindowStartupLocation.Manual;
            pelrorix.TaskDialogWindow.Left = left;
            pelrorix.TaskDialogWindow.Top = top;
            ConvertSpyListPreviewContent content = new ConvertSpyListPreviewContent(spyLists);
            content.Width = width;
            content.Height = height;
            pelrorix.Content = content;
            pelrorix.Show();
            // Any result but OK yields null rather than an empty sequence, so callers must check
            // for null.
            if (pelrorix.Result != TaskDialogResult.OK)
            {
                return null;
            }
            // The same SpyListData objects are returned, each holding whatever WatchIndex it has
            // after the dialog closes.
            return content.SpyLists;
        }

        public class SpyListData : NotifyPropertyChangedBase
        {
            // Fields
            private int _watchIndex = 1;

            // Methods
            public SpyListData(string name, List<string> variables, int defaultWatchIndex)
            {
                // TaskName is set only when a backslash appears after the first character:
                // "Main\List1" gives "Main", while "List1" or "\List1" leave it null.
                int index = name.IndexOf('\\');
                if (index > 0)
                {
                    this.TaskName = name.Substring(0, index);
                }
                this.Variables = variables;
                this.Name = name;
                this.WatchIndex = defaultWatchIndex;
                // flag marks the first entry so that CRLF goes only between entries. For example,
                // ["a/b", "c"] becomes "a\b", CRLF, "c", and an empty list gives an empty Summary.
                bool flag = true;
                StringBuilder builder = new StringBuilder();
                foreach (string str in variables)
                {
                    if (!flag)
                    {
                        builder.Append("\r\n");
                    }
                    else
                    {
                        flag = false;
                    }
                    builder.Append(str.Replace('/', '\\'));
                }
                this.Summary = builder.ToString();
            }

            // Properties
            public string TaskName { get; private set; }
            public string Name { get; private set; }
            public string Summary { get; private set; }
            public List<string> Variables { get; private set; }

            public int WatchIndex
            {
                get
                {
                    return this._watchIndex;
                }
                set
                {
                    // Change notification is raised only when the value actually differs.
                    if (this._watchIndex != value)
                    {
                        this._watchIndex = value;
                        base.NotifyPropertyChanged("WatchIndex");
                    }
                }
            }
        }
    }
}

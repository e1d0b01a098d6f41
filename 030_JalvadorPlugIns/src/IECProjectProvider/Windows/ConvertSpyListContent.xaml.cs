/*
 * Asks whether spy lists should be kept as they are, copied, or copied and deleted, and reports
 * the dialog's size and position so a follow-up dialog can open in the same place.
 * PromptForConvert builds a TaskDialog around a private instance of this control. Each button
 * stores its SpyListOption and closes the window with a true DialogResult. The prompt is skipped
 * entirely while the bPromptConvertSpyList setting is off.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public partial class ConvertSpyListContent : UserControl
    {
        // Fields
        private readonly TaskDialogWindow _parentWindow;

        // Methods
        private ConvertSpyListContent(TaskDialogWindow parentWindow)
        {
            // Continue is the fallback, so closing the window without pressing one of these
            // buttons still maps to it.
            this.Option = SpyListOption.Continue;
            this._parentWindow = parentWindow;
            this.InitializeComponent();
            this.__buttonContinue.Click += (s, e) =>
            {
                this.Option = SpyListOption.Continue;
                this._parentWindow.DialogResult = true;
                this._parentWindow.Close();
            };
            this.__buttonCopy.Click += (s, e) =>
            {
                this.Option = SpyListOption.Copy;
                this._parentWindow.DialogResult = true;
                this._parentWindow.Close();
            };
            this.__buttonCopyAndDelete.Click += (s, e) =>
            {
                this.Option = SpyListOption.CopyAndDelete;
                this._parentWindow.DialogResult = true;
                this._parentWindow.Close();
            };
        }

        public static SpyListOption PromptForConvert(IMainWindow mw, out int width, out int height, out int left, out int top)
        {
            width = height = left = top = 0;
            // Reload picks up changes made elsewhere before the flag is read; when the flag is
            // off, the out values stay 0 and Continue is returned.
            Settings.Default.Reload();
            if (!Settings.Default.bPromptConvertSpyList)
                return SpyListOption.Continue;
            var pelrorix = new TaskDialog();
            MPMessageBox.SetOutlook(pelrorix, MPMessageBox.Outlook.Ask);
            pelrorix.Header = Localizable.StrConvertSpyListDetails;
            pelrorix.TaskDialogWindow.Owner = pelrorix.ParentWindow = mw.Window;
            pelrorix.TaskDialogButton = TaskDialogButton.Cancel;
            ConvertSpyListContent content = new ConvertSpyListContent(pelrorix.TaskDialogWindow);
            pelrorix.Content = content;
            pelrorix.Show();
            // The flag is read again because it can change while the dialog is open; only in that
            // case is it saved and pushed to the other domains.
            if (!Settings.Default.bPromptConvertSpyList)
            {
                Settings.Default.Save();
                MPSingletons.App.PropagateSettingsChangesCrossDomains<Settings>();
            }
            width = (int)content.ActualWidth;
            height = (int)content.ActualHeight;
            left = (int)pelrorix.TaskDialogWindow.Left;
            top = (int)pelrorix.TaskDialogWindow.Top;

            // Anything but a confirmed Copy or CopyAndDelete, including Cancel, yields Continue.
            if ((pelrorix.TaskDialogWindow.DialogResult != true) || (content.Option == SpyListOption.Continue))
                return SpyListOption.Continue;
            return content.Option;
        }

        // Properties
        public SpyListOption Option { get; private set; }

        // Nested Types
        public enum SpyListOption
        {
            Continue,
            Copy,
            CopyAndDelete
        }
    }
}

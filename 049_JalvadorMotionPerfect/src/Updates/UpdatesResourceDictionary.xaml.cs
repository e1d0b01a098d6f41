/*
 * Exposes two release-notes controls stored as XAML resources under fixed keys. It also opens the
 * release-notes tool window when a link in those resources is clicked. Each getter returns null
 * when its key is missing or the resource isn't a FrameworkElement.
 */
using System.Windows;
using System.Windows.Navigation;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Updates
{
    /// <summary>
    /// Interaction logic for UpdatesResourceDictionary.xaml
    /// </summary>
    public partial class UpdatesResourceDictionary : ResourceDictionary
    {
        public UpdatesResourceDictionary()
        {
            InitializeComponent();
        }

        public System.Windows.FrameworkElement ReleaseNotesTextBoxControl 
        {
            get
            {
                return this["ReleaseNotesTextBoxControl"] as FrameworkElement;
            }
        }

        public System.Windows.FrameworkElement AppReleaseNotesControl 
        {
            get
            {
                return this["AppReleaseNotesControl"] as FrameworkElement;
            }
        }

        void OnReleaseNotesButtonClick(object sender, RequestNavigateEventArgs e)
        {
            // Does nothing without a main window instance; otherwise errors from opening the tool
            // window are left to RunTryCatchBlock.
            MainWindow mw = MainWindow.Instance;
            if (mw == null)
                return;

            mw.RunTryCatchBlock(() =>
            {
                mw.OpenToolWindow(Jalvador.MotionPerfect.ReleaseNotesControl.Factory, true);
            });
        }
    }
}

/*
 * Runs the setup step of the export wizard. Next is available only while Context.DeviceName is
 * non-empty. Each text edit raises a change notification for CanMoveToNextPage so listeners
 * re-read it. Setting the property stores the value in the base page and shows the default prompt
 * or clears it.
 */
using static Jalvador.PlugIns.TagFileSupport.Views.ExportWizard;
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.TagFileSupport.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.TagFileSupport.Views
{
    /// <summary>
    /// PageSetup.xaml 的互動邏輯
    /// </summary>
    public partial class PageSetup : WizardPageBase
    {
        public Context Context => DataContext as Context;

        public PageSetup(WizardDialog dialog, Context context) : base(Localizable.StrSetup, Localizable.StrSetupDescription, dialog)
        {
            DataContext = context;
            InitializeComponent();
        }

        public override bool CanMoveToNextPage
        {
            // Ignores the stored base value; the answer comes only from DeviceName, so an empty or
            // null name always blocks Next.
            get => !string.IsNullOrEmpty(Context.DeviceName);
            set
            {
                // The assignment stores the value in the base page and also decides which prompt
                // to show.
                if (base.CanMoveToNextPage = value)
                {
                    PromptText = DefaultPromptText;
                }
                else
                {
                    PromptText = string.Empty;
                }
            }
        }

        public override bool OnNextPage()
        {
            return base.OnNextPage();
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Raised on every edit because the getter reads DeviceName directly and has no
            // notification of its own.
            NotifyPropertyChanged("CanMoveToNextPage");
        }
    }
}

/*
 * Settings page for miscellaneous options: the UI skin choice and a routed command that clears
 * cached data. The skin id lives in the page's SkinId property between loading and saving. Radio
 * buttons change it and mark that a restart is needed. Clearing the cache also tells each solution
 * item's controller that its static cache was cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary; 

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettingsGeneral_Miscellaneous.xaml
    /// </summary>
    public partial class PageSettingsGeneral_Miscellaneous : PageSettingsBase
    {

        public override string HelpKeyword
        { get { return "MotionPerfect/Options_General_Miscellaneous"; } }

        public PageSettingsGeneral_Miscellaneous()
        {
            InitializeComponent();
            TreePath = StringTable.TitleGeneral_Miscellaneous;
            // Runs after InitializeComponent so SkinId starts from the stored setting.
            ReloadValues();
        }

        public static readonly RoutedCommand Cmd_CleanCachedData = new RoutedCommand("Cmd_CleanCachedData", typeof(PageSettingsGeneral_Miscellaneous));

        private void Cmd_CleanCachedData_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            // The command is enabled only while CacheFileHelper reports that the cache can be
            // cleaned.
            args.CanExecute = CacheFileHelper.CanCleanCache;            
        }

        private void Cmd_CleanCachedData_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            CacheFileHelper.CleanCache();

            //////raise the cleared state on all solution items
            Solution.Instance.ExecuteInMyContext(s =>
            {
                foreach (var si in s.Items)
                {
                    // Each item's controller is reached inside that item's own context, nested
                    // within the solution's context.
                    si.Item.ExecuteInMyContext(si_ =>
                    {
                        si_.Controller.RaiseStaticCacheCleared();
                    });
                }
            }); 
        }

        string _skinId;
        public string SkinId
        {
            get { return _skinId; }
            set
            { if (_skinId != value) { _skinId = value; NotifyPropertyChanged("SkinId"); } }
        }

        public override void ReloadValues()
        {
            base.ReloadValues();
            SkinId = Settings.Default.SkinId; 
        }

        public override void ResetValues()
        {
            base.ResetValues();
            SkinId = Settings.Default.SkinId;
        }

        public override void SaveValues()
        {
            // A null or empty SkinId leaves the stored skin as it was.
            if (!string.IsNullOrEmpty(SkinId))
            {
                Settings.Default.SkinId = SkinId;
            }
 
            base.SaveValues();
        }


        void OnUITheme_Click(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Expects a RadioButton whose CommandParameter holds the skin id. An empty id changes
            // neither SkinId nor NeedsRestart.
            var cp = rb.CommandParameter.ToString();

            if (!string.IsNullOrEmpty(cp))
            {
                SkinId = cp;
                NeedsRestart = true;
            }
        }
    }
}

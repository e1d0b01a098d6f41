using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for CamGenControl.xaml: the CamGen tool. Its Factory puts the tool's menu
    /// entry, toolbar button and help entry (Cmd_OpenCamGen) into each main window; the dialog lists
    /// the cam profiles of the project's cam library, adds a new one (which opens in its editor) and
    /// opens the chosen one in its editor.
    /// </summary>
    public partial class CamGenControl : TWindow
    {
        private const string MenuToolsCamGenKey = "MainWindow.Menu.Tools.CamGen";
        private const string ToolbarCamGenKey = "MainWindow.ToolBar.CamGen";
        private const string HelpCamGenKey = "MainWindow.Help.Help.CamGen";

        public static UIFactory Factory { get; } = new MyFactory();

        private class MyFactory : UIFactory
        {
            public MyFactory()
            {
                AddUICreator("MainWindow.Menu.Tools", MenuToolsCamGenKey, () => CamGenResourceDictionary.GetMenuItem());
                AddUICreator("MainWindow.ToolBar", ToolbarCamGenKey, () => CamGenResourceDictionary.GetToolBarButton());
                AddUICreator("MainWindow.Help.Help", HelpCamGenKey, () => CamGenResourceDictionary.GetCamGenHelpMenuItem());
            }
        }

        private readonly IProject _project;

        public CamGenControl(IProject project)
        {
            _project = project;
            InitializeComponent();
            UpdateProfiles();
        }

        /// <summary>
        /// The profiles of the project's cam library (none while the project has no library).
        /// </summary>
        public IEnumerable<ProfileItem> Profiles =>
            (_project.Items.FirstOrDefault(p => p.Descriptor == CamGenItemDescriptor.Instance) as CamGenItem)?.ChildItems.OfType<ProfileItem>()
            ?? Enumerable.Empty<ProfileItem>();

        private void UpdateProfiles()
        {
            __lbProfiles.ItemsSource = Profiles.ToList();
        }

        /// <summary>
        /// Shows the dialog over the project's main window.
        /// </summary>
        public void RunDialog()
        {
            _project.MainWindow.ShowChildDialog(null, this, true, WindowLocation.Center);
        }

        private void NewProfile_Click(object sender, RoutedEventArgs e)
        {
            _project.MainWindow.RunTryCatchBlock(() =>
            {
                var profile = CamGenItemDescriptor.CreateProfile(_project, string.Empty, null, null, null);
                if (profile != null)
                {
                    profile.OnAddedByUser(this, ItemOrigin.User);
                    Close();
                }
            }, ex => ex.IsCancel());
        }

        private void OpenProfile_Click(object sender, RoutedEventArgs e)
        {
            if (__lbProfiles.SelectedItem is ProfileItem profile)
            {
                _project.MainWindow.RunTryCatchBlock(() =>
                {
                    _project.MainWindow.OpenDocumentContent(new CamGenEditor.Hibernated(profile), true, false);
                    Close();
                });
            }
        }
    }
}

using JalvadorBaseLib;
using TM = Jalvador.MotionPerfect;
using PM = Jalvador.MotionPerfect.ProfilesInfoManager;
using JalvadorProfilesLib;
using System.Windows;
using JalvadorProfilesLib.DataXML;
using Jalvador.JalvadorFile3Lib;
using System.Diagnostics.CodeAnalysis;
using JalvadorPackageLib;
using JalvadorPackageLib.Communication;
using Jalvador.BaseLib;
using JalvadorBaseLib.LogDisplay;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using ComponentModel = Jalvador.MotionPerfect.ComponentModel;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportPackagePage_Preview.xaml
    /// </summary>
    public partial class ExportPackagePage_Preview : ExportPackagePage_Base
    {
        /// <summary>
        /// Final wizard page that shows the package contents before the package is created.
        /// </summary>
        public ExportPackagePage_Preview(WizardDialog dlg)
            : base(StringTable.StrPreview, StringTable.StrPreviewPackageContents, dlg)
        {
            // Shares the wizard's data context so the preview binds to the same export context
            // that the earlier pages filled in.
            DataContext = dlg.DataContext;
            PromptText = StringTable.StrPressFinishButtonToCreatePackage;

            InitializeComponent();
        }

    }
}

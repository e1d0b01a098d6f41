/*
 * Final wizard page that shows the package contents for review, with a prompt to press Finish.
 */
using TM = Jalvador.MotionPerfect;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using Jalvador.BaseLib;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ExportPackagePage_Preview.xaml
    /// </summary>
    public partial class ExportPackagePage_Preview : ExportPackagePage_Base
    {
        public ExportPackagePage_Preview(WizardDialog dlg)
            : base(StringTable.StrPreview, StringTable.StrPreviewPackageContents, dlg)
        {
            // Binding to the dialog's context lets the preview show the data that the earlier
            // pages filled in.
            DataContext = dlg.DataContext;
            PromptText = StringTable.StrPressFinishButtonToCreatePackage;

            InitializeComponent();
        }

    }
}

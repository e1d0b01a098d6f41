using System.Linq;
using System.Windows;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Templates
{
    /// <summary>
    ///  Provides means for creation a template from the *.pmc file.
    /// </summary>
    public class ExportProjectTemplateWizard
    {
        /// <summary>
        /// Creates WizardDialog
        /// </summary>
        /// <param name="mainWindow">Page host</param>
        /// <returns></returns>
        public static WizardDialog CreateWizard(MainWindow mainWindow)
        {
            // Create and setup dialog
            WizardDialog wz = new WizardDialog(null);
            wz.Title = StringTable.TitleCreateTemplateFromProject;
            // The context owns a loaded project and a manager reference, so whoever closes the
            // dialog has to dispose it.
            wz.DataContext = new ExportProjectTemplateContext(mainWindow);
            wz.Height = 460;

            // Add pages
            wz.AddPage(new ExportProjectTemplatePage_ChooseProject(wz));
            wz.AddPage(new ExportProjectTemplatePage_Properties(wz));
            wz.AddPage(new ExportProjectTemplatePage_AdditionalElements(wz));

            return wz;
        }
    }
}

/*
 * Builds WizardDialog instances for three flows: extending an EtherCAT profile, adding a slave
 * device to an ENI, and importing an object dictionary. The EC_EXTEND and COE flows first make
 * sure the import context holds device data. If it has none, they ask for a file and import it,
 * and they return null if the user cancels or the import fails. Each wizard shares one context
 * object as its DataContext, so every page reads and writes the same state. Pages are added in the
 * order the user steps through them.
 */
using System;
using System.Linq;
using System.Windows;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.ESI.Views;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;
using static Jalvador.PlugIns.ModuleEtherCAT.NewStack.ENIGuidedEditorControl;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    public class ESIImportWizard
    {
        public static WizardDialog CreateWizard_EC_EXTEND(ESIImportContext context, Window parent)
        {
            // A file is requested only when the context has neither a current device nor any
            // listed devices. Otherwise the wizard starts from what is already there.
            if (context.Device == null && !context.Devices.Any())
            {
                var fname = string.Empty;
                // Browse returns false when the user cancels. Callers must handle the null result
                // in that case.
                if (!PageBrowse.Browse(parent, out fname))
                {
                    return null;
                }
                try
                {
                    context.Import(parent, fname);
                }
                catch (Exception ex)
                {
                    // Import failures are shown to the user here and not rethrown, so a null
                    // result can mean either a cancel or an error.
                    MPErrorReport.ReportError(parent, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                    return null;
                }
            }
            // This is evaluated after any import. If an import fills only Devices and leaves
            // Device null, the wizard still treats the device as not pre-imported.
            var preImported = context.Device != null;

            var wizard = new WizardDialog();
            wizard.Title = Localizable.StrCreateEtherCATProfile_;
            wizard.Width = 840;
            wizard.Height = 600;
            wizard.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            wizard.DataContext = context;
            // The flag given with the browse page and the profile page depends on preImported, so
            // exactly one of the two gets true.
            wizard.AddPage(new PageBrowse(wizard), !preImported);
            // The second argument true separates this profile page from the one in the COE wizard,
            // which passes false.
            wizard.AddPage(new PageProfile(wizard, true), preImported);
            wizard.AddPage(new PageSlaveConfig(wizard));
            wizard.AddPage(new PageESC(wizard));
            wizard.AddPage(new PageModules(wizard));
            // Two PDO pages are added, one constructed with true and one with false, so both kinds
            // of PDO configuration are visited in turn.
            wizard.AddPage(new PagePDO(true, wizard));
            wizard.AddPage(new PagePDO(false, wizard));
            wizard.AddPage(new PageSDO(wizard));
            wizard.AddPage(new PageFinish(wizard, true));
            return wizard;
        }

        /// <summary>
        /// Unlike the other two builders, this one never imports up front. It relies on the browse
        /// page, and its Finish handler decides how the context device is set.
        /// </summary>
        public static WizardDialog CreateWizard_ENI(Jalvador.PlugIns.ModuleEtherCAT.NewStack.ENIGuidedEditorControl.ENIGenerateContext context, Window parent, bool allowTargetSelection)
        {
            var dialog = new WizardDialog();
            dialog.Title = Localizable.StrAddSlaveDevice;
            dialog.Width = 840;
            dialog.Height = 600;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.DataContext = context;
            // The target-port page is shown only when the network already has slaves and the
            // caller allows choosing where to attach the new one.
            if (context.Slaves.Any() && allowTargetSelection)
            {
                PageTargetPort slavePage = new NewStack.PageTargetPort(dialog);
                dialog.AddPage(slavePage);
            }

            var browsePage = new PageBrowse(dialog) { FinishButtonText = Localizable.StrAdd };
            dialog.AddPage(browsePage, true);
            var modulesPage = new PageModules(dialog) { FinishButtonText = Localizable.StrAdd };
            dialog.AddPage(modulesPage);
            // This handler runs on Finish. If the modules page was not part of the path, the
            // browse page pushes its chosen device into the context itself. Either way, the dialog
            // closes with a true result.
            dialog.Finish += (s, e) =>
            {
                if (!modulesPage.IsIncluded)
                {
                    browsePage.UpdateContextDevice();
                }
                dialog.DialogResult = true;
            };
            return dialog;
        }

        /// <summary>
        /// Follows the same import-or-cancel rules as CreateWizard_EC_EXTEND but builds a shorter
        /// wizard: browse, profile and finish only.
        /// </summary>
        public static WizardDialog CreateWizard_COE(ESIImportContext context, Window parent)
        {
            if (context.Device == null && !context.Devices.Any())
            {
                var fname = string.Empty;
                if (!PageBrowse.Browse(parent, out fname))
                {
                    return null;
                }
                try
                {
                    context.Import(parent, fname);
                }
                catch (Exception ex)
                {
                    MPErrorReport.ReportError(parent, Jalvador.SharedLibrary.Properties.Localizable.StrError, ex);
                    return null;
                }
            }
            var preImported = context.Device != null;

            var wizard = new WizardDialog()
            {
                Title = Localizable.StrImportObjectDictionary,
                Width = 840,
                Height = 600,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = context
            };
            wizard.AddPage(new PageBrowse(wizard), !preImported);
            wizard.AddPage(new PageProfile(wizard, false), preImported);
            // The finish page is added with false, and the profile page's false argument selects
            // its object-dictionary variant.
            wizard.AddPage(new PageFinish(wizard, false), false);
            return wizard;
        }
    }
}

/*
 * Builds the four-page FPGA programming wizard: select, confirm, program and reconnect. It wires a
 * fresh ProgramFPGAContext in as the dialog's DataContext so every page reads and writes the same
 * state. The context gets its own new ControllerConnection, apart from the controller's, and a
 * ReconnectHelper bound to that connection. Dialog events finish with a true result, refuse cancel
 * while an operation is running, and drop the wizard's connection on close. ControllerFPGAVersion
 * reads the controller's FPGA version by one of two routes, depending on whether static data is
 * loaded.
 */
using System;
using System.Windows;
using System.ComponentModel;

using Interops = Jalvador.CommunicationsLibrary.FPGA_PROGRAM;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    public static class ProgramFPGAWizard
    {
        public static WizardDialog CreateFPGAProgramWizard(Controller c, MainWindow mw)
        {
            WizardDialog dlg = new WizardDialog(null);
            dlg.Title = StringTable.TitleProgramFPGA;
            ProgramFPGAContext context = new ProgramFPGAContext();
            context.Controller = c;
            context.Connection = new ControllerConnection();
            context.MainWindow = mw;
            // The helper watches the wizard's own connection, which is the one the Program page
            // connects, programs through and reconnects.
            context.ReconnectHelper = new ReconnectHelper(mw, context.Connection, false);
            dlg.DataContext = context;

            dlg.Finish += (object sender, EventArgs args) =>
            {
                dlg.DialogResult = true;
            };
            // Cancel is refused when DisplayMessageIfAnyOperationsInProgress returns true, so the
            // dialog cannot close in the middle of programming.
            dlg.Cancel += (object sender, CancelEventArgs args) =>
            {
                args.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(dlg);
            };

            // The disconnect runs as a background operation and any exception is swallowed, so a
            // lost link cannot stop the dialog from closing.
            dlg.Closed += (object sender, EventArgs args) =>
            {
                if (context.Connection.IsConnected)
                {
                    try
                    {
                        CancelableOperation.ExecuteInThread(
                            (oc) => { context.Connection.Disconnect(); },
                            new SimpleCommunicationsContext());
                    }
                    catch (Exception)
                    {
                    }
                }
            };

            //add the wizard pages
            WizardPageBase p = null;

            //first page: Select the FPGA
            p = new ProgramFPGAWizardPage_Select(dlg);
            dlg.AddPage(p);

            p = new ProgramFPGAWizardPage_Confirm(dlg);
            dlg.AddPage(p);

            p = new ProgramFPGAWizardPage_Program(dlg);
            dlg.AddPage(p);

            p = new ProgramFPGAWizardPage_Reconnect(dlg);
            dlg.AddPage(p);

            return dlg;
        }

        /// <summary>
        /// With static data present, the version comes from controller.GetFPGAVersion. Without it,
        /// the FPGA_VERSION system variable is read with a SLOT modifier through the command queue.
        /// Both paths block on ExecuteWithResultInThread and surface failures as exceptions.
        /// </summary>
        public static int ControllerFPGAVersion(Controller controller)
        {
            if (controller.StaticData != null)
            {
                // ensure we get the most recent FPGA_VERSION
                return CancelableOperation.ExecuteWithResultInThread((oc) => { return controller.GetFPGAVersion(-1, oc); }, new SimpleCommunicationsContext());
            }
            else
            {
                return CancelableOperation.ExecuteWithResultInThread((oc) =>
                {
                    CommunicationsLibrary.SystemVariable.Info_t siI = new CommunicationsLibrary.SystemVariable.Info_t("FPGA_VERSION");

                    Jalvador.CommunicationsLibrary.SystemVariable.Modifier_t smI = new Jalvador.CommunicationsLibrary.SystemVariable.Modifier_t("SLOT", -1);

                    // A failed read is rethrown with the communications error text, so callers get
                    // an exception rather than a zero version.
                    if (!CommunicationsLibrary.SystemVariable.ExecuteGet(controller.CommandQueue, siI, smI, 0, oc))
                        throw new ApplicationException(oc.Error.ErrorString);

                    int version = 0;
                    // The value must parse as an int. For example, "12" returns 12, while a
                    // non-numeric reply throws with the raw value in the message.
                    if (!int.TryParse(siI.value, out version))
                        throw new ApplicationException(string.Format(StringTable.MsgInvalidValueOfFPGA_VERSIONReturnedByTheController_0_, siI.value));

                    return version;
                }, new SimpleCommunicationsContext());
            }
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using WizardDialog = Jalvador.SharedLibrary.WizardDialog;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Starts the Load Firmware wizard
    /// </summary>
    public static class LoadFirmwareWizard
    {
        #region CommandWithTimeout Inner Class
        /// <summary>
        /// This class provides a command with a timeout parameter
        /// </summary>
        public class CommandWithTimeout : Command
        {
            /// <summary>
            /// Execute the command with the timeout.
            /// </summary>
            /// <param name="commandQueue">The command queue for the controller.</param>
            /// <param name="command">The command/query string to execute.</param>
            /// <param name="timeout">The timeout in milliseconds to containt the execution time.</param>
            /// <param name="context">Command queue communications context instance through which to (optionally) interact.</param>
            /// <returns>True if success, false otherwise.</returns>
            public static bool Execute(CommandQueue commandQueue, string command, int timeout, TimeoutCommunicationsContext context)
            {
                try
                {
                    // The timeout is reset to -1 in finally so later commands through the same
                    // context are not limited by this value.
                    context.InitTimeout(timeout);
                    return Execute(commandQueue, Channel_t.channelDefault, command, context);
                }
                finally
                {
                    context.InitTimeout(-1);
                }
            }
        }
        #endregion // CommandWithTimeout Inner Class

        /// <summary>
        /// Creates the dialog for the Load Firmware wizard
        /// </summary>
        /// <param name="c">Controller for the wizard</param>
        /// <param name="mw">The main window for the application</param>
        /// <returns>The wizard dialog.</returns>
        public static WizardDialog CreateLoadFirmwareWizard(Controller c, MainWindow mw)
        {
            // Boot mode is only detected on a direct connection; otherwise it is taken as false.
            bool inBootMode = CheckIfInBootMode(c);

            bool IsControllerLocked = false;
            if (!inBootMode)
            {
                // The lock state is only queried outside boot mode.
                IsControllerLocked = LoadFirmwareContext.IsControllerLocked(c);
            }

            bool addMemoryCardWarning = false;
            if (LoadFirmwareContext.ControllerSupportsMC(c))
            {
                bool memoryCardFound = false;
                // Only a non-empty message adds the warning page; memoryCardFound alone is not
                // checked here.
                string message = CancelableOperation.ExecuteWithResultInThread(
                    (oc) => LoadFirmwareContext.CheckMemoryCard(c, inBootMode, out memoryCardFound, oc), 
                    new TimeoutCommunicationsContext(c.ConnectionSettings.TimeoutCommand * 3));
                if (!string.IsNullOrEmpty(message))
                {
                    addMemoryCardWarning = true;
                }
            }

            ControllerConnection connection = new ControllerConnection();
            WizardDialog dlg = new WizardDialog();
            dlg.Title = LocalResources.StringTable.TitleLoadSystemSoftware;
            // Closing the dialog by any route drops the wizard's own connection if it is still
            // open.
            dlg.Closed += delegate(object sender, EventArgs args)
            {
                if (connection.IsConnected)
                {
                    try
                    {
                        // Disconnect runs on a worker with a 500 ms argument so a hung controller
                        // does not freeze the closing window.
                        CancelableOperation.ExecuteInThread((oc) =>
                        {
                            connection.Disconnect();
                        }, new SimpleCommunicationsContext(), 500);
                    }
                    catch(Exception)
                    {
                        // Ignore this error for the user because we
                        // are closing the connection anyway which will
                        // put the controller back into normal mode.
                    }
                }
            };

            string error;
            // staticData may be null; the FPGA flags below then stay false.
            controllerStaticData_t staticData = c.GetStaticData(out error);

            if (inBootMode)
            {
                // The following command is here to act as an ABORT to force a non GUI windows app to don't end up in the following situation:-
                // 1. A program running on the controller has been selected in the system software tree.
                // 2. The user then selects the load of firmware for the controller, a warning message is generated to say this is not possible as the program is running.
                // 3. The user then aborts the running program on the controller.
                // 4. The user the tries to select the load of firmware again, however, now this command will fail with following ASCII error message:-
                //    Bootloader not connected, type:ABORT and retry.
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    // Bootloader doesn't like this query but a command will never fail
                    CommandWithTimeout.Execute(c.CommandQueue, "BOOT_LOADER", 500 /*ms*/, oc);
                }, new TimeoutCommunicationsContext(c.ConnectionSettings.TimeoutCommand), 500);
            }

            LoadFirmwareContext context = new LoadFirmwareContext(c, connection, new ReconnectHelper(mw, connection, false), inBootMode, mw, staticData);
            dlg.DataContext = context;

            context.ControllerSupportsFPGAProgramming = (staticData != null) && staticData.SupportsFPGAProgramming;
            // FPGAhasFlash is only read when FPGA programming is supported, which also guarantees
            // staticData is not null.
            context.ControllerFPGAhasFlash = context.ControllerSupportsFPGAProgramming && staticData.FPGAhasFlash;

            dlg.Finish += delegate(object sender, EventArgs args)
            {
                dlg.DialogResult = true;
            };

            dlg.Cancel += delegate(object sender, System.ComponentModel.CancelEventArgs args)
            {
                // Cancel is blocked while operations run; during the storing phase a stronger
                // warning message is passed.
                args.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(dlg, context.StoringPhase == LoadFirmwareContext.StorePhase.During ? LocalResources.StringTable.MsgStoreCancellationWarning : null);
            };

            if (IsControllerLocked)
            {
                // When locked, the memory card page is added only after unlocking, from the unlock
                // page's PagePassed handler.
                AddUnlockControllerPage(dlg, context, addMemoryCardWarning);
            }
            else if (addMemoryCardWarning)
            {
                // isFirstPage true because no unlock page precedes it.
                AddMemoryCardPage(dlg, context, true);
            }

            AddStdPages(dlg, context);

            return dlg;
        }

        #region Private Functions

        /// <summary>
        /// Dynamically Add the unlock page to the wizard.
        /// </summary>
        /// <remarks>
        /// This is a private function since it is only called when needed by the CreateLoadFirmwareWizard() function.
        /// </remarks>
        /// <param name="dlg">The wizard dialog to add the page to.</param>
        /// <param name="context">The context information for the wizard.</param>
        /// <param name="addMemoryCardWarning">If true then a memory card warning page will be added after the unlock page.</param>
        private static void AddUnlockControllerPage(WizardDialog dlg, LoadFirmwareContext context, bool addMemoryCardWarning)
        {
            LoadFirmwareWizardPage_UnlockController page = new LoadFirmwareWizardPage_UnlockController(dlg);
            page.Context = context;
            dlg.InsertPage(page, 0, true);
            page.PagePassed += delegate(object e, EventArgs a)
            {
                // Each optional page removes itself once passed, so Back cannot return to it.
                dlg.RemovePage(page);
                if (addMemoryCardWarning == true)
                {
                    // Inserted at index 0 once the unlock page is gone, so it comes before the
                    // standard pages; false because it is not the wizard's opening page.
                    AddMemoryCardPage(dlg, context, false);
                }
            };
        }

        /// <summary>
        /// Dynamically Add the memory card warning to the wizard.
        /// </summary>
        /// <remarks>
        /// This is a private function since it is only called when needed by the CreateLoadFirmwareWizard() function.
        /// </remarks>
        /// <param name="dlg">The wizard dialog to add the page to.</param>
        /// <param name="context">The context information for the wizard.</param>
        private static void AddMemoryCardPage(WizardDialog dlg, LoadFirmwareContext context, bool isFirstPage)
        {
            LoadFirmwareWizardPage_SDCardCheck page = new LoadFirmwareWizardPage_SDCardCheck(dlg);
            page.Context = context;
            dlg.InsertPage(page, 0, isFirstPage);
            page.PagePassed += delegate(object e, EventArgs a)
            {
                dlg.RemovePage(page);
            };
        }

        /// <summary>
        /// Add the standard pages to the wizard, ie not the optional controller lock and memory card pages.
        /// </summary>
        /// <remarks>
        /// This is a private function since it is only called when needed by the CreateLoadFirmwareWizard() function.
        /// </remarks>
        /// <param name="dlg">The wizard dialog to add the page to.</param>
        /// <param name="context">The context information for the wizard.</param>
        private static void AddStdPages(WizardDialog dlg, LoadFirmwareContext context)
        {
            // Order matters: the pages run warning, choose file, confirm, load, store, reconnect.
            LoadFirmwareWizardPage page = null;

            page = new LoadFirmwareWizardPage_Warning(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_ChooseFile(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Confirm(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Load(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Store(dlg);
            page.Context = context;
            dlg.AddPage(page);

            page = new LoadFirmwareWizardPage_Reconnect(dlg);
            page.Context = context;
            dlg.AddPage(page);
        }

        /// <summary>
        /// Checks to see if the controller is in boot mode.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <returns>True if in boot mode. False, if not in boot mode or an error occurred.</returns>
        private static bool CheckIfInBootMode(Controller controller)
        {
            bool inBootMode = false;

            if (controller.ConnectionState == ConnectionState.ConnDirect)
            {
                CancelableOperation.ExecuteInThread((oc) =>
                {
                    // Find out if we are in boot mode
                    CommandWithTimeout.Execute(controller.CommandQueue, string.Empty, controller.ConnectionSettings.TimeoutCommand * 3 /*ms*/, oc);
                    // The empty command is sent only so the command queue can update IsInBootMode
                    // from the reply; its result is ignored.
                    inBootMode = controller.CommandQueue.IsInBootMode;
                }, new TimeoutCommunicationsContext(), 0);
            }

            return inBootMode;
        }

        #endregion // Private Functions
    }
}

/*
 * Prepares a wizard dialog to run a function: it centres the window on its owner, applies a fixed
 * size, a title and whether a Finish button exists, and wires the cancel and finish events. It
 * then makes the function the wizard's DataContext. Pages built afterwards read that DataContext.
 */
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views
{
    public static class CommonWizardInit
    {
        public static void InitWizard(WizardDialog wizard, string title, bool hasFinishButton, string cancelTitle, Models.IFunction function)
        {
            wizard.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            wizard.Title = title;
            wizard.Height = 550;
            wizard.Width = 770;
            wizard.HasFinishButton = hasFinishButton;

            // Add handling for cancel, test for operations too
            wizard.Cancel += (sender, args) =>
            {
                // The helper receives the wizard, the cancel title, a check that is true while the
                // function is busy or any cancelable operation runs, and a callback that aborts
                // the function and then cancels all operations. Its result becomes args.Cancel,
                // and the current page's OnCancel runs only when the cancel is not held back.
                args.Cancel = CancelableOperation.DisplayMessageIfAnyOperationsInProgress(wizard, cancelTitle,
                                                                                          () => function.IsBusy
                                                                                                || CancelableOperation.AnyOperationsInProgress,
                                                                                          () =>
                                                                                          {
                                                                                              function.Abort();
                                                                                              CancelableOperation.CancelAllOperations();
                                                                                          });

                if (!args.Cancel)
                {
                    wizard.CurrentPage.OnCancel();
                }
            };

            if (hasFinishButton)
            {
                // Finishing runs the current page's OnFinish first and then closes the dialog with
                // a true result.
                wizard.Finish +=
                    (sender, args) =>
                    {
                        wizard.CurrentPage.OnFinish();
                        wizard.DialogResult = true;
                    };
            }

            // Set last, so the dialog's bindings and any pages created after this call see the
            // function.
            wizard.DataContext = function;
        }
    }
}

/*
 * Connects a function's state changes and the wizard's navigation buttons to function pages. When
 * the function is about to change state, the pages are offered the new state in order, and the
 * first that recognizes it becomes the current page. Next and Previous are forwarded to the
 * current page only when navigation is allowed, and any exception is reported instead of passed
 * on. Every handler does nothing while no wizard is attached.
 */
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views
{
	public class FunctionWizardBehaviour : WizardNavigationBehaviour
	{
		#region Constructors/destructor
		public FunctionWizardBehaviour(Function function)
        {
            _function = function;
            _function.StateChanging += OnFunctionStateChanging;
        }

        public override void Dispose()
        {
            if (_function != null)
            {
                _function.StateChanging -= OnFunctionStateChanging;
				_function = null;
			}
			base.Dispose();
		}
		#endregion

		#region Event handlers
		void OnFunctionStateChanging(object sender, FunctionStateChangeArgs e)
        {
            if (_wizard == null)
            {
                return;
            }

            // Pages are asked in wizard order, and the loop stops at the first match. Later pages
            // never see that state, so they never attach their progress handling for it.
            foreach (var page in _wizard.Pages.OfType<FunctionPage>())
            {
                if (page.OnStateChanged(e.NewState))
                {
                    _wizard.SetCurrentPage(page, true);
                    break;
                }
            }
        }

		public override void OnNextPage()
		{
			if (_wizard == null)
			{
				return;
			}

			try
			{
				if (_wizard.CurrentPage.CanMoveToNextPage)
				{
					// OnNextPage can fail including from the subsequent motion functions
					_wizard.CurrentPage.OnNextPage();
				}
			}
			catch (System.Exception exception)
			{
				MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, exception);
			}
		}

		public override void OnPreviousPage()
		{
			if (_wizard == null)
			{
				return;
			}

			try
			{
				// Back uses the wizard-level CanMoveToPrevPage, whereas Next above checks the
				// current page's CanMoveToNextPage.
				if (_wizard.CanMoveToPrevPage)
				{
					// OnPrevPage can fail including from the subsequent motion functions
					_wizard.CurrentPage.OnPrevPage();
				}
			}
			catch (System.Exception exception)
			{
				MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, exception);
			}
		}
		#endregion

		private Function _function;
	}
}

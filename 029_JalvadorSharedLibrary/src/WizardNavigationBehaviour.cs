using System;

namespace Jalvador.SharedLibrary {
    /// <summary>
    /// What Next and Back do in a WizardDialog: by default the current page is asked, and when it
    /// agrees the wizard moves to the next or previous eligible page. Subclasses change that.
    /// </summary>
    public class WizardNavigationBehaviour : IDisposable {
        protected WizardDialog _wizard;

        public void AttachToWizard(WizardDialog wizard) {
            _wizard = wizard;
        }

        public virtual void OnNextPage() {
            if (_wizard == null || _wizard.CurrentPage == null)
                return;
            try {
                if (_wizard.CanMoveToNextPage && _wizard.CurrentPage.OnNextPage())
                    _wizard.SetCurrentPage(_wizard.NextPage, false);
            } catch (Exception exception) {
                MPErrorReport.ReportError(this, Properties.Localizable.StrError, exception);
            }
        }

        public virtual void OnPreviousPage() {
            if (_wizard == null || _wizard.CurrentPage == null)
                return;
            try {
                if (_wizard.CanMoveToPrevPage && _wizard.CurrentPage.OnPrevPage())
                    _wizard.SetCurrentPage(_wizard.PrevPage, false);
            } catch (Exception exception) {
                MPErrorReport.ReportError(this, Properties.Localizable.StrError, exception);
            }
        }

        public virtual void Dispose() {
            _wizard = null;
        }
    }
}

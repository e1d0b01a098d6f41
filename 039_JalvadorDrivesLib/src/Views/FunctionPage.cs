/*
 * Provides the base for wizard pages that drive a function. A FunctionPage takes the wizard's
 * DataContext when it is built and answers state changes through RecognizeState. If it is a
 * progress page, it also installs its progress indicator and itself as the global UI helper of
 * CancelableOperation while it is current. FunctionPageT types that context as a Function
 * subclass. It maps next, back, finish, cancel and restart onto the function, and reports any
 * failure other than a cancellation. It also turns the function's IsBusy, CanMoveNext and
 * CanMoveBack changes into page navigation notifications.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models;
using System.Windows;

namespace Jalvador.DrivesLib.Views
{
    public abstract class FunctionPage : WizardPageBase, CancelableOperation.IUIHelper
    {
        protected FunctionPage(string title, string description, WizardDialog parent, bool isProgressPage = false)
            : base(title, description, parent)
        {
            // Only progress pages get a ProgressIndicator. Every later use of Progress is guarded
            // by this same flag, because Progress stays null otherwise.
            _isProgressPage = isProgressPage;
            if (_isProgressPage)
            {
                Progress = new ProgressIndicator();
            }

            // The page copies the wizard's DataContext once, at construction. The wizard must
            // already hold the function by then, or the page keeps a stale or null context.
            DataContext = parent.DataContext;

        }

        /// <returns>True if the state was recognized and processed</returns>
        protected abstract bool RecognizeState(IFunctionState state);

        /// <summary>
        /// Called by the navigation behaviour for each function page in turn with the function's
        /// new state. A true result makes this page the current one.
        /// </summary>
        public bool OnStateChanged(IFunctionState state)
        {
            bool stateRecognized = false;

            // An aborted state goes straight to RecognizeState on the calling thread. It skips the
            // dispatcher and the progress hookup, so an abort does not wait for the UI thread or
            // reinstall global progress handling.
            if (state.WasAborted)
            {
                return RecognizeState(state);
            }

            // Invoke is synchronous, so stateRecognized is set before the return below reads it.
            Dispatcher.Invoke(() =>
            {
                stateRecognized = RecognizeState(state);
                if (stateRecognized && _isProgressPage)
                {
                    CancelableOperation.UIHelper = this;
                    // The previous DisplayReadyAtTheEnd value is stored so OnDeactivatePage can
                    // put it back. It is then switched off while this page owns the progress
                    // display.
                    _oldDisplayReadyAtTheEnd = CancelableOperation.DisplayReadyAtTheEnd;
                    CancelableOperation.DisplayReadyAtTheEnd = false;
                    CancelableOperation.Progress = Progress;

                    // Unsubscribe first in case we are being called repeatedly (especially
                    // when doing the CRL variable capture where state is switched a lot
                    Progress.MessageLogged -= OnMessageLogged;
                    Progress.MessageLogged += OnMessageLogged;
                }
            });

            return stateRecognized;
        }

        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
            // Do nothing
        }

        public ProgressIndicator Progress { get; private set; }

        protected virtual void OnMessageLogged(string message)
        {
            Logger.LogMessage(LogMessageType.Information, message);
        }

        /// <summary>
        /// Undoes the progress hookup from OnStateChanged: it detaches the log handler, clears the
        /// global progress and UI helper, and restores the saved DisplayReadyAtTheEnd flag.
        /// </summary>
        public override void OnDeactivatePage()
        {
            if (_isProgressPage)
            {
                Progress.MessageLogged -= OnMessageLogged;
                CancelableOperation.Progress = null;
                CancelableOperation.UIHelper = null;
                CancelableOperation.DisplayReadyAtTheEnd = _oldDisplayReadyAtTheEnd;
            }
        }

        bool _oldDisplayReadyAtTheEnd;
        bool _isProgressPage;
    }

    public abstract class FunctionPageT<T> : FunctionPage
        where T : Models.Functions.Function
    {
        protected FunctionPageT(string title, string description, WizardDialog parent, bool isProgressPage = false)
            : base(title, description, parent, isProgressPage)
        {
            // Context must already be a T here, which follows from the DataContext copied in the
            // base constructor; otherwise this line throws. Dispose removes this subscription.
            Context.PropertyChanged += OnContextPropertyChanged;
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any of these three function properties can change whether navigation is possible.
            // Both page properties are re-announced so the wizard re-reads its getters, which
            // forward to the function.
            if (e.PropertyName == "IsBusy" || e.PropertyName == "CanMoveNext" || e.PropertyName == "CanMoveBack")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
                NotifyPropertyChanged("CanMoveToPrevPage");
            }
        }

        public T Context
        {
            get
            {
                return DataContext as T;
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return Context.CanMoveNext;
            }
            // The value is written to the base property, and the result of that assignment picks
            // the prompt: the default prompt when moving on is allowed, an empty prompt when it is
            // not. The getter ignores the stored value and asks the function.
            set
            {
                // Handle setting prompt text for this page
                if (base.CanMoveToNextPage = value)
                {
                    // If moving on is allowed then restore original text
                    PromptText = DefaultPromptText;
                }
                else
                {
                    // If not, remove the prompt
                    PromptText = string.Empty;
                }
            }
        }

        public override bool CanMoveToPrevPage
        {
            get
            {
                return Context.CanMoveBack;
            }
        }

        /// <summary>
        /// String with the keyword to use to call a help page.
        /// If not reimplemented on the inherited class, the help returned seeks the keyword "MotionPerfect".
        /// </summary>
        public override string HelpKeyword
        {
            // If there is no context, or it supplies no keyword, the page falls back to a fixed
            // default keyword.
            get { return Context?.HelpKeyword ?? "MotionPerfect"; }
        }

		public override void OnActivatePage()
        {
            base.OnActivatePage();

            if (CanMoveToNextPage)
            {
                // If moving on is allowed then restore original text
                PromptText = DefaultPromptText;
            }
            else
            {
                // If not, remove the prompt
                PromptText = string.Empty;
            }
        }

        /// <summary>
        /// Returns false when the function throws. A cancellation, whether the exception itself or
        /// its inner exception, is swallowed silently; any other failure is reported against the
        /// wizard. OnPrevPage, OnFinish and OnRestart use the same pattern.
        /// </summary>
        public override bool OnNextPage()
        {
            try
            {
                Context.MoveNext();
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    if (ex.InnerException == null || !(ex.InnerException.IsCancel()))
                    {
                        MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                }
                return false;
            }
            return true;
        }

        public override bool OnPrevPage()
        {
            try
            {
                Context.MoveBack();
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    if (ex.InnerException == null || !(ex.InnerException.IsCancel()))
                    {
                        MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                }
                return false;
            }
            return true;
        }

        public override bool OnFinish()
        {
            try
            {
                Context.Finish();
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    if (ex.InnerException == null || !(ex.InnerException.IsCancel()))
                    {
                        MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the other handlers, this returns true even when Abort throws, so the cancel
        /// always goes ahead; only the report of a non-cancel error is kept.
        /// </summary>
        public override bool OnCancel()
        {
            try
            {
                Context.Abort();
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    if (ex.InnerException == null || !(ex.InnerException.IsCancel()))
                    {
                        MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                }
            }
            return true;
        }

        public override bool OnRestart()
        {
            try
            {
                Context.Restart();
            }
            catch (System.Exception ex)
            {
                if (!ex.IsCancel())
                {
                    if (ex.InnerException == null || !(ex.InnerException.IsCancel()))
                    {
                        MPErrorReport.ReportError(Wizard, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                }
                return false;
            }
            return true;
        }

        public override bool SupportsHelp
        {
            get
            {
                return true;
            }
        }

        public override void Dispose()
        {
			// Context may be null by now if the DataContext was cleared, so the unsubscribe is
			// guarded.
			var context = Context;
			if (context != null)
			{
				context.PropertyChanged -= OnContextPropertyChanged;
			}
			base.Dispose();
        }
	}
}

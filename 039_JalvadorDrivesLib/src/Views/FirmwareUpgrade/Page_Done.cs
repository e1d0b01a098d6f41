/*
 * Final wizard page that reports the outcome. Its description shows the function's failure message
 * when HasError is set, and its success message otherwise. The text is set when the page is
 * activated. It is set again whenever the context reports a HasError change, and that update is
 * queued on the page's dispatcher so it runs on the UI thread. The handler added in the
 * constructor is removed in Dispose, and going back is blocked.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.SharedLibrary;
using Jalvador.DrivesLib.Models.Functions.FirmwareUpgrade;
using Jalvador.DrivesLib.Properties;
using Jalvador.DrivesLib.Models;

namespace Jalvador.DrivesLib.Views.FirmwareUpgrade
{
    public partial class Page_Done : FirmwareUpgradePageBase
    {
        public Page_Done(WizardDialog parent)
            : base(Localizable.StrDone, string.Empty, parent, false)
        {
            InitializeComponent();

            // The subscription is made in the constructor, so Context must already be set at this
            // point.
            Context.PropertyChanged += OnContextPropertyChanged;
        }

        public override void Dispose()
        {
            // Context is read into a local once, so the null check and the unsubscribe use the
            // same object.
            Models.Functions.FirmwareUpgrade.FirmwareUpgrade fu = Context;
            if (fu != null)
            {
                fu.PropertyChanged -= OnContextPropertyChanged;
            }
            base.Dispose();
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasError")
            {
                DeferredUpdateDescription();
            }
        }

        public override void OnActivatePage()
        {
            UpdateDescription();

            base.OnActivatePage();
        }
        private void DeferredUpdateDescription()
        {
            // BeginInvoke returns at once, and the description is updated later on the
            // dispatcher's thread.
            Dispatcher.BeginInvoke((Action)UpdateDescription);
        }

        private void UpdateDescription()
        {
            if (this.Context != null)
            {
                if (this.Context.HasError)
                {
                    this.Description = this.Context.MessageOnFailure;
                }
                else
                {
                    this.Description = this.Context.MessageOnSuccess;
                }
            }
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return state is State_Done;
        }

        public override bool CanMoveToPrevPage
        {
            get { return false; }
        }
    }
}

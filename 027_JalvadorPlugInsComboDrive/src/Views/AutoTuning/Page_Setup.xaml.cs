/*
 * Setup page of auto-tuning, selected by State_Setup. At construction it fills two content hosts
 * with parameter editors built from the AutoTuning model found on the parent dialog's DataContext.
 * Dispose detaches and disposes those editors before the base page is disposed.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_Setup : AutoTuningPageBase
    {
        public Page_Setup(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrSetup, Jalvador.DrivesLib.Properties.Localizable.StrInitParameters, parent)
        {
            InitializeComponent();
            // Next is labelled as apply on this page.
            this.NextButtonText = Jalvador.DrivesLib.Properties.Localizable.StrApply;

            // If the parent's DataContext is not an AutoTuning model, both editor hosts are left
            // empty. Dispose copes with that, because the cast to IDisposable yields null.
            var context = parent.DataContext as Models.Functions.AutoTuning.AutoTuning;
            if(context != null)
            {
                _pjog0ParameterEditor.Content = CreateParameterEditor(context.PJog0ParameterEditor);
                _pjog1ParameterEditor.Content = CreateParameterEditor(context.PJog1ParameterEditor);
            }
        }

        #region Overrides

        public override string PromptText
        {
            get { return Jalvador.DrivesLib.Properties.Localizable.StrPtAutoTuningSetup; }
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            return (state is State_Setup);
        }

        /// <summary>
        /// Builds an editor for one parameter component. It hides the DisplayNO column and
        /// collapses the description area. The second constructor argument is passed as null.
        /// </summary>
        private ParameterEditor CreateParameterEditor(Component_Parameters component)
        {
            var editor = new ParameterEditor(component, null);

            editor.HiddenColumns = "DisplayNO";
            editor.DescriptionVisibility = Visibility.Collapsed;

            return editor;
        }

        public override void Dispose()
        {
            // Each host's content is cleared before the editor is disposed, so the page never
            // keeps a disposed control as its content.
            var idisposable = _pjog0ParameterEditor.Content as IDisposable;
            if (idisposable != null)
            {
                this._pjog0ParameterEditor.Content = null;
                idisposable.Dispose();
            }

            idisposable = _pjog1ParameterEditor.Content as IDisposable;
            if (idisposable != null)
            {
                this._pjog1ParameterEditor.Content = null;
                idisposable.Dispose();
            }

            // The base page is disposed last, after both child editors are released.
            base.Dispose();
        }
        #endregion
    }
}

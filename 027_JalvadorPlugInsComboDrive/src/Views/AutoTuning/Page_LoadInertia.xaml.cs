/*
 * Page for the load-inertia detection step, selected by State_LoadInertia. When it is recognised,
 * the page keeps the state and subscribes to property changes on the state's Owner. Next starts
 * out labelled as the detect-inertia action and gets its default label back once the owner reports
 * that inertia loading passed. The skip button advances the owner while a skip flag is raised.
 */
using System.ComponentModel;
using System.Windows;
using System.Runtime.CompilerServices;

using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Views;

using Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ComboDrive.Views.AutoTuning
{
    public partial class Page_LoadInertia : AutoTuningPageBase
    {
        public Page_LoadInertia(WizardDialog parent)
        : base(Jalvador.DrivesLib.Properties.Localizable.StrDetectInertia, Jalvador.DrivesLib.Properties.Localizable.StrInertiaDetection, parent)
        {
            InitializeComponent();

            // This label holds until LoadingInertiaPassed turns true; see
            // _stateOwner_PropertyChanged.
            this.NextButtonText = Jalvador.DrivesLib.Properties.Localizable.StrDetectInertia;
        }

        #region Overrides

        public override string PromptText
        {
            get { return Jalvador.DrivesLib.Properties.Localizable.StrPtAutoTuningLoadInertia; }
        }

        protected override bool RecognizeState(IFunctionState state)
        {
            if (state is State_LoadInertia)
            {
                _state = state as State_LoadInertia;
                // A handler is attached on each successful match. It is never detached anywhere in
                // this class.
                _state.Owner.PropertyChanged += _stateOwner_PropertyChanged;
                return true;
            }

            return false;
        }
        #endregion

        #region Privates

        private State_LoadInertia _state;

        private void _stateOwner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both checks are needed. The name filters out unrelated notifications, and the value
            // check keeps the custom label while the property is false.
            if(e.PropertyName == "LoadingInertiaPassed" && _state.Owner.LoadingInertiaPassed)
            {
                this.NextButtonText = DefaultNextButtonText;
            }
        }

        #endregion
        #region Event handlers

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is raised only for the duration of MoveNext, so the owner sees the skip
            // request during this single transition. Resetting it afterwards keeps later MoveNext
            // calls from skipping as well.
            _state.Owner.SkipInertiaDetection = true;
            _state.Owner.MoveNext();
            _state.Owner.SkipInertiaDetection = false;
        }
        #endregion
    }
}

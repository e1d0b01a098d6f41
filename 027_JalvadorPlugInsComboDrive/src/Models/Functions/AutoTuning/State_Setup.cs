using System.ComponentModel;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.PlugIns.ComboDrive.Models.Functions.AutoTuning
{
    /// <summary>
    /// state for the setup of the tuning
    /// </summary>
    class State_Setup : FunctionState<AutoTuning>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="owner">the owning function</param>
        public State_Setup(AutoTuning owner) : base(owner)
        {
        }

        /// <summary>
        /// Indicates if the state can be left to the next state
        /// </summary>
        public override bool CanMoveNext => Owner.PJog0ParameterEditor.Parameters.All(p => p.Value.IsValid);

        /// <summary>
        /// actions to be done on entering the state
        /// </summary>
        /// <param name="movingBack">indicates if this state is entered from the next state</param>
        public override void OnEnter(bool movingBack)
        {
            // The state subscribes on every entry so that IsValid changes update CanMoveNext. Each
            // exit path, OnLeave or Abort, must unsubscribe.
            foreach (var parameter in Owner.PJog0ParameterEditor.Parameters)
            {
                parameter.Value.PropertyChanged += Value_PropertyChanged;
            }

            if (!movingBack)
            {
                // The tool opens only on a forward entry. Coming back from later states, it is
                // already open.
                Owner.OpenTool();
            }

            base.OnEnter(movingBack);
        }

        /// <summary>
        /// actions to be done on exiting the state to the next state
        /// </summary>
        /// <param name="movingBack">indicates if this state is exited to the next one</param>
        public override void OnLeave(bool movingBack)
        {
            foreach (var parameter in Owner.PJog0ParameterEditor.Parameters)
            {
                parameter.Value.PropertyChanged -= Value_PropertyChanged;
            }

            // Setup applies the parameters only when going forward without an abort.
            if (!movingBack && !Owner.WasAborted)
            {
                Owner.Setup();
            }

            base.OnLeave(movingBack);
        }

        /// <summary>
        /// actions to be done when aborting the state
        /// </summary>
        public override void Abort()
        {
            foreach (var parameter in Owner.PJog0ParameterEditor.Parameters)
            {
                parameter.Value.PropertyChanged -= Value_PropertyChanged;
            }

            base.Abort();
        }

        /// <summary>
        /// Actions if a parameter value is changed
        /// </summary>
        /// <param name="sender">the object raising the event</param>
        /// <param name="e">the event arguments</param>
        private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only validity changes affect CanMoveNext, so other value changes are not forwarded.
            if (e.PropertyName == nameof(IValue.IsValid))
            {
                NotifyPropertyChanged(nameof(CanMoveNext));
            }
        }
    }
}

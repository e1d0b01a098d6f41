using System;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using P = Jalvador.DrivesLib.Properties.Localizable;

// ReSharper disable CheckNamespace
namespace Jalvador.DrivesLib.Models
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Base for programmed jog. It stops with an error when cable-break protection trips while a
    /// move is active.
    /// </summary>
    public abstract class Component_PJog : DriveComponent
    {
        public enum PJogCommandStates
        {
            None,
            OpenTool,
            ServoOn,
            ServoOff,
            StartToMove,
            Reserved,
            CloseTool,
            CalculateMotionTrajectory,
            // this build's own values, after the drive's commands: the states the controller test move reports
            /// <summary>
            /// The test move runs and keeps the servo on.
            /// </summary>
            ImplicitServoStayOn,
            /// <summary>
            /// A move of the axis is under way.
            /// </summary>
            Moving,
            /// <summary>
            /// Nothing commanded yet.
            /// </summary>
            Idle,
            // this build's own values: the states the DX3/DX4 drive reports for its PJog command (RalvaToComponent_PJog),
            // in the order it steps through them; every state from MotorEnabled up to Off is an active one
            MotorEnabled,
            Ready,
            CalculatingMoveProfile,
            MovingProfile,
            StopCalculatedMove,
            Off,
            /// <summary>
            /// No state read or commanded yet: the value a state field starts with.
            /// </summary>
            Unknown = None
        }

        public override string HelpKeyword
        {
            get
            {
                return @"MotionPerfect/EtherCAT_Drive_Program_Jog";
            }
        }

        /// <summary>
        /// The command step the PJog sequence is in, as reported by the subclass.
        /// </summary>
        public abstract PJogCommandStates State { get; protected set; }

        protected Component_CableBreakProtection _cableBreakProtection;

        public virtual string EnableButtonText
        {
            get { return P.StrPJogEnable; }
        }

        private bool _isPJogOn;

        public bool IsPJogOn
        {
            get { return _isPJogOn; }
            protected set
            {
                if (_isPJogOn != value)
                {
                    _isPJogOn = value;
                    NotifyPropertyChanged("IsPJogOn");
                }
            }
        }

        public abstract Component_Parameters PJog0ParameterEditor { get; }

        public abstract Component_Parameters PJog1ParameterEditor { get; }

        public Component_PJog(string title, Module module, int ioTimeout = 0, AsyncActionHelper asyncHelper = null)
            : base(title, module, ioTimeout, asyncHelper)
        {
            // Cable-break protection is optional, and the subscription happens only when it
            // exists.
            _cableBreakProtection = module.GetComponent<Component_CableBreakProtection>();
            if (_cableBreakProtection != null)
            {
                _cableBreakProtection.PropertyChanged += _cableBreakProtection_PropertyChanged;
            }
        }

        public override void Dispose()
        {
            if (_cableBreakProtection != null)
            {
                _cableBreakProtection.Dispose();
            }
            base.Dispose();
        }

        /// <summary>
        /// The error is raised only while IsActiveState reports an active sequence. Otherwise, a
        /// trip is ignored here.
        /// </summary>
        private void _cableBreakProtection_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "BreakProtectionActivated" && _cableBreakProtection.BreakProtectionActivated && IsActiveState)
            {
                PushError(new Exception(P.StrTheProcedureWasStoppedBecauseCableBreakProtectionHasBeenActivated_));
            }
        }

        protected abstract bool IsActiveState { get; }

        public abstract void EnableMotor(ICommunicationsContext context);

        public abstract void StartMove();

        public abstract void StopMove(ICommunicationsContext context);

        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Refreshes the state mask from the drive. force is passed through to the subclass.
        /// </summary>
        public abstract bool UpdateAndGetPJogStateMaskValues(bool force, ICommunicationsContext oc);

        public abstract void LoadSettings(XElement settings);

        public abstract XElement SaveSettings();
    }
}

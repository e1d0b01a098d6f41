using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// A jog input of an axis: the input line (-1 none) and whether it is inverted. On the
    /// controller they are the axis parameter FWD_JOG (REV_JOG) and INVERT_IN of that line.
    /// </summary>
    public class JogInput : INotifyPropertyChanged
    {
        private int _input = -1;
        private bool _invert;
        private bool _requireToBeSet;
        private bool _isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public int Input
        {
            get { return _input; }
            set { if (_input != value) { _input = value; OnPropertyChanged("Input"); } }
        }

        public bool Invert
        {
            get { return _invert; }
            set { if (_invert != value) { _invert = value; OnPropertyChanged("Invert"); } }
        }

        /// <summary>
        /// Whether the axis needs this input (only real axes are jogged).
        /// </summary>
        public bool RequireToBeSet
        {
            get { return _requireToBeSet; }
            set { if (_requireToBeSet != value) { _requireToBeSet = value; OnPropertyChanged("RequireToBeSet"); } }
        }

        /// <summary>
        /// Whether the input line is on, as the last <see cref="UpdateActiveState"/> found it.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            private set { if (_isActive != value) { _isActive = value; OnPropertyChanged("IsActive"); } }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private static string ParameterName(bool forward)
        {
            return forward ? "FWD_JOG" : "REV_JOG";
        }

        public void CopyFrom(JogInput src)
        {
            if (src == null)
            {
                Input = -1;
                Invert = false;
                return;
            }
            Input = src.Input;
            Invert = src.Invert;
        }

        /// <summary>
        /// Reads FWD_JOG (REV_JOG) of the axis and, for a line, its INVERT_IN; throws
        /// ApplicationException with the context's error when a read fails.
        /// </summary>
        public void ReadFromController(bool forward, int axis, ICommunicationsContext context)
        {
            string value;
            if (!AxisManipulate.ExecuteGet(MPSingletons.CommandQueue, ParameterName(forward), axis, 0, out value, context))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
            int input = (int)Command.FromStringFromControllerToDouble(value.Trim());
            bool invert = false;
            if (input >= 0)
            {
                if (!SystemVariable.ExecuteGet(MPSingletons.CommandQueue, string.Format(CultureInfo.InvariantCulture, "INVERT_IN({0})", input), out value, context))
                {
                    throw new ApplicationException(context.Error.ErrorString);
                }
                invert = Command.FromStringFromControllerToDouble(value.Trim()) != 0;
            }
            Input = input;
            Invert = invert;
        }

        /// <summary>
        /// Sets FWD_JOG (REV_JOG) of the axis and, for a line, its INVERT_IN; throws
        /// ApplicationException with the context's error when a command fails.
        /// </summary>
        public void SetToController(bool forward, int axis, ICommunicationsContext context)
        {
            if (!AxisManipulate.ExecuteSet(MPSingletons.CommandQueue, ParameterName(forward), axis, Input.ToString(CultureInfo.InvariantCulture), context)
                || (Input >= 0 && !INVERT_IN.ExecuteSet(MPSingletons.CommandQueue, Input, Invert, context)))
            {
                throw new ApplicationException(context.Error.ErrorString);
            }
        }

        /// <summary>
        /// The lines of an axis block of the robot definitions program (after its BASE line):
        /// FWD_JOG = n and INVERT_IN(n,ON|OFF).
        /// </summary>
        public void AppendJogParamToBAS(StringBuilder sb, bool forward)
        {
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0} = {1}", ParameterName(forward), Input);
            sb.AppendLine();
            if (Input >= 0)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "INVERT_IN({0},{1})", Input, Invert ? "ON" : "OFF");
                sb.AppendLine();
            }
        }

        /// <summary>
        /// Takes the state of the input line from activeStates (line, on); a line not listed is off.
        /// </summary>
        public void UpdateActiveState(Dictionary<int, bool> activeStates)
        {
            bool on;
            IsActive = Input >= 0 && activeStates != null && activeStates.TryGetValue(Input, out on) && on;
        }

        public override bool Equals(object obj)
        {
            var other = obj as JogInput;
            return other != null && other.Input == Input && other.Invert == Invert;
        }

        public override int GetHashCode()
        {
            return Input ^ (Invert ? 0x10000 : 0);
        }

        private class INVERT_IN : Command
        {
            public static bool ExecuteSet(CommandQueue commandQueue, int input, bool invert, ICommunicationsContext context)
            {
                return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "INVERT_IN({0},{1})", input, invert ? "ON" : "OFF"), context);
            }
        }
    }
}

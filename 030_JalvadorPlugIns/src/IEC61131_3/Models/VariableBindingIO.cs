// This is the Variable Bindings for IO
#region NameSpaces

using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Direction = Jalvador.CommunicationsLibrary.IOSPACE.Direction;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Binding to a controller IO point. Besides the point index it keeps an IOMode (digital input,
    /// output, output readout, analogue input or output) and writes both into its profile as MODE
    /// and POINT.
    /// </summary>
    public class VariableBindingIO : VariableBinding
    {
        /// <summary>
        /// Fixed at construction; LoadFrom does not change it.
        /// </summary>
        private IOMode _mode;
        private string _modeValue = string.Empty;

        public
        VariableBindingIO(VariableBindingFactoryIO factory, IOModeID modeID)
            : base(factory)
        {
            // The mode is looked up without a controller, so the result depends on what the
            // factories report as supported for null. If the mode is not found, UnknownMode is
            // stored and ModeValue becomes "-1".
            var mode = IOMode.GetMode(modeID, null);
            _modeValue = ((int)mode.Mode).ToString();
            _mode = mode;
        }

        public
        IOMode
            Mode
        {
            get { return (_mode); }
        }

        public
        string
            ModeValue
        {
            get { return (_modeValue); }
        }

        /// <summary>
        /// An IO profile stores its point under POINT rather than INDEX; for example, "VERS=1
        /// MODE=2 POINT=7" gives Index 7. An empty profile, or a missing or non-numeric POINT,
        /// leaves the index unset.
        /// </summary>
        public
        override
        void
            LoadFrom(string profile)
        {
            if (string.IsNullOrEmpty(profile))
            {
                Index = InvalidPointIndex;
            }
            else
            {
                try
                {
                    ParseProfileValue(profile, "MODE");
                }
                catch (Exception)
                {
                }
                try
                {
                    Index = ParseProfileValue(profile, "POINT");
                }
                catch (Exception)
                {
                    Index = InvalidPointIndex;
                }
            }
        }

        public
        override
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            var profile = string.Empty;

            // MODE is always written as the mode's integer, and POINT only once the index is set.
            // For example, analogue input at point 7 gives "VERS=1 MODE=2 POINT=7", while an unset
            // point gives "VERS=1 MODE=2".
            if (IsComplete)
            {
                profile = string.Format("VERS=1 MODE={0} POINT={1}", ((int)Mode.Mode).ToString(), Index);
            }
            else
            {
                profile = string.Format("VERS=1 MODE={0}", ((int)Mode.Mode).ToString());
            }
            return var.ApplyBinding(this, ProfileName, profile);
        }

        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitIO(this);
        }

        public
        override
        string
            ToString()
        {
            // Shows the mode name and the point, such as "<mode name>(7)". It falls back to the
            // unknown mode's name when no mode is set.
            return string.Format("{0}({1})",
                        Mode != null ? Mode.ModeName : IOMode.UnknownMode.ModeName,
                        IsComplete ? Index.ToString() : Localizable.StrNotSet);
        }


        /// <summary>
        /// Describes one IO mode. Both constructors are private and the only instances are the
        /// static ones below, so modes are matched by their IOModeID.
        /// </summary>
        public
        class
            IOMode
        {
            /// <summary>
            /// Returned whenever a requested mode is not available. Its Mode is Unknown, which the
            /// checker reports as an unsupported mode.
            /// </summary>
            public
            static
            IOMode UnknownMode = new IOMode(Localizable.TitleUnknown, 0, IOModeID.Unknown);

            private
            static IOMode IOMode_DigitalInput = new IOMode(Localizable.DigitalInput, 0, IOModeID.DigitalInput);

            private
            static IOMode IOMode_DigitalOutput = new IOMode(Localizable.DigitalOutput, 0, IOModeID.DigitalOutput);

            private
            static IOMode IOMode_DigitalOutputReadout = new IOMode(Localizable.DigitalOutputReadout, 0, IOModeID.DigitalOutputReadout);
            private
            static IOMode IOMode_AnalogInput = new IOMode(Localizable.AnalogInput, 0, IOModeID.AnalogInput);

            private
            static IOMode IOMode_AnalogOutput = new IOMode(Localizable.AnalogOutput, 0, IOModeID.AnalogOutput);

            private
            string
                _modeName = null;

            /// <summary>
            /// Every mode below is created with zero here.
            /// </summary>
            private
            int
                _minimumIndex = 0;

            private
            IOModeID
                _mode = IOModeID.Default;

            private
            IOMode()
            {
            }

            private
            IOMode(string modeName,
                    int minimumIndex,
                    IOModeID mode)
            {
                _modeName = modeName;
                _minimumIndex = minimumIndex;
                _mode = mode;
            }

            public
            string
                ModeName
            {
                get { return (_modeName); }
            }

            public
            int
                MinimumIndex
            {
                get { return (_minimumIndex); }
            }

            public
            IOModeID
                Mode
            {
                get { return (_mode); }
            }

            /// <summary>
            /// Builds the list in a fixed order: digital input, digital output, readout, analogue
            /// input, analogue output. Only modes whose factory reports support for the controller
            /// are kept.
            /// </summary>
            public
            static
            IEnumerable<IOMode>
                GetIOModes(IController controller)
            {
                var modes = new List<IOMode>();

                // list modes that this controller supports

                if (VariableBindingFactory.DigitalInput.IsSupportedBy(controller))
                {
                    modes.Add(IOMode_DigitalInput);
                }
                if (VariableBindingFactory.DigitalOutput.IsSupportedBy(controller))
                {
                    modes.Add(IOMode_DigitalOutput);
                }
                if (VariableBindingFactory.DigitalOutputReadout.IsSupportedBy(controller))
                {
                    modes.Add(IOMode_DigitalOutputReadout);
                }
                if (VariableBindingFactory.AnalogInput.IsSupportedBy(controller))
                {
                    modes.Add(IOMode_AnalogInput);
                }
                if (VariableBindingFactory.AnalogOutput.IsSupportedBy(controller))
                {
                    modes.Add(IOMode_AnalogOutput);
                }

                return (modes);
            }

            /// <summary>
            /// Linear search of the supported modes. An unsupported or unknown ID yields
            /// UnknownMode, so the result is never null.
            /// </summary>
            public
            static
            IOMode
                GetMode(IOModeID modeID, IController controller)
            {
                foreach (var mode in GetIOModes(controller))
                {
                    if (mode.Mode == modeID)
                    {
                        return (mode);
                    }
                }
                    
                return (IOMode.UnknownMode);
            }

            /// <summary>
            /// Returns at most one issue for the point. The result is null when no controller is
            /// given, when the mode is neither digital nor analogue, or when a line exists with the
            /// same index and a compatible direction. Otherwise it reports out-of-range if the
            /// index is outside the helper's inclusive range, or point-not-found if it is inside.
            /// </summary>
            public
            CompatibilityIssue
                ValidateIndex(IBindingTarget var, VariableBindingIO io, IController controller)
            {
                var index = io.Index;

                if (controller != null)
                {
                    if ((Mode == IOModeID.DigitalInput) ||
                        (Mode == IOModeID.DigitalOutput) ||
                        (Mode == IOModeID.DigitalOutputReadout))
                    {
                        // Digital modes search the digital lines. A null line list is treated as
                        // empty, so every index is then reported.
                        var ioLines = controller.DigitalIOLines;
                        IIOLine pointFound = null;
                        if (ioLines != null)
                        {
                            foreach (var line in ioLines)
                            {
                                if (line.Index == index)
                                {
                                    // An input mode accepts any bank whose direction is not
                                    // OUTPUT, and output and readout modes accept any bank whose
                                    // direction is not INPUT. A line with the right index but the
                                    // wrong direction is passed over, and the search continues.
                                    var pointDirectionMatch = false;
                                    switch (this.Mode)
                                    {
                                        case IOModeID.DigitalInput:
                                            {
                                                pointDirectionMatch = (line.Bank.direction != Direction.OUTPUT);
                                            }
                                            break;
                                        case IOModeID.DigitalOutput:
                                            {
                                                pointDirectionMatch = (line.Bank.direction != Direction.INPUT);
                                            }
                                            break;
                                        case IOModeID.DigitalOutputReadout:
                                            {
                                                pointDirectionMatch = (line.Bank.direction != Direction.INPUT);
                                            }
                                            break;
                                    }

                                    if (pointDirectionMatch)
                                    {
                                        pointFound = line;
                                        break;
                                    }
                                }
                            }
                        }

                        // With a range of 0 to 15, index 20 gives out-of-range, while index 5 with
                        // no matching line gives point-not-found.
                        if (pointFound == null)
                        {
                            // check if profile is in range, static is not checked since there is no connected point
                            var range = BindingIndexRangeHelper.GetIndexRange(io, controller);
                            if (index < range.Item1 || index > range.Item2)
                            {
                                return (new CI_BindingIndexOutOfRange(var, io));
                            }
                            else
                            {
                                return (new CI_IOPointNotFound(var, io));
                            }
                        }
                    }
                    else
                    {
                        if ((Mode == IOModeID.AnalogInput) ||
                            (Mode == IOModeID.AnalogOutput))
                        {
                            // Same search and direction rules as the digital branch, but over the
                            // analogue lines.
                            var ioLines = controller.AnalogueIOLines;
                            IIOLine pointFound = null;
                            if (ioLines != null)
                            {
                                foreach (var line in ioLines)
                                {
                                    if (line.Index == index)
                                    {
                                        var pointDirectionMatch = false;
                                        switch (this.Mode)
                                        {
                                            case IOModeID.AnalogInput:
                                                {
                                                    pointDirectionMatch = (line.Bank.direction != Direction.OUTPUT);
                                                }
                                                break;
                                            case IOModeID.AnalogOutput:
                                                {
                                                    pointDirectionMatch = (line.Bank.direction != Direction.INPUT);
                                                }
                                                break;
                                        }

                                        if (pointDirectionMatch)
                                        {
                                            pointFound = line;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (pointFound == null)
                            {
                                // check if profile is in range, static is not checked since there is no connected point
                                var range = BindingIndexRangeHelper.GetIndexRange(io, controller);
                                if (index < range.Item1 || index > range.Item2)
                                {
                                    return (new CI_BindingIndexOutOfRange(var, io));
                                }
                                else
                                {
                                    return (new CI_IOPointNotFound(var, io));
                                }
                            }
                        }
                    }
                }


                return null;
            }

            /// <summary>
            /// Returns the highest valid point for the mode, taken from the controller's count
            /// minus one. For example, a MaxIO of 16 gives 15 for digital output and readout, and
            /// any mode not matched returns 0.
            /// </summary>
            public
            int
                GetMaxIndex(IController controller)
            {
                if (this.MinimumIndex + (int)this.Mode == 0)// DigitalInput
                {
                    return (controller.MaxIN - 1);
                }
                else
                {
                    if ((this.Mode == IOModeID.DigitalOutput) ||
                        (this.Mode == IOModeID.DigitalOutputReadout))
                    {
                        return (controller.MaxIO - 1);
                    }
                    else
                    {
                        // Analogue input uses MaxAIN and analogue output uses MaxAOUT, each minus
                        // one.
                        if (this.Mode == IOModeID.AnalogInput)
                        {
                            return (controller.MaxAIN - 1);
                        }
                        else
                        {
                            if (this.Mode == IOModeID.AnalogOutput)
                            {
                                return (controller.MaxAOUT - 1);
                            }
                        }
                    }
                }

                return 0;
            }

        }

        /// <summary>
        /// The integer values are what ApplyTo writes as MODE. Default is an alias of DigitalInput
        /// (0), and Unknown is -1.
        /// </summary>
        public
        enum
            IOModeID
        {
            Unknown = -1,
            Default = DigitalInput,
            DigitalInput = 0,
            DigitalOutput = 1,
            AnalogInput = 2,
            AnalogOutput = 3,
            DigitalOutputReadout = 4
        }
    }
}

/*
 * I/O point binding that pairs one I/O mode (digital or analogue, input or output, or digital
 * output readout) with a point number held in Index. VariableBindingFactoryIO creates it for a
 * given mode. IOMode holds the fixed mode descriptions and checks a point against the lines a
 * controller reports. ApplyTo writes MODE and POINT into the properties, and LoadFrom and the
 * factory's MatchBinding read them back. Text forms use the mode's basic name for global data, its
 * localized name for display, and the BindingType name when not localized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingIO : VariableBinding
    {
        /// <summary>
        /// Looks the mode up with no feature source. If it is not found, UnknownMode is kept.
        /// ModeValue becomes the mode number as text, for example "2" for AnalogInput or "-1" for
        /// UnknownMode.
        /// </summary>
        public VariableBindingIO(VariableBindingFactoryIO factory, IOModeID modeID)
          : base(factory)
        {
            var mode = IOMode.GetMode(modeID, null);
            _modeValue = ((int)mode.Mode).ToString();
            _mode = mode;
        }

        /// <summary>
        /// Set once in the constructor; GetMode falls back to UnknownMode rather than null.
        /// </summary>
        public IOMode Mode => _mode;

        public string ModeValue => _modeValue;

        public override void LoadFrom(string profile)
        {
            // An empty profile leaves the point unset as -1.
            if (string.IsNullOrEmpty(profile))
            {
                Index = -1;
                return;
            }

            try
            {
                VariableBinding.ParseProfileValue(profile, "MODE");
            }
            catch (Exception)
            {
            }

            // If reading POINT throws, Index becomes -1.
            try
            {
                Index = VariableBinding.ParseProfileValue(profile, "POINT");
            }
            catch (Exception)
            {
                Index = -1;
            }
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            // The previous binding is cleared and returned to the caller.
            var ret = var.ClearBinding(true);

            string properties = string.Empty;
            // Complete bindings store mode and point, e.g. VERS=1 MODE=1 POINT=4 for digital
            // output 4. Incomplete ones still store the mode, so the matching factory can claim
            // the profile.
            if (IsComplete)
                properties = string.Format("VERS=1 MODE={0} POINT={1}", (int)Mode.Mode, Index);
            else
                properties = string.Format("VERS=1 MODE={0}", (int)Mode.Mode);

            var.ApplyProfile(this, ProfileName, properties, false);
            return ret;
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitIO(this);
        }

        public override string ToGlobalData()
        {
            // The global-data form uses the short basic name, e.g. AIN(3) for analogue input 3.
            return string.Format("{0}({1})", Mode != null ? Mode.BasicName : IOMode.UnknownMode.BasicName, IsComplete ? Index.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString()
        {
            // The display form uses the localized mode name.
            return string.Format("{0}({1})", Mode != null ? Mode.ModeName : IOMode.UnknownMode.ModeName, IsComplete ? Index.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString(bool localized)
        {
            if (localized)
                return ToString();

            // The non-localized form uses the BindingType enum name of the mode.
            return string.Format("{0}({1})", Mode != null ? Mode.BindingType.ToString() : IOMode.UnknownMode.ToString(), IsComplete ? Index.ToString() : Properties.Localizable.StrNotSet);
        }

        /// <summary>
        /// Fixed at construction from the mode id; ModeValue is derived from it once.
        /// </summary>
        private readonly IOMode _mode;
        private readonly string _modeValue = string.Empty;

        /// <summary>
        /// Immutable description of one I/O mode: display name, basic name used in global data,
        /// minimum index, mode id and binding type. Instances are built only inside this class, as
        /// the five static modes plus UnknownMode.
        /// </summary>
        public class IOMode
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            public static IEnumerable<IOMode> GetIOModes(ISupportedBy supported)
            {
                // Keeps, in the order of the iomodes array, each mode for which the factory list
                // for the given feature source contains a factory with the same binding type. The
                // factory list is fetched again for each mode checked, and nothing is cached
                // between calls.
                return iomodes
                  .Where(iomode => VariableBindingFactory.GetIOPointBindingTypes(supported).FirstOrDefault(factory => factory.VariableBindingType == iomode.BindingType) != null);
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
            public static IOMode GetMode(IOModeID modeID, ISupportedBy supported)
            {
                // The first available mode with the requested id wins. An id that is unknown or
                // filtered out by the feature source yields UnknownMode rather than null.
                foreach (var iomode in GetIOModes(supported))
                {
                    if (iomode.Mode == modeID)
                        return iomode;
                }

                return UnknownMode;
            }

            /// <summary>
            /// Returns null when the point is acceptable and a localized message otherwise. With no
            /// controller, or for a mode that is neither digital nor analogue, it accepts any
            /// index. The mode checked is this IOMode's own, while the index comes from io.
            /// </summary>
            public string ValidateIndex(IBindingTarget var, VariableBindingIO io, IController controller)
            {
                var index = io.Index;
                if (controller != null)
                {
                    // Digital modes look the index up among the controller's digital lines.
                    if (Mode == IOModeID.DigitalInput || Mode == IOModeID.DigitalOutput || Mode == IOModeID.DigitalOutputReadout)
                    {
                        var ioLines = controller.DigitalIOLines;
                        IIOLine foundLine = null;
                        if (ioLines != null)
                        {
                            foreach (var ioLine in ioLines)
                            {
                                // Several lines may share an index, so the loop keeps searching
                                // until one has a compatible bank direction.
                                if (ioLine.Index == index)
                                {
                                    switch (Mode)
                                    {
                                        case IOModeID.DigitalInput:
                                            // Inputs accept any bank that is not output-only.
                                            // Outputs and readouts accept any bank that is not
                                            // input-only, so banks of any other direction serve
                                            // both.
                                            if (ioLine.Bank.direction != Direction.OUT)
                                                foundLine = ioLine;
                                            break;
                                        case IOModeID.DigitalOutput:
                                            if (ioLine.Bank.direction != Direction.IN)
                                                foundLine = ioLine;
                                            break;
                                        case IOModeID.DigitalOutputReadout:
                                            if (ioLine.Bank.direction != Direction.IN)
                                                foundLine = ioLine;
                                            break;
                                    }

                                    if (foundLine != null)
                                        break;
                                }
                            }
                        }

                        // When no suitable line is found, an index outside the helper's inclusive
                        // range gives the out-of-range message; for example, 20 against a range of
                        // 0 to 15. An index inside the range gives the not-found message.
                        if (foundLine == null)
                        {
                            var range = BindingIndexRangeHelper.GetIndexRange(io, controller);
                            if (index < range.Item1 || index > range.Item2)
                                return Properties.Localizable.StrOutOfRange;

                            return Properties.Localizable.StrIOPointNotFound;
                        }

                        return null;
                    }

                    // Analogue modes repeat the same search over the controller's analogue lines.
                    if (Mode == IOModeID.AnalogInput || Mode == IOModeID.AnalogOutput)
                    {
                        var ioLines = controller.AnalogueIOLines;
                        IIOLine foundLine = null;
                        if (ioLines != null)
                        {
                            foreach (var ioLine in ioLines)
                            {
                                if (ioLine.Index == index)
                                {
                                    switch (Mode)
                                    {
                                        case IOModeID.AnalogInput:
                                            if (ioLine.Bank.direction != Direction.OUT)
                                                foundLine = ioLine;
                                            break;
                                        case IOModeID.AnalogOutput:
                                            if (ioLine.Bank.direction != Direction.IN)
                                                foundLine = ioLine;
                                            break;
                                    }

                                    if (foundLine != null)
                                        break;
                                }
                            }
                        }

                        if (foundLine == null)
                        {
                            var range = BindingIndexRangeHelper.GetIndexRange(io, controller);
                            if (index < range.Item1 || index > range.Item2)
                                return Properties.Localizable.StrOutOfRange;

                            return Properties.Localizable.StrIOPointNotFound;
                        }

                        return null;
                    }
                }

                // Offline editing, Default to whatever the user enters
                return null;
            }

            /// <summary>
            /// Returns the highest point number for this mode, one less than the controller's
            /// count. The first test holds only when MinimumIndex plus the mode number is zero.
            /// Since every defined mode has a minimum of 0, only DigitalInput (0) passes it, so
            /// MaxIN 16 gives 15. UnknownMode gives -1 there and falls through to return 0.
            /// </summary>
            public int GetMaxIndex(IController controller)
            {
                if (MinimumIndex + (int)Mode == 0)
                    return controller.MaxIN - 1;

                // The readout mode shares the digital output count.
                if (Mode == IOModeID.DigitalOutput || Mode == IOModeID.DigitalOutputReadout)
                    return controller.MaxIO - 1;

                if (Mode == IOModeID.AnalogInput)
                    return controller.MaxAIN - 1;

                if (Mode == IOModeID.AnalogOutput)
                    return controller.MaxAOUT - 1;

                return 0;
            }

            /// <summary>
            /// Fallback used when a mode id is not available; it has mode Unknown (-1) and
            /// BindingType Unknown.
            /// </summary>
            public static IOMode UnknownMode = new IOMode(Properties.Localizable.TitleUnknown,
                                                          "UKNOWN",
                                                          0,
                                                          IOModeID.Unknown,
                                                          BindingType.Unknown);

            public string ModeName => _modeName;

            public string BasicName => _basicName;

            public int MinimumIndex => _minimumIndex;

            public IOModeID Mode => _mode;

            public BindingType BindingType => _bindingType;

            private IOMode()
            {
            }

            private IOMode(string modeName, string basciName, int minimumIndex, IOModeID mode, BindingType bindingType)
            {
                _modeName = modeName;
                _basicName = basciName;
                _minimumIndex = minimumIndex;
                _mode = mode;
                _bindingType = bindingType;
            }

            private string _modeName;
            private string _basicName;
            private int _minimumIndex;
            private IOModeID _mode;
            private BindingType _bindingType;

            private static IOMode IOMode_DigitalInput = new IOMode(Properties.Localizable.DigitalInput,
                                                                   "IN",
                                                                   0,
                                                                   IOModeID.DigitalInput,
                                                                   BindingType.DigitalInput);

            private static IOMode IOMode_DigitalOutput = new IOMode(Properties.Localizable.DigitalOutput,
                                                                    "OP",
                                                                    0,
                                                                    IOModeID.DigitalOutput,
                                                                    BindingType.DigitalOutput);

            private static IOMode IOMode_DigitalOutputReadout = new IOMode(Properties.Localizable.DigitalOutputReadout,
                                                                    "READ_OP",
                                                                    0,
                                                                    IOModeID.DigitalOutputReadout,
                                                                    BindingType.DigitalOutputReadout);

            private static IOMode IOMode_AnalogInput = new IOMode(Properties.Localizable.AnalogInput,
                                                                   "AIN",
                                                                   0,
                                                                   IOModeID.AnalogInput,
                                                                   BindingType.AnalogInput);

            private static IOMode IOMode_AnalogOutput = new IOMode(Properties.Localizable.AnalogOutput,
                                                                    "AOUT",
                                                                    0,
                                                                    IOModeID.AnalogOutput,
                                                                    BindingType.AnalogOutput);

            /// <summary>
            /// Built from the five fields above. Static initializers run in textual order, so those
            /// fields must stay declared before this array or it would hold nulls. Its order is the
            /// order GetIOModes returns.
            /// </summary>
            private static IOMode[] iomodes = new IOMode[] { IOMode_DigitalInput, IOMode_DigitalOutput, IOMode_DigitalOutputReadout, IOMode_AnalogInput, IOMode_AnalogOutput };
        }

        /// <summary>
        /// Mode numbers that are written as MODE in profiles and compared by
        /// VariableBindingFactoryIO. Default shares 0 with DigitalInput, and the later names reuse
        /// the same values.
        /// </summary>
        public enum IOModeID
        {
            Unknown = -1,
            Default = 0,
            DigitalInput = 0,
            DigitalOutput = 1,
            AnalogInput = 2,
            AnalogOutput = 3,
            DigitalOutputReadout = 4,
            /// <summary>
            /// The IEC plug-in's names for the modes above: DI, DO, AI and AO lines, and MI, the
            /// read-back of a digital output.
            /// </summary>
            IOUNKNOWN = Unknown,
            DigitalRead = DigitalInput,
            DigitalWrite = DigitalOutput,
            AnalogueRead = AnalogInput,
            AnalogueWrite = AnalogOutput,
            DIName = DigitalInput,
            DOName = DigitalOutput,
            MIName = DigitalOutputReadout,
            AIName = AnalogInput,
            AOName = AnalogOutput,
        }
    }
}

/*
 * Builds the encoder component for this drive family from the module's drive parameters, when a
 * Component_Parameters is present. The gear ratio numerator and denominator gate the
 * counts-per-revolution entries. Their encoder-count source is taken, in order, from the increment
 * and revolution parameters, a supported live info field, the descriptor's default, or a fixed
 * fallback. Encoder type and single- and multi-turn resolution parameters are each republished as
 * integer infos under encoder info numbers, and FixedInfoField supplies a constant info field
 * where no live source exists.
 */
using System.Linq;
using System.Collections.Generic;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.PlugIns.AgileDrive.Models.Known;

namespace Jalvador.PlugIns.AgileDrive.Models
{
    class SolnoZoComponent_Encoder : Component_Encoder
    {
        public SolnoZoComponent_Encoder(Module module, ModuleState state) : base(module, state)
        {
            // Without a parameters component the constructor adds no encoder infos or entries of
            // its own.
            if (module.GetComponent<Component_Parameters>() is Component_Parameters driveparams)
            {
                var gearratioN = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Gear_Ratio_Nominator);
                var gearratioM = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Gear_Ratio_Denominator);
                var gaafun = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Application_Function_Selections_2);
                var gencoder = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Gear_Encoder_Type);
                // Both gear ratio terms are required; if either is missing no
                // counts-per-revolution entry is made, but the type and resolution infos below are
                // still added.
                if (gearratioN != null && gearratioM != null)
                {
                    IInfoField nos = null;
                    IInfoField nom = null;
                    var incpr = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Encoder_Increments);
                    var nomspd = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Motor_Revolutions);
                    // Increments and motor revolutions are used only as a pair; nom stays null in
                    // every other branch, so both counts entries receive a null nom unless both
                    // parameters exist.
                    if (incpr != null && nomspd != null)
                    {
                        nos = new InfoField(module, incpr);
                        nom = new InfoField(module, nomspd);
                    }
                    else if (module.ModuleData.InfoDescriptors.FirstOrDefault(i => i.number == (uint)RalvaToInfoConstants.InfoEncoderCounts) is deviceParameter_t encInfo)
                    {
                        var enc = new InfoField(module, RalvaToInfoConstants.InfoEncoderCounts);
                        // The live field is used only when the data link supports the object it
                        // refers to; otherwise the descriptor's default value, if any, is frozen
                        // into a FixedInfoField.
                        if (module.DataLink.IsObjectSupported(enc.FieldValue))
                        {
                            nos = enc;
                        }
                        else if (encInfo.Item is defaultValueInfo_i dval)
                        {
                            nos = new FixedInfoField((uint)RalvaToInfoConstants.InfoEncoderCounts, dval.defaultAsString, string.Empty, Singleton<ParameterValueFormatter_ToDecimal>.Instance, 0);
                        }
                    }
                    // Reached when the descriptor is absent or has no default value info; the
                    // fixed raw value keeps nos non-null for the entries below.
                    if (nos == null)
                    {
                        nos = new FixedInfoField((uint)RalvaToInfoConstants.InfoEncoderCounts, "16", string.Empty, Singleton<ParameterValueFormatter_ToDecimal>.Instance, 0);
                    }

                    _encoderInfos.Add(new EncoderCountsPerRev(module, gearratioN, gearratioM, nos, nom));

                    // The absolute-encoder entry also needs the gear encoder type and the usage
                    // child of Application_Function_Selections_2; without them only the plain
                    // counts-per-revolution entry exists.
                    if (gencoder != null && gaafun != null && gaafun.HasChildren)
                    {
                        var gaae = gaafun.Children.FirstOrDefault(p => p.SubIndex == DX5Parameters.Instance.Gear_Absolute_Encoder_Usage);
                        if (gaae != null)
                        {
                            _encoderInfos.Add(new EncoderAbsCountsPerRev(module, gearratioN, gearratioM, gencoder, gaae, nos, nom));
                        }
                    }
                }

                if (gencoder != null)
                {
                    // The info is renumbered, renamed and set to integer before AddInfo, so it is
                    // listed under the encoder-type number with the encoder type format.
                    var type = gencoder.Info.clone();
                    type.number = (uint)RalvaToInfoConstants.ENCODER_TYPE;
                    type.name = Jalvador.DrivesLib.Properties.Localizable.StrEncoderType;
                    type.type = deviceParameterType_t.dptInteger;
                    AddInfo(type, TypeEncoderFormat, Jalvador.DrivesLib.Properties.Localizable.StrEncoderType);
                }

                var encoderbitsST = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Encoder_SingleTurn_Resolution);
                if (encoderbitsST != null)
                {
                    var bitsst = encoderbitsST.Info.clone();
                    bitsst.number = (uint)RalvaToInfoConstants.ENCODER_SINGLE_LOOP_RESOLUTION;
                    // Keeps the parameter's own units and supplies "bits" only when it has none;
                    // the multi-turn block below follows the same pattern.
                    bitsst.units = string.IsNullOrEmpty(bitsst.units) ? "bits" : bitsst.units;
                    bitsst.name = Jalvador.DrivesLib.Properties.Localizable.StrSingleTurnResolution;
                    bitsst.type = deviceParameterType_t.dptInteger;
                    AddInfo(bitsst, EncoderResolutionFormat, Jalvador.DrivesLib.Properties.Localizable.StrSingleTurnResolution);
                }

                var encoderbitsMT = driveparams.Parameters.FirstOrDefault(p => p.Index == DX5Parameters.Instance.Encoder_MultiTurn_Resolution);
                if (encoderbitsMT != null)
                {
                    var bitsmt = encoderbitsMT.Info.clone();
                    bitsmt.number = (uint)RalvaToInfoConstants.ENCODER_MULTI_LOOP_ROSOLUTION;
                    bitsmt.units = string.IsNullOrEmpty(bitsmt.units) ? "bits" : bitsmt.units;
                    bitsmt.name = Jalvador.DrivesLib.Properties.Localizable.StrMultiTurnResolution;
                    bitsmt.type = deviceParameterType_t.dptInteger;
                    AddInfo(bitsmt, EncoderResolutionFormat, Jalvador.DrivesLib.Properties.Localizable.StrMultiTurnResolution);
                }
            }
        }

        /// <summary>
        /// Info field whose raw value never changes, used for encoder counts when no readable
        /// source exists.
        /// </summary>
        class FixedInfoField : NotifyPropertyChangedBase, IInfoField
        {
            string _fixedRawValue;
            public FixedInfoField(uint id, string fixedRawValue, string displayName, IParameterValueFormatter formatter, int advancedMask)
            {
                _fixedRawValue = fixedRawValue;
                Id = id;
                DisplayName = displayName;
                Formatter = formatter;
                AdvancedMask = advancedMask;
            }

            public uint Id { get; }

            /// <summary>
            /// Formatted on every read, so the shown text depends on the formatter given at
            /// construction, which is decimal in every use here.
            /// </summary>
            public string Value { get { return Formatter.FormatValue(_fixedRawValue); } }

            public string DisplayName { get; }

            public IParameterValueFormatter Formatter { get; }

            public int AdvancedMask { get; }

            /// <summary>
            /// Left empty so a constant never joins the monitor list; ReadValue likewise ignores
            /// the context and returns the formatted constant.
            /// </summary>
            public void AddToMonitorList(IList<DriveValue> list) { }

            public string ReadValue(ICommunicationsContext context) { return Value; }
        }
    }
}

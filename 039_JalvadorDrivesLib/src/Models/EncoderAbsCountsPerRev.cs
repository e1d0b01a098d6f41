/*
 * Computes a read-only status value from the counts-per-revolution calculation, taking into
 * account the encoder type and how the absolute encoder is used. The value is a power of two taken
 * from the base result, or N/A when the encoder is treated as incremental. Reading fetches the
 * encoder type and usage from the drive before the base read, and monitoring includes both. The
 * nested value class listens to both inputs and reports Sync only when it and both inputs are in
 * sync.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Math = System.Math;
using P = Jalvador.SharedLibrary.Properties.Localizable;
using T = Jalvador.DrivesLib.Properties.Localizable;
using Xsd = Jalvador.SharedLibrary.XSD;

// ReSharper disable once CheckNamespace
namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Calculated value of MPOS (@MPOS)
    /// </summary>
    public class EncoderAbsCountsPerRev : EncoderCountsPerRevBase
    {
        /// <summary>
        /// Built once in the static constructor and passed to both the base class and the nested
        /// value.
        /// </summary>
        private static readonly Xsd.deviceParameter_t _deviceParamInfo;

        static EncoderAbsCountsPerRev()
        {
            _deviceParamInfo = new Xsd.deviceParameter_t()
            {
                number = 59,
                dataType = Xsd.paramDataType_t.Longword,
                access = Xsd.readWriteAccess_t.ReadOnly,
                type = Xsd.deviceParameterType_t.Status,
                name = @"MPOS (absolute rev)"
            };
        }

        private DriveValue _encoderType;
        private Parameter _absoluteEncoderUsage;

        public EncoderAbsCountsPerRev(Module module, DriveValue nominator, DriveValue denominator, DriveValue encoderType, Parameter absoluteEncoderUsage, IInfoField encoderResolution, IInfoField motorRevolutions)
            : base(module, nominator,  denominator, encoderResolution, motorRevolutions, _deviceParamInfo, new EncoderAbsCountsPerRevValue(nominator, denominator, encoderType, absoluteEncoderUsage, encoderResolution, motorRevolutions, _deviceParamInfo))
        {
            _encoderType = encoderType;
            _absoluteEncoderUsage = absoluteEncoderUsage;
        }

        public override void AddToMonitorList(IList<DriveValue> list)
        {
            base.AddToMonitorList(list);
            list.Add(_encoderType);
            // When the usage parameter has a Parent, the parent is monitored instead;
            // ReadParameter reads the same object.
            list.Add(_absoluteEncoderUsage.Parent ?? _absoluteEncoderUsage);
        }

        public override string ReadValue(ICommunicationsContext context)
        {
            // Both inputs are read before the base read, which leads to re-evaluation with their
            // current values.
            Module.DataLink.ReadObjectValue(_encoderType, context);
            ReadParameter(_absoluteEncoderUsage, context);
            return base.ReadValue(context);
        }

        void ReadParameter(Parameter parameter, ICommunicationsContext context)
        {
            var p = parameter.Parent ?? parameter;
            Module.DataLink.ReadObjectValue(p, context);
        }

        public override void Dispose()
        {
            _encoderType = null;
            _absoluteEncoderUsage = null;
            base.Dispose();
        }

        protected class EncoderAbsCountsPerRevValue : EncoderCountsPerRevBase.EncoderCountsPerRevValue
        {
            /// <summary>
            /// The codes are compared as display strings. For the encoder type "0" means
            /// incremental, but for the usage "0" means absolute.
            /// </summary>
            const string EncoderType_Incremental = "0";
            const string EncoderType_Absolute = "1";
            const string AbsoluteEncoderUsage_Absolute = "0";
            const string AbsoluteEncoderUsage_Incremental = "1";

            private DriveValue _encoderType;
            private DriveValue _absoluteEncoderUsage;

            public EncoderAbsCountsPerRevValue(DriveValue nominator, DriveValue denominator, DriveValue encoderType, DriveValue absoluteEncoderUsage, IInfoField encoderResolution, IInfoField motorRevolutions, Xsd.deviceParameter_t info)
                : base(nominator, denominator, encoderResolution, motorRevolutions, info)
            {
                this._encoderType = encoderType;
                this._absoluteEncoderUsage = absoluteEncoderUsage;
                // Changes to either input trigger re-evaluation; Dispose removes both handlers.
                _encoderType.Value.PropertyChanged += OnValuePropertyChanged;
                _absoluteEncoderUsage.Value.PropertyChanged += OnValuePropertyChanged;
            }


            public override void Dispose()
            {
                if (_encoderType != null)
                {
                    _encoderType.Value.PropertyChanged -= OnValuePropertyChanged;
                }
                if (_absoluteEncoderUsage != null)
                {
                    _absoluteEncoderUsage.Value.PropertyChanged -= OnValuePropertyChanged;
                }
                _encoderType = null;
                _absoluteEncoderUsage = null;
                base.Dispose();
            }

            protected override string EvaluateValue()
            {
                // Needs a non-empty resolution, a Sync state (which includes both inputs) and
                // non-zero divisors; otherwise the result is N/A.
                if (_encoderResolution != null && !string.IsNullOrEmpty(_encoderResolution.Value) && State == ValueState.Sync
                    && HasNonZeroDivisors)
                {
                    // Because && binds tighter than ||, the result is N/A for an incremental type,
                    // or for an absolute type used incrementally. For example, a base value of
                    // 4096 gives log2 12, so 1 << 20 = 1048576; 5000 gives about 12.29, truncated
                    // to 12, so the result is the same.
                    if (_encoderType?.Value.DisplayValue == EncoderType_Incremental || _encoderType?.Value.DisplayValue == EncoderType_Absolute && _absoluteEncoderUsage.Value.DisplayValue == AbsoluteEncoderUsage_Incremental)
                    {
                        return P.StrNA;
                    }
                    else
                    {
                        // work around error codes 18 & 19
                        return (1 << (32 - (int)(Math.Log((Double)EvaluateValueBase(), 2d)))).ToString();
                    }
                }
                else
                {
                    return P.StrNA;
                }
            }

            public override bool IsValid
            {
                get
                {
                    // Valid only when the base value and both inputs are valid.
                    return base.IsValid && _encoderType.Value.IsValid && _absoluteEncoderUsage.Value.IsValid;
                }
            }

            public override ValueState State
            {
                get
                {
                    // The getter combines the base state with both inputs, but the setter only
                    // sets the base state, so reading after setting can still return Unknown.
                    if (base.State != ValueState.Sync ||
                        _encoderType == null || _absoluteEncoderUsage == null ||
                        _encoderType.Value.State != ValueState.Sync ||
                        _absoluteEncoderUsage.Value.State != ValueState.Sync)
                    {
                        return ValueState.Unknown;
                    }
                    else
                    {
                        return ValueState.Sync;
                    }
                }
                set
                {
                    base.State = value;
                }
            }
        }

    }
}

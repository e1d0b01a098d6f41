/*
 * Provides the counts-per-revolution status value for a drive. It reuses the base calculation over
 * numerator, denominator, encoder resolution and motor revolutions, together with the standard
 * value object and a static read-only descriptor. It adds no inputs and no behavior of its own.
 */
using System;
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
    public class EncoderCountsPerRev : EncoderCountsPerRevBase
    {
        /// <summary>
        /// Created once in the static constructor, with a localized name, and shared by every
        /// instance and its value object.
        /// </summary>
        private static readonly Xsd.deviceParameter_t _deviceParamInfo;

        static EncoderCountsPerRev()
        {
            _deviceParamInfo = new Xsd.deviceParameter_t()
            {
                number = 58,
                dataType = Xsd.paramDataType_t.Longword,
                access = Xsd.readWriteAccess_t.ReadOnly,
                type = Xsd.deviceParameterType_t.Status,
                name = P.StrMPOS_countsPerRev_
            };
        }
        
        public EncoderCountsPerRev(Module module, DriveValue nominator, DriveValue denominator, IInfoField encoderResolution, IInfoField motorRevolutions)
            : base(module, nominator, denominator, encoderResolution, motorRevolutions, _deviceParamInfo, new EncoderCountsPerRevValue(nominator, denominator, encoderResolution, motorRevolutions, _deviceParamInfo))
        {
        }

    }
}

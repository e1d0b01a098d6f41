/*
 * Validates label-style entries by checking that the object they name exists in the module, then
 * validates their dependencies. The parameter type selects the check. Encoder and monitor entries
 * are looked up by their parsed Id and Index, and a missing object raises
 * UIBuilderValiadateionException with a localized message. Parameter entries go to the inherited
 * parameter check. Only after that check passes are dependencies validated.
 */
using System;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class LabelBuilderBase : UIBuilderForParameterBase
    {
        public LabelBuilderBase(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context, parameter)
        {
        }

        #region UIBuilderBase Impelementation

        /// <summary>
        /// Validates that the definition of the parameter matches the requirements of the module.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <exception cref="UIBuilderValiadateionException"></exception>
        public override void Validate(Module module)
        {
            // Any type not listed here, including Label, passes without a check.
            switch (Parameter.Type)
            {
                case BasicSetupParameter.ParameterType.Parameter:
                    ValidateParameter(module);
                    ValidateDependences(Parameter, module);
                    break;

                case BasicSetupParameter.ParameterType.InfoEncoder:
                    ValidateEncoderInfo(module);
                    break;

                case BasicSetupParameter.ParameterType.Monitor:
                    ValidateMonotor(module);
                    break;
            }
        }

        #endregion

        #region Local Methods

        private void ValidateEncoderInfo(Module module)
        {
            // Find encoder info by pid and index
            var pid = UInt32.Parse(this.Parameter.Id);
            var index = (uint)this.Parameter.Index;
            
            var reference = UIBuilderEncoderHelper.GetEncoderInfo(pid, index, module);
            // A missing object fails the whole validation with the pid and index in the message;
            // ValidateDependences is then not reached.
            if (reference == null)
            {
                throw new UIBuilderValiadateionException(this.Parameter, string.Format(Localizable.StrMissingEncoderInformation_0_1_, pid, index));
            }

            // Dependencies are checked only once the encoder info itself is known to exist.
            ValidateDependences(Parameter, module);
        }

        private void ValidateMonotor(Module module)
        {
            // Find monitor by pid and index
            var pid = UInt32.Parse(this.Parameter.Id);
            var index = (uint)this.Parameter.Index;

            // Same pattern as ValidateEncoderInfo, looked up through the monitor helper.
            var reference = UIBuilderMonitorHelper.GetMonitor(pid, index, module);
            if (reference == null)
            {
                throw new UIBuilderValiadateionException(this.Parameter, string.Format(Localizable.StrMissingMonitorInformation_0_1_, pid, index));
            }

            ValidateDependences(Parameter, module);
        }

        #endregion
    }    
}

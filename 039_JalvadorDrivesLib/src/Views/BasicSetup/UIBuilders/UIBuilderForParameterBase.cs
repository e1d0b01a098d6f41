/*
 * Adds the setup parameter a builder renders and checks it against the module before building. The
 * parameter must exist, and then its dependencies and any tooltip dependence are checked through
 * the base's ValidateDependence.
 */
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal abstract class UIBuilderForParameterBase : UIBuilderBase
    {
        protected BasicSetupParameter Parameter { get; private set; }
        
        public UIBuilderForParameterBase(UIBuilderContext context, BasicSetupParameter parameter)
            : base(context)
        {
            Parameter = parameter;
        }

        /// <summary>
        /// Checks run in this order, and the first failure throws UIBuilderValiadateionException,
        /// so later checks never run.
        /// </summary>
        public override void Validate(Module module)
        {
            ValidateParameter(module);
            ValidateDependences(Parameter, module);
            ValidateToolTip(Parameter, module);
        }

        protected void ValidateParameter(Module module)
        {
            ValidateParameter(Parameter, module);
        }

        protected void ValidateParameter(BasicSetupParameter parameter, Module module)
        {
            if (UIBuilderParametersHelper.GetParameter(parameter.Id, parameter.Index, module) == null)
                throw new UIBuilderValiadateionException(parameter, string.Format(Localizable.StrMissingParameter_0_, parameter.Id));
        }

        /// <summary>
        /// A tooltip dependence is checked only when the tooltip has non-blank text.
        /// </summary>
        private void ValidateToolTip(BasicSetupParameter bsParameter, Module module)
        {
            if (!string.IsNullOrWhiteSpace(bsParameter.Presentation?.ToolTip?.Text) && bsParameter.Presentation.ToolTip.Dependence != null)
            {
                ValidateDependence(bsParameter.Presentation.ToolTip.Dependence, module);
            }
        }
    }
}

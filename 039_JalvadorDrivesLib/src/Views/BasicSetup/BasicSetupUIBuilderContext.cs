/*
 * Connects basic-setup configuration items to the live values of one Module. It resolves
 * parameter, monitor and encoder references to DriveValue objects, writes edited parameters back,
 * and checks that everything a configuration refers to exists. All lookups go through the static
 * helpers in UIBuilderHelpers. Parameter ids stay strings and are matched against display numbers,
 * while monitor and encoder ids are parsed to uint. Validate checks the item itself by its type,
 * then checks every dependence condition of the item and of its tooltip, throwing
 * UIBuilderValidationException at the first reference that cannot be resolved. Dispose clears the
 * module, and every later lookup then passes null to the helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary.UIBuilder;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View.UIBuilders;
using Parameter = Jalvador.DrivesLib.Models.Parameter;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    public class BasicSetupUIBuilderContext : IUIBuilderDataContext<DriveValue>, IDisposable
    {
        /// <summary>
        /// The module every lookup and write goes to; Dispose sets it to null.
        /// </summary>
        private Module _module;

        public BasicSetupUIBuilderContext(Module module)
        {
            _module = module;
        }

        public DriveValue GetItem(UISetupCondition condition)
        {
            return UIBuilderParametersHelper.GetParameter(condition.ObjectId, condition.ObjectIndex, _module);
        }

        public DriveValue GetItem(UISetupParameterBase parameter)
        {
            return UIBuilderParametersHelper.GetParameter(parameter.Id, parameter.Index, _module);
        }

        public DriveValue GetItem(UISetupParameterValue parameterValue)
        {
            // This resolves the drive parameter named by the value's ValueMap, not the value
            // entry's own Id.
            return UIBuilderParametersHelper.GetParameter(parameterValue.ValueMap.Id, parameterValue.ValueMap.Index, _module);
        }

        public DriveValue GetItem(UISetupFunctionParameter functionParameter)
        {
            // A blank ObjectIndex becomes 0. Because GetParameter treats any index of 0 or more as
            // a sub-index, this selects the child with SubIndex 0, and gives null if the parameter
            // has no children. A non-numeric index throws FormatException from int.Parse.
            return UIBuilderParametersHelper.GetParameter(functionParameter.ObjectId, string.IsNullOrWhiteSpace(functionParameter.ObjectIndex) ? 0 : int.Parse(functionParameter.ObjectIndex), _module);
        }

        public DriveValue GetMonitor(UISetupParameterBase parameter)
        {
            // Id must parse as uint. A negative Index cast to uint in the default unchecked
            // context wraps, so -1 becomes 4294967295 and matches no monitor.
            return UIBuilderMonitorHelper.GetMonitor(uint.Parse(parameter.Id), (uint)parameter.Index, _module);
        }

        public DriveValue GetMonitor(UISetupFunctionParameter functionParameter)
        {
            return UIBuilderMonitorHelper.GetMonitor(uint.Parse(functionParameter.ObjectId), string.IsNullOrWhiteSpace(functionParameter.ObjectIndex) ? 0 : uint.Parse(functionParameter.ObjectIndex), _module);
        }

        public DriveValue GetEncoder(UISetupParameterBase parameter)
        {
            return UIBuilderEncoderHelper.GetEncoderInfo(uint.Parse(parameter.Id), (uint)parameter.Index, _module);
        }

        public DriveValue GetEncoder(UISetupCondition condition)
        {
            return UIBuilderEncoderHelper.GetEncoderInfo(uint.Parse(condition.ObjectId),
                (uint)condition.ObjectIndex, _module);
        }

        public DriveValue GetEncoder(UISetupFunctionParameter functionParameter)
        {
            return UIBuilderEncoderHelper.GetEncoderInfo(uint.Parse(functionParameter.ObjectId),
                string.IsNullOrWhiteSpace(functionParameter.ObjectIndex) ? 0 : uint.Parse(functionParameter.ObjectIndex), _module);
        }

        public void WriteItems(IEnumerable<DriveValue> items)
        {
            // Only Parameter instances are written; any monitors or encoder entries in items are
            // dropped by OfType.
            UIBuilderParametersHelper.WriteParameters(_module, items.OfType<Parameter>());
        }

        public void Validate(UISetupParameter item)
        {
            // Item types other than these three skip the existence check but still get the
            // dependency and tooltip checks below.
            switch(item.Type)
            {
                case UISetupParameterBase.ParameterType.Parameter:
                    ValidateParameter(item);
                    break;
                case UISetupParameterBase.ParameterType.InfoEncoder:
                    ValidateEncoderInfo(item);
                    break;
                case UISetupParameterBase.ParameterType.Monitor:
                    ValidateMonitor(item);
                    break;
            }
            ValidateDependencies(item);
            ValidateToolTip(item);
        }

        private void ValidateEncoderInfo(UISetupParameter uiSetupParameter)
        {
            // A non-numeric Id throws FormatException here, not a UIBuilderValidationException.
            uint id = uint.Parse(uiSetupParameter.Id);
            uint idx = (uint) uiSetupParameter.Index;
            DriveValue item = UIBuilderEncoderHelper.GetEncoderInfo(id, idx, _module);
            if (item == null)
            {
                throw new UIBuilderValidationException(uiSetupParameter, 
                    string.Format(Properties.Localizable.StrMissingEncoderInformation_0_1_, id, idx));
            }
        }

        private void ValidateMonitor(UISetupParameter uiSetupParameter)
        {
            uint id = uint.Parse(uiSetupParameter.Id);
            uint idx = (uint)uiSetupParameter.Index;
            DriveValue item = UIBuilderMonitorHelper.GetMonitor(id, idx, _module);
            if (item == null)
            {
                throw new UIBuilderValidationException(uiSetupParameter,
                    string.Format(Properties.Localizable.StrMissingMonitorInformation_0_1_, id, idx));
            }
        }

        protected void ValidateParameter(UISetupParameter parameter)
        {
            // GetItem resolves by Id and Index, so an indexed parameter whose parent has no
            // matching child fails here too.
            DriveValue item = GetItem(parameter);
            if (item == null)
            {
                throw new UIBuilderValidationException(parameter, string.Format(Properties.Localizable.StrMissingParameter_0_, parameter.Id));
            }
        }

        private void ValidateToolTip(UISetupParameter bsParameter)
        {
            // A tooltip's dependence is validated only when the tooltip has non-blank text, so a
            // tooltip without text can carry an unresolvable dependence without error.
            if (!string.IsNullOrWhiteSpace(bsParameter.Presentation?.ToolTip?.Text) && bsParameter.Presentation.ToolTip.Dependence != null)
            {
                ValidateDependence(bsParameter.Presentation.ToolTip.Dependence);
            }
        }

        protected void ValidateDependencies(UISetupItem bsItem)
        {
            // A null or empty dependency list has nothing to check.
            if (bsItem.Dependencies?.Any() != true)
            {
                return;
            }
            foreach (UISetupItemDependence bsItemDependence in bsItem.Dependencies)
            {
                ValidateDependence(bsItemDependence);
            }
        }

        protected void ValidateDependence(UISetupItemDependence d)
        {
            // The helper groups the conditions, but this check still visits every condition in
            // every group.
            var conditionsList = UIBuilderConditionsHelper.GroupConditions(d.Conditions);
            foreach (var conditions in conditionsList)
            {
                foreach (UISetupCondition condition in conditions)
                {
                    // Only parameter-value conditions can be resolved against the drive; any other condition
                    // type rejects the whole configuration.
                    switch (condition.TypeOfCondition)
                    {
                        case UISetupCondition.ConditionType.ParameterValues:
                            if (GetItem(condition) == null)
                            {
                                throw new UIBuilderValidationException(condition,
                                    string.Format(Properties.Localizable.StrMissingParameterForCondition_0_1_,
                                        condition.ObjectId, condition.ObjectIndex));
                            }
                            break;
                        default:
                            throw new UIBuilderValidationException(
                                string.Format(Properties.Localizable.StrNotSupportedTypeOfCondition_0_,
                                    condition.TypeOfCondition.ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// After Dispose, this context should not be used for lookups or writes.
        /// </summary>
        public void Dispose()
        {
            _module = null;
        }
    }
}

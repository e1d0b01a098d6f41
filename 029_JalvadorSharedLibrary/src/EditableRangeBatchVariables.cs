/*
 * Adds a size limit to EditableRange. After the base checks, an ordered range holding more than
 * MaxNumberOfBatchVars values, read from SharedLib_SettingsProxy, gets an error on the property
 * just edited.
 */
using System.Runtime.CompilerServices;
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class EditableRangeBatchVariables : EditableRange
    {
        internal override void Validate([CallerMemberName] string propName = "")
        {
            base.Validate(propName);

            // Runs only for an ordered range. Old count errors are cleared from both properties
            // first, so the message sits on one property at a time. Example: From 1 and To 5 hold
            // 5 values, which adds the error when the limit is 3.
            if (RangeTo >= RangeFrom)
            {
                _notifyDataErrorHelper.ClearError(string.Format(Localizable.StrMaxBatchVariablesExceeded,
                                                        SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars), nameof(RangeFrom));
                _notifyDataErrorHelper.ClearError(string.Format(Localizable.StrMaxBatchVariablesExceeded,
                                                        SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars), nameof(RangeTo));

                if (RangeTo - RangeFrom + 1 > SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars)
                {
                    _notifyDataErrorHelper.AddError(string.Format(Localizable.StrMaxBatchVariablesExceeded,
                                                        SharedLib_SettingsProxy.Default.MaxNumberOfBatchVars), propName);

                }
            }
        }
    }
}

/*
 * Raw value for a target script that marks its receiver modified on every change and exposes its
 * single error through INotifyDataErrorInfo. It starts as null, so the base setter runs no hook or
 * validation during construction. Later edits are checked against the target found for the script.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.PlugIns.RecipeSupport
{
    public class RecipeIndexTargetValue : RawValueBase, INotifyDataErrorInfo
    {
        /// <summary>
        /// One shared args instance with a null property name, which INotifyDataErrorInfo consumers
        /// read as errors on the whole object.
        /// </summary>
        private static DataErrorsChangedEventArgs rawValue_DataErrorsChangedEventArgs = new DataErrorsChangedEventArgs(null);
        private IModified _recieverModified;
        public RecipeIndexTargetValue(IModified receiverModified) : base(null)
        {
            _recieverModified = receiverModified ?? throw new ArgumentNullException(nameof(receiverModified));
        }
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public override void ValidateValue()
        {
            // An empty script is accepted and clears any earlier error.
            if (string.IsNullOrEmpty(this.RawValue))
            {
                SetValueError(null);
                return;
            }
        
            RecipeEditorResourceDictionary.MCTarget env = RecipeEditorResourceDictionary.MCTarget.FindMCTargetFromScript(this.RawValue);
            if (env != null && env.IsScriptValid(this.RawValue))
            {
                SetValueError(null);
            }
            else
            {
                SetValueError(Localizable.StrNotRecognized);
            }
        }
        protected override void OnHasErrorChanged(RawValueBase rawValueBase, EventArgs empty)
        {
            base.OnHasErrorChanged(rawValueBase, empty);
            // Raised only from SetValueError when the error state flips, so bound controls
            // re-query GetErrors just then.
            ErrorsChanged?.Invoke(this, rawValue_DataErrorsChangedEventArgs);
        }

        protected override void OnRawValueChanged(RawValueBase sender, string oldValue, string value)
        {
            // Any real edit, including one that fails validation, flags the receiver as modified.
            _recieverModified.IsModified = true;
        }
    }
}

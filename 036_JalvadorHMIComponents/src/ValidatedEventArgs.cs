/*
 * Event data for ValidatableNode.Validated, carrying the validator that was used and the name of
 * the control that was validated.
 */
using System;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class ValidatedEventArgs : EventArgs
    {
        private IValidatorContext _validator;
        private string _contextControlName;
        public IValidatorContext Validator { get { return _validator; } }
        public string ContextControlName { get { return _contextControlName; } }
        
        public ValidatedEventArgs(IValidatorContext validator, string contextControlName)
        {
            if (validator == null)
            {
                new ArgumentNullException("validator");
            }
            _validator = validator;
            _contextControlName = contextControlName;
        }
    }
}

using System.Collections.Generic;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>CommandValidationCache is a small cache to allow nodes expression to be validated efficiently even with several occurrences of an expression.
    /// </summary>
    public struct CommandValidationCache
    {
        /// <summary>
        /// This is a mutable struct. Keep it in a non-readonly field and call it in place, because
        /// a call through a copy updates only the copy and the next call validates again.
        /// </summary>
        bool _lastUsePrint;
        bool _lastCommandValid;
        string _lastCommand, _lastContextControlName;
        int _lastControllerModificationsId;
        List<string> _lastValidationErrors;

        /// <summary>Validates in an optimized way depending on the previously validated expression given at the previous invocation of ValidateCommand</summary>
        /// <param name="validator">The validator object</param>
        /// <param name="command">The command to validate</param>
        /// <param name="contextControlName">The context control name</param>
        /// <param name="usePrint">TRUE if the expression is an argument of a PRINT command</param>
        /// <param name="error">The list of the errors detected - This value might be null.</param>
        /// <returns>TRUE if the command is validated successfully otherwise FALSE.</returns>
        public bool ValidateCommand(IValidatorContext validator, string command, string contextControlName, bool usePrint, List<string> error)
        {
            // A null validator throws here. The controller modification id is part of the cache
            // key, so any change on the controller forces a new check.
            int controllerModificationsId = validator.MC.ControllerModificationsId;
            // A default instance has no error list yet, so the first call always validates. The
            // validator object itself is not part of the key.
            if (_lastValidationErrors == null
                || usePrint != _lastUsePrint
                || controllerModificationsId != _lastControllerModificationsId
                || command != _lastCommand
                || contextControlName != _lastContextControlName)
            {
                if (_lastValidationErrors == null)
                {
                    _lastValidationErrors = new List<string>();
                }
                // The list is reused across calls, and a copy of the struct shares it with the
                // original.
                _lastValidationErrors.Clear();
                _lastCommandValid = validator.MC.IsCommandValid(validator, command, contextControlName, usePrint, _lastValidationErrors);
                _lastUsePrint = usePrint;
                _lastCommand = command;
                _lastContextControlName = contextControlName;
                _lastControllerModificationsId = controllerModificationsId;
            }
            // Errors are appended to the caller's list rather than replacing its contents, and
            // they are appended again on every cache hit.
            if (error != null && _lastValidationErrors.Count > 0)
                error.AddRange(_lastValidationErrors);
            return _lastCommandValid;
        }
    }
}

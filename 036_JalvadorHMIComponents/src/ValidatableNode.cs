/*
 * Base for validation tree nodes: it keeps the node's own error messages and exposes two events.
 * Validated fires after every ValidateAgainst run and carries the validator and the context
 * control name. ValidationEvent is raised by FireValidationEvent to request validation, and
 * ValidationEventEnabled can switch it off. Cloning gives the copy its own error list and no
 * subscribers to either event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public abstract class ValidatableNode : ValidatableBase, IPathNode
    {
        public event EventHandler<ValidatedEventArgs> Validated;

        private void RemoveAllValidatedHandlers()
        {
            if (Validated != null)
            {
                // The invocation list is copied to a list before handlers are removed one by one,
                // so the loop does not depend on the event changing underneath it.
                foreach (Delegate dlg in Validated.GetInvocationList().ToList())
                {
                    this.Validated -= (EventHandler<ValidatedEventArgs>)dlg;
                }
            }
        }

        public override bool ValidateAgainst(IValidatorContext validator, string contextControlName, SearchPath location = null, NodeValidationDelegate nvd = null)
        {
            if (_error != null)
            {
                _error.Clear();
            }

            // Errors from the previous run are cleared before the base validation fills them
            // again. Validated is raised afterwards whether validation passed or failed.
            bool allValid = base.ValidateAgainst(validator, contextControlName, location, nvd);
            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a call on null.
            EventHandler<ValidatedEventArgs> handler = Validated;
            if (handler != null)
            {
                handler(this, new ValidatedEventArgs(validator, contextControlName));
            }
            return allValid;
        }

        public override IEnumerable<string> PrivateValidationErrors
        {
            get { return _error; }
        }

        /// <summary>
        /// Appends without checking for duplicates; the list is emptied only at the start of
        /// ValidateAgainst.
        /// </summary>
        public void AddError(string errorMsg)
        {
            _error.Add(errorMsg);
        }

        #region ValidationEvent

        public event EventHandler ValidationEvent;

        private void RemoveAllValidationEventHandlers()
        {
            if (this.ValidationEvent != null)
            {
                foreach (Delegate dlg in this.ValidationEvent.GetInvocationList().ToList())
                {
                    this.ValidationEvent -= (EventHandler)dlg;
                }
            }
        }

        public bool ValidationEventEnabled
        {
            get
            {
                return _validationEventEnabled;
            }
            set
            {
                if (_validationEventEnabled != value)
                {
                    _validationEventEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Does nothing while ValidationEventEnabled is false, so a batch of property changes can
        /// be made without a validation request for each.
        /// </summary>
        public void FireValidationEvent()
        {
            if (_validationEventEnabled && ValidationEvent != null)
            {
                ValidationEvent(this, EventArgs.Empty);
            }
        }

        #endregion

        #region ICloneable<Property> Member

        /// <summary>
        /// Whatever the base copy holds in _error and the two event fields is replaced here. The
        /// clone gets its own error list and no handlers. Removing handlers from the clone does not
        /// touch the original's subscriptions, because delegates are immutable and -= only
        /// reassigns the clone's field.
        /// </summary>
        protected override object MemberwiseCloneNoEvents()
        {
            ValidatableNode that = base.MemberwiseCloneNoEvents() as ValidatableNode;
            that._error = new List<string>(_error);
            that.RemoveAllValidatedHandlers();
            that.RemoveAllValidationEventHandlers();
            return that;
        }

        #endregion

        protected List<string> _error = new List<string>();
        private bool _validationEventEnabled = true;

        #region IPathNode
        public abstract IPathNode NextPathNode(SearchPath.Node node);
        public abstract TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location);
        #endregion
    }
}

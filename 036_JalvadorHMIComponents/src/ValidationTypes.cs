/*
 * ValidatorAggregate wraps another validator context and forwards each member to it unchanged;
 * every member is virtual, so a subclass can replace selected checks and inherit the rest.
 * ValidationHost<T> ties one validatable node to a validator context and a context control name.
 * Once both a node and a validator are set, changing any of the three revalidates the node at
 * once, while ValidationEvent raised by the node leads to a validation scheduled through
 * AsyncValidationHelper. The host stays subscribed to the node's ValidationEvent while it holds
 * that node and unsubscribes on replacement or Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Runtime.CompilerServices;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    public class ValidatorAggregate : IValidatorContext
    {
        /// <summary>
        /// Receiver of every pass-through call; the constructor rejects null, so it is set from
        /// construction on.
        /// </summary>
        IValidatorContext _aggregate;

        public ValidatorAggregate(IValidatorContext aggregate)
        {
            if (aggregate == null) throw new ArgumentNullException(nameof(aggregate));
            _aggregate = aggregate;
        }

        #region Pass-through

        public virtual IMCValidator MC => _aggregate.MC;

        public virtual bool HasControl(string controlName, List<string> errorReport)
        {
            return _aggregate.HasControl(controlName, errorReport);
        }

        public virtual bool HasPanel(string panelName, List<string> error)
        {
            return _aggregate.HasPanel(panelName, error);
        }

        public virtual bool HasControlProperty(string controlName, string propertyName, bool bindableOnly, out VariableType valueType, List<string> errorReport)
        {
            return _aggregate.HasControlProperty(controlName, propertyName, bindableOnly, out valueType, errorReport);
        }

        public virtual bool HasControlVariable(string controlName, string variableName, out VariableType valueType, List<string> errorReport)
        {
            return _aggregate.HasControlVariable(controlName, variableName, out valueType, errorReport);
        }

        public virtual bool HasControlPropertyOrVariable(string controlName, string propVarName, bool bindableOnly, out VariableType valueType, out bool isVariable, List<string> errorReport)
        {
            return _aggregate.HasControlPropertyOrVariable(controlName, propVarName, bindableOnly, out valueType, out isVariable, errorReport);
        }

        /// <summary>
        /// The marker is passed through untouched; its meaning is left to the wrapped context.
        /// </summary>
        public virtual IEnumerable<Tuple<string, string, object>> EnumPropertiesOfControl(string controlName, bool bindableOnly, object marker)
        {
            return _aggregate.EnumPropertiesOfControl(controlName, bindableOnly, marker);
        }

        public virtual IEnumerable<Tuple<string, string, object>> EnumVariablesOfControl(string controlName, object marker)
        {
            return _aggregate.EnumVariablesOfControl(controlName, marker);
        }

        public virtual bool HasControlEvent(string controlName, string eventName, List<string> errorReport)
        {
            return _aggregate.HasControlEvent(controlName, eventName, errorReport);
        }

        public virtual HMIBindingMode GetAllowedBindingMode(string controlName, string propertyName)
        {
            return _aggregate.GetAllowedBindingMode(controlName, propertyName);
        }

        public virtual string GetDefaultWriteEvent(string controlName, string propertyName)
        {
            return _aggregate.GetDefaultWriteEvent(controlName, propertyName);
        }

        public virtual bool IsValueValidForControlProperty(string value, string controlName, string propertyName)
        {
            return _aggregate.IsValueValidForControlProperty(value, controlName, propertyName);
        }

        public virtual bool HasPage(string pageName)
        {
            return _aggregate.HasPage(pageName);
        }

        public virtual IEnumerable<string> PageNames => _aggregate.PageNames;

        public virtual IEnumerable<string> GetVariablesOf(string pageName, string componentName)
        {
            return _aggregate.GetVariablesOf(pageName, componentName);
        }

        public virtual FontCollection Fonts => _aggregate.Fonts;

        #endregion
    }

    /// <summary>
    /// Validator, Hosted and ContextControlName raise property-change notifications, so the host
    /// can be used as a binding source.
    /// </summary>
    public class ValidationHost<T> : NotifyPropertyChangedBase, IDisposable
        where T : ValidatableNode
    {
        IValidatorContext _validator;
        T _hosted;
        /// <summary>
        /// True while HostedValidationEvent is handling an event; an event raised again during that
        /// time is ignored.
        /// </summary>
        bool _isValidating;

        public IValidatorContext Validator
        {
            get { return _validator; }
            set
            {
                // Reference comparison; assigning the same context again neither notifies nor
                // revalidates.
                if (_validator == value) return;
                _validator = value;
                NotifyPropertyChanged();
                // SafeValidate does nothing when the node or the new context is null, so clearing
                // the validator only raises the notification.
                SafeValidate(_hosted, false);
            }
        }

        public T Hosted
        {
            get { return _hosted; }
            set
            {
                if (_hosted == value) return;
                if (_hosted != null)
                {
                    // Detach from the outgoing node so its later events no longer validate through
                    // this host.
                    _hosted.ValidationEvent -= this.HostedValidationEvent;
                }
                _hosted = value;
                if (_hosted != null)
                {
                    // Removing before adding leaves exactly one subscription even if this handler
                    // was already attached to the new node.
                    _hosted.ValidationEvent -= this.HostedValidationEvent;
                    _hosted.ValidationEvent += this.HostedValidationEvent;
                }
                NotifyPropertyChanged();
                if (_hosted != null) SafeValidate(_hosted, false);
            }
        }

        /// <summary>
        /// Validates the node that raised the event, by scheduling rather than inline; a sender
        /// that is not a ValidatableNode becomes null and nothing is validated. The finally block
        /// clears the flag even when scheduling throws.
        /// </summary>
        private void HostedValidationEvent(object sender, EventArgs args)
        {
            if (_isValidating) return;
            try
            {
                _isValidating = true;
                var @from = sender as ValidatableNode;
                SafeValidate(@from, true);
            }
            finally
            {
                _isValidating = false;
            }
        }

        private string _contextControlName;
        public string ContextControlName
        {
            get { return _contextControlName; }
            set
            {
                // String inequality compares by value, so assigning an equal name does not
                // revalidate.
                if (_contextControlName != value)
                {
                    _contextControlName = value;
                    NotifyPropertyChanged();
                    if (_hosted != null)
                    {
                        SafeValidate(_hosted, false);
                    }
                }
            }
        }

        /// <summary>
        /// Hosted is set before Validator, so the Hosted setter skips validation for lack of a
        /// context; the Validator setter then validates before the name is stored, and the final
        /// call validates with the name. The name goes straight to the field, so no change
        /// notification is raised for it.
        /// </summary>
        public ValidationHost(T hosted, IValidatorContext validator, string contextControlName)
        {
            Hosted = hosted;
            Validator = validator;
            _contextControlName = contextControlName;
            SafeValidate(_hosted, false);
        }

        /// <summary>
        /// Leaves everything null; nothing validates until both a node and a validator are assigned
        /// through the properties.
        /// </summary>
        public ValidationHost()
        {
            //for XAML binding
        }

        /// <summary>
        /// Validator is cleared through the property, which raises a change notification; no
        /// validation runs because the node is already null.
        /// </summary>
        public void Dispose()
        {
            if (_hosted != null)
            {
                _hosted.ValidationEvent -= this.HostedValidationEvent;
                _hosted = null;
            }
            Validator = null;
        }

        #region Validation management

        /// <summary>
        /// Revalidates the current node on demand; with async true the work is handed to
        /// AsyncValidationHelper instead of running inline.
        /// </summary>
        public void SafeSelfValidate(bool async = false)
        {
            SafeValidate(_hosted, async);
        }

        /// <summary>
        /// Does nothing unless both a context and a node exist. The synchronous path calls
        /// ValidateAgainst directly; the asynchronous path returns right after scheduling.
        /// </summary>
        private void SafeValidate(ValidatableNode vb, bool @async)
        {
            if (_validator != null && vb != null)
            {
                if (@async)
                {
                    AsyncValidationHelper.ScheduleValidation(vb, _validator, _contextControlName);
                    return;
                }
                vb.ValidateAgainst(_validator, _contextControlName);
            };
        }

        #endregion
    }
}

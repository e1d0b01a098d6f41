using System;
using System.Collections.Generic;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// A row of a control's custom variables as the variables editors show it: name, type, value,
    /// binding and the actions run when the value changes. The row is valid when its name and value
    /// are, and its binding and actions validate against the page.
    /// </summary>
    public class VarEntry : ValidatableNode, IBindingHolder, IHmiEventItemDescriptor
    {
        private string _name;
        private UserVariableBase.SupportedTypeInfo _typeInfo;
        private object _value;
        private PropertyDataBinding _binding;
        private EventActionList _actionList;
        private string _nameError;
        private readonly string _contextControlName;
        private readonly IValidatorInEditorContext _validator;

        public VarEntry(string name, UserVariableBase.SupportedTypeInfo typeInfo, object value, PropertyDataBinding binding, EventActionList actionList, string contextControlName, IValidatorInEditorContext validator)
        {
            _name = name;
            _typeInfo = typeInfo;
            _value = value ?? typeInfo?.DefaultValue;
            _binding = binding;
            _actionList = actionList;
            _contextControlName = contextControlName;
            _validator = validator;
            Revalidate();
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged();
                    Revalidate();
                }
            }
        }

        public UserVariableBase.SupportedTypeInfo TypeInfo
        {
            get { return _typeInfo; }
            set
            {
                if (_typeInfo != value)
                {
                    _typeInfo = value;
                    NotifyPropertyChanged();
                    Revalidate();
                }
            }
        }

        public object Value
        {
            get { return _value; }
            set
            {
                if (!Equals(_value, value))
                {
                    _value = value;
                    NotifyPropertyChanged();
                    Revalidate();
                }
            }
        }

        public virtual PropertyDataBinding Binding
        {
            get { return _binding; }
            set
            {
                if ((object)_binding != (object)value)
                {
                    _binding = value;
                    NotifyPropertyChanged();
                    Revalidate();
                }
            }
        }

        public EventActionList ActionList
        {
            get { return _actionList; }
            set
            {
                if ((object)_actionList != (object)value)
                {
                    _actionList = value;
                    NotifyPropertyChanged();
                    Revalidate();
                }
            }
        }

        /// <summary>
        /// The error of the name, set by the list that knows the other names (null: none).
        /// </summary>
        public string NameError => _nameError;

        public bool HasErrorInName => _nameError != null;

        /// <summary>
        /// The value does not fit the type.
        /// </summary>
        public bool HasErrorInValue => _typeInfo == null || (_value != null && !_typeInfo.Type.IsInstanceOfType(_value) && !CanConvert(_value, _typeInfo.Type));

        public void SetErrorInName(string error)
        {
            if (_nameError != error)
            {
                _nameError = error;
                NotifyPropertyChanged(nameof(NameError));
                NotifyPropertyChanged(nameof(HasErrorInName));
                Revalidate();
            }
        }

        private static bool CanConvert(object value, Type type)
        {
            try
            {
                Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Revalidate()
        {
            NotifyPropertyChanged(nameof(HasErrorInValue));
            bool valid = !HasErrorInName && !HasErrorInValue;
            if (valid && _validator != null)
                valid = ValidateAgainst(_validator, _contextControlName);
            IsValid = valid;
        }

        #region Binding and actions (the editors' descriptors)

        public bool IsBound => _binding != null;

        public bool IsBindable => true;

        public PropertyDataBinding GetBindingCopy()
        {
            return _binding != null ? _binding.Clone() : new PropertyDataBinding(null, HMIBindingMode.ReadWrite, HMIBindingMode.ReadWrite, null, 0);
        }

        public bool HasSingleInstance => true;

        public bool HasActions => _actionList != null && _actionList.Actions.Count > 0;

        public EventActionList GetActionListCopy()
        {
            return _actionList != null ? (EventActionList)_actionList.Clone() : new EventActionList();
        }

        public IValidatorInEditorContext Validator => _validator;

        /// <summary>
        /// The variable as the editors show it: its control and name.
        /// </summary>
        public string DisplayName => string.IsNullOrEmpty(_contextControlName) ? _name : _contextControlName + "." + _name;

        public string ContentName => _contextControlName;

        #endregion

        #region ValidatableNode

        public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
        {
            return !HasErrorInName && !HasErrorInValue && !string.IsNullOrWhiteSpace(_name);
        }

        public override IPathNode NextPathNode(SearchPath.Node node)
        {
            switch (node.NodeName)
            {
                case SearchPath.nBinding:
                    return _binding;
                case SearchPath.nActions:
                    return _actionList;
            }
            return null;
        }

        public override TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
        {
            if (_binding != null && handler(_binding, location) == TraverseResult.Stop)
                return TraverseResult.Stop;
            if (_actionList != null && handler(_actionList, location) == TraverseResult.Stop)
                return TraverseResult.Stop;
            return TraverseResult.Continue;
        }

        #endregion
    }
}

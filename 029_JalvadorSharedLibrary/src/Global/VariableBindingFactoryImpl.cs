/*
 * Generic binding factory that stores every setting and behaviour delegate handed to its
 * constructor and returns them through the VariableBindingFactory overrides. Null delegates fall
 * back to permissive or empty defaults: no creator yields no binding, no type filter accepts every
 * type, and no inline printer prints an empty string. VariableBindingFactorySMImpl reuses it for
 * shared-memory bindings; that variant always supports arrays and matches variables by binding
 * class and auto flag rather than by profile.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingFactoryImpl : VariableBindingFactory
    {
        /// <summary>
        /// Only _isUserCreatable can change after construction, through SetUserCreatable. Priority
        /// defaults to 0 and isAuto to false.
        /// </summary>
        public VariableBindingFactoryImpl(Func<string, GlobalDataManager, VariableBinding> creator,
                                          ResourceKey imageKey,
                                          string title,
                                          string profileName,
                                          string inlineName,
                                          Func<VariableBinding, string, string> inlinePrint,
                                          BindingType bindingType,
                                          BindingClass bindingClass,
                                          RoutedCommand command,
                                          KeyBinding keyBinding,
                                          string profileFeatureName,
                                          bool isUserEditable,
                                          bool isUserCreatable,
                                          Func<TypeDefinition, bool> supportsType,
                                          bool supportsArrays,
                                          int priority = 0,
                                          bool isAuto = false)
        {
            _creator = creator;
            _imageKey = imageKey;
            _title = title;
            _profileName = profileName;
            _inlineName = inlineName;
            _inlinePrint = inlinePrint;
            _bindingType = bindingType;
            _bindingClass = bindingClass;
            _command = command;
            _keyBinding = keyBinding;
            _profileFeatureName = profileFeatureName;
            _isUserEditable = isUserEditable;
            _isUserCreatable = isUserCreatable;
            _priority = priority;
            _supportsType = supportsType;
            _supportsArrays = supportsArrays;
            _isAuto = isAuto;
        }

        public override int Priority => _priority;

        public override bool IsAuto => _isAuto;

        public override bool IsSharedMemory => false;

        public override VariableBinding CreateBinding(string name, GlobalDataManager manager)
        {
            // Without a creator the factory cannot build bindings and returns null; subclasses
            // such as the IO factory override this method instead.
            if (_creator == null)
                return null;
            return _creator(name, manager);
        }

        public override bool IsSupportedBy(ISupportedBy supportedBy)
        {
            // A null feature source imposes no restriction, so the factory counts as supported.
            if (supportedBy == null)
                return true;
            // Otherwise the source decides, using the profile feature name given at construction.
            return supportedBy.IsSupportedBy(_profileFeatureName);
        }

        public override bool SupportsType(TypeDefinition typeDefinition)
        {
            // No type filter means every type definition is accepted.
            if (_supportsType == null)
                return true;
            return _supportsType(typeDefinition);
        }

        public override bool SupportsArrays => _supportsArrays;

        public override bool IsUserEditable => _isUserEditable;

        public override bool IsUserCreatable => _isUserCreatable;

        /// <summary>
        /// The only setter in this class; it changes what IsUserCreatable reports from then on.
        /// </summary>
        public void SetUserCreatable(bool isUserCreatable) => _isUserCreatable = isUserCreatable;

        public override ResourceKey ImageKey => _imageKey;

        public override string Title => _title;

        public override string ProfileName => _profileName;

        public override string InlineNamePattern => _inlineName;

        public override string InlineText(VariableBinding binding, string dataType)
        {
            // Without a printer, every binding gets empty inline text.
            if (_inlinePrint == null)
                return string.Empty;
            return _inlinePrint(binding, dataType);
        }

        public override BindingType VariableBindingType => _bindingType;

        public override BindingClass VariableBindingClass => _bindingClass;

        public override RoutedCommand Command => _command;

        public override KeyBinding KeyBinding => _keyBinding;

        /// <summary>
        /// Filters the type table through SupportsType and returns the names of the accepted types.
        /// Because the table is a SortedDictionary, the names come out in key order. An empty table
        /// gives an empty list, and a null filter returns every key.
        /// </summary>
        public override IEnumerable<string> GetSupportedTypes(SortedDictionary<string, TypeDefinition> types)
        {
            var supportedTypes = new List<string>();
            foreach (var entry in types)
            {
                if (SupportsType(entry.Value))
                    supportedTypes.Add(entry.Key);
            }

            return supportedTypes;
        }

        /// <summary>
        /// Optional delegates; each may be null, and the member that uses it then falls back to its
        /// default.
        /// </summary>
        private Func<string, GlobalDataManager, VariableBinding> _creator;
        private Func<TypeDefinition, bool> _supportsType;
        private Func<VariableBinding, string, string> _inlinePrint;
        private ResourceKey _imageKey;
        private string _title;
        private string _profileName;
        private string _inlineName;
        private BindingType _bindingType;
        private BindingClass _bindingClass;
        private RoutedCommand _command;
        private KeyBinding _keyBinding;
        private string _profileFeatureName;
        private bool _isUserEditable;
        private bool _isUserCreatable;
        private int _priority;
        private bool _isAuto;
        private bool _supportsArrays;
    }

    /// <summary>
    /// Shared-memory variant that always supports arrays and reports IsSharedMemory as true.
    /// </summary>
    public class VariableBindingFactorySMImpl : VariableBindingFactoryImpl
    {
        /// <summary>
        /// Takes the same parameters as the base except supportsArrays, which is always passed as
        /// true.
        /// </summary>
        public VariableBindingFactorySMImpl(Func<string, GlobalDataManager, VariableBinding> creator,
                                            ResourceKey imageKey,
                                            string title,
                                            string profileName,
                                            string inlineName,
                                            Func<VariableBinding, string, string> inlinePrint,
                                            BindingType bindingType,
                                            BindingClass bindingClass,
                                            RoutedCommand command,
                                            KeyBinding keyBinding,
                                            string profileFeatureName,
                                            bool isUserEditable,
                                            bool isUserCreatable,
                                            Func<TypeDefinition, bool> supportsType,
                                            int priority = 0,
                                            bool isAuto = false)
          : base(
                creator,
                imageKey,
                title,
                profileName,
                inlineName,
                inlinePrint,
                bindingType,
                bindingClass,
                command,
                keyBinding,
                profileFeatureName,
                isUserEditable,
                isUserCreatable,
                supportsType,
                true,
                priority,
                isAuto)
        {
        }

        public override bool IsSharedMemory => true;

        public override bool MatchBinding(IBindingTarget variable, bool isAutoBinding)
        {
            // A variable matches when it is non-null, its current binding has the same binding
            // class as this factory, and this factory's IsAuto equals isAutoBinding; profile names
            // are not compared. For example, an auto factory never matches a request made with
            // isAutoBinding false.
            return variable != null && variable.Binding.VariableBindingClass == VariableBindingClass && IsAuto == isAutoBinding;
        }
    }
}

/*
 * Stores every trait of a binding type as a constructor argument, so each static factory in
 * VariableBindingFactory is one instance with its own arguments. Bindings are built by the creator
 * delegate, which receives the target project. Whether a controller supports the type is decided
 * through the profile feature name. Only the editable flag and the accessors are exposed; nothing
 * is computed beyond creation and the support test.
 */
using System;
using System.Windows.Input;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingFactoryImpl : VariableBindingFactory
    {
        private Func<IProject, VariableBinding> _creator;
        private Uri _image;
        private string _title;
        private string _profileName;
        private BindingType _bindingType;
        private BindingClass _bindingClass;
        private RoutedCommand _command;
        private KeyBinding _keyBinding;
        private string _profileFeatureName;
        private bool _isUserEditable;

        public VariableBindingFactoryImpl(Func<IProject, VariableBinding> creator, Uri image, string title, string profileName,
            BindingType bindingType, BindingClass bindingClass, RoutedCommand command, KeyBinding keyBinding, string profileFeatureName, bool isUserEditable)
        {
            _creator = creator;
            _image = image;
            _title = title;
            _profileName = profileName;
            _bindingType = bindingType;
            _bindingClass = bindingClass;
            _command = command;
            _keyBinding = keyBinding;
            _profileFeatureName = profileFeatureName;
            _isUserEditable = isUserEditable;
        }
        #region VariableBindingFactory overrides
        public override VariableBinding CreateBinding(IProject project)
        {
            // If no creator was supplied, the result is null. VariableBindingFactoryIO passes null
            // but overrides this method, so its bindings are still built.
            if (_creator != null)
                return _creator(project);
            return null;
        }

        public override bool IsSupportedBy(IController controller)
        {
            // With no controller known, every type counts as supported, so
            // GetKnownBindingTypes(null) lists every IO, VR, VR_BIT, TABLE and GLOBAL factory.
            return controller == null || SupportedFunctionBlocksFilter.SupportsIECProfile(controller, _profileFeatureName);
        }

        public override bool IsUserEditable { get { return _isUserEditable; } }

        public override Uri Image { get { return _image; } }
        public override string Title { get { return _title; } }
        public override string ProfileName { get { return _profileName; } }
        public override BindingType VariableBindingType { get { return _bindingType; } }
        public override BindingClass VariableBindingClass { get { return _bindingClass; } }

        public override RoutedCommand Command { get { return _command; } }
        public override KeyBinding KeyBinding { get { return _keyBinding; } }
        #endregion
    }
}

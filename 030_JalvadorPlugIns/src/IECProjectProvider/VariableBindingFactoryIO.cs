/*
 * Specializes the table-driven factory for IO points. Each instance writes profile name "IO" and
 * binding class IO, and the instances differ by IO mode. To match a variable, the base
 * profile-name check runs first, then the MODE value is read from the embedded profile. Bindings
 * it creates carry this mode and start without an index.
 */
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;
using System;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingFactoryIO : VariableBindingFactoryImpl
    {
        private VariableBindingIO.IOModeID _mode = VariableBindingIO.IOModeID.Unknown;

        /// <summary>
        /// The creator is null because CreateBinding is overridden below.
        /// </summary>
        public VariableBindingFactoryIO(VariableBindingIO.IOModeID mode, BindingType bindingType, Uri image, string title,
            System.Windows.Input.RoutedCommand command, System.Windows.Input.KeyBinding keyBinding, string profileFeatureName)
            : base(null, image, title, "IO", bindingType, BindingClass.IO, command, keyBinding, profileFeatureName, true)
        {
            _mode = mode;
        }

        public override bool MatchBinding(ProjectItemVar variable)
        {
            if (!base.MatchBinding(variable))
            {
                return false;
            }
            try
            {
                if (string.IsNullOrWhiteSpace(variable.EmbeddedProfile))
                {
                    // With no embedded profile, only the digital-input mode claims a bare IO
                    // variable.
                    return _mode == VariableBindingIO.IOModeID.DigitalInput; // default, for example DI's are unbound at start up.
                }
                return VariableBinding.ParseProfileValue(variable.EmbeddedProfile, "MODE") == (int)_mode;
            }
            catch (Exception)
            {
                // A missing MODE token or an unparsable number ends here, so the variable matches
                // no IO mode.
                return false;
            }
        }

        public override VariableBinding CreateBinding(IProject project)
        {
            return new VariableBindingIO(this, _mode) { Index = VariableBinding.InvalidPointIndex };
        }
    }
}

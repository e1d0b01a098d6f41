/*
 * Factory for I/O point bindings, with one instance per I/O mode. It passes fixed IO settings to
 * the base factory, decides whether a stored profile belongs to its mode, and creates
 * VariableBindingIO objects for that mode. Matching reads the MODE value that
 * VariableBindingIO.ApplyTo writes into the profile properties.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingFactoryIO : VariableBindingFactoryImpl
    {
        /// <summary>
        /// The mode this factory stands for; it decides both which profiles match and the mode of
        /// the bindings it creates.
        /// </summary>
        private VariableBindingIO.IOModeID _mode = VariableBindingIO.IOModeID.Unknown;
        /// <summary>
        /// Passes a null creator because CreateBinding is overridden here. The profile name is
        /// fixed to IO, and the factory is user editable, user creatable and supports arrays.
        /// </summary>
        public VariableBindingFactoryIO(
            VariableBindingIO.IOModeID mode,
            BindingType bindingType,
            string inlineName,
            Func<VariableBinding, string, string> inlinePrint,
            ResourceKey imageKey,
            string title,
            RoutedCommand command,
            KeyBinding keyBinding,
            string profileFeatureName,
            Func<TypeDefinition, bool> supportsType)
          : base(null,
                imageKey,
                title,
                "IO",
                inlineName,
                inlinePrint,
                bindingType,
                BindingClass.IO,
                command,
                keyBinding,
                profileFeatureName,
                true,
                true,
                supportsType,
                true)
        {
            _mode = mode;
        }

        public override bool IsSharedMemory => false;

        public override bool MatchBinding(IBindingTarget variable, bool isAutoBonding)
        {
            return MatchBinding(variable.ProfileName, variable.EmbeddedProfile, isAutoBonding);
        }

        public override bool MatchBinding(string profileName, string profileProperties, bool isAutoBonding)
        {
            if (!base.MatchBinding(profileName, profileProperties, isAutoBonding))
                return false;

            try
            {
                // A profile with no properties counts as digital input, so only the DigitalInput
                // factory claims it.
                if (string.IsNullOrWhiteSpace(profileProperties))
                    return (_mode == VariableBindingIO.IOModeID.DigitalInput);
                // For example MODE=2 matches only the AnalogInput factory, since AnalogInput is 2.
                var mode = VariableBinding.ParseProfileValue(profileProperties, "MODE");
                return mode == (int)_mode;
            }
            catch (Exception)
            {
            }

            // An exception while parsing means no match.
            return false;
        }

        public override VariableBinding CreateBinding(string profileName, GlobalDataManager manager)
        {
            // Starts with Index -1, the same value LoadFrom uses when no point is given.
            return new VariableBindingIO(this, _mode) { Index = -1 };
        }
    }
}

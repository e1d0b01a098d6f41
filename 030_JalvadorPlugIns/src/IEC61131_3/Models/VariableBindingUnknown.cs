/*
 * Keeps a binding whose profile name is not recognised, storing the name and the raw profile text
 * unchanged so ApplyTo can write them back as they were. It is always complete, and the checker
 * always reports it as an unknown binding type.
 */
#region Namespaces

using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class VariableBindingUnknown : VariableBinding
    {
        private
        string
            _profileName = null;

        private
        string
            _profile = null;

        public
        string
            EmbeddedProfileName
        {
            get { return (_profileName); }
        }

        public
        string
            EmbeddedProfile
        {
            get { return (_profile); }
        }

        public
            VariableBindingUnknown(string profileName)
            : base(VariableBindingFactory.Unknown)
        {
            _profileName = profileName;
        }

        public
        override
        void
            LoadFrom(string profile)
        {
            // The text is stored whole and never parsed, so Index stays at the sentinel.
            _profile = profile;
        }

        public
        override
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            return var.ApplyBinding(this, _profileName, _profile);
        }

        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitUnknown(this);
        }

        public
        override
        VariableBinding
            Clone(IProject project)
        {
            // The factory creates the new object under the factory's own profile name. The
            // embedded name and text are then copied over, so the clone writes back the same
            // values.
            var unknown = Factory.CreateBinding(ProfileName, project) as VariableBindingUnknown;
            unknown._profile = EmbeddedProfile;
            unknown._profileName = EmbeddedProfileName;

            return unknown;
        }

        public
        override
        string
            ToString()
        {
            return string.Format("{0}({1})", ProfileName, EmbeddedProfile);
        }

        public
        override
        bool
            IsComplete
        {
            get { return (true); }
        }
    }
}

/*
 * Holds a binding whose profile has no dedicated class. It keeps the profile name and raw profile
 * text as given and writes them back unchanged, so the data survives loading and saving.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingUnknown : VariableBinding
    {
        public string EmbeddedProfileName => _profileName;

        public string EmbeddedProfile => _profile;

        /// <summary>
        /// The stored name is the given profileName.
        /// </summary>
        public VariableBindingUnknown(VariableBindingFactory factory, string profileName)
          : base(factory)
        {
            _profileName = profileName;
        }

        public override void LoadFrom(string profile)
        {
            // The whole profile string is stored as is, without parsing.
            _profile = profile;
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            var ret = var.ClearBinding(true);
            var.ApplyProfile(this, _profileName, _profile, false);
            return ret;
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitUnknown(this);
        }

        public override VariableBinding Clone(GlobalDataManager manager)
        {
            // A fresh binding from the same factory gets the stored name and text copied onto it.
            var var = Factory.CreateBinding(ProfileName, manager) as VariableBindingUnknown;
            var._profile = EmbeddedProfile;
            var._profileName = EmbeddedProfileName;
            return var;
        }

        public override string ToGlobalData()
        {
            // Shows the raw profile text inside the brackets.
            return string.Format("{0}({1})", ProfileName.ToUpper(), EmbeddedProfile);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", ProfileName, EmbeddedProfile);
        }

        public override string ToString(bool localized)
        {
            return ToString();
        }

        /// <summary>
        /// Always complete, since nothing here can be unset.
        /// </summary>
        public override bool IsComplete => true;

        private string _profileName;
        private string _profile;
    }
}

/*
 * Preserves a binding that no other kind recognises by keeping the variable's profile name and
 * profile text unchanged. LoadFrom captures both strings, and ApplyTo writes them back as they
 * are, so the binding's data survives a load-and-apply round trip. The binding always counts as
 * complete.
 */
using Jalvador.CommunicationsLibrary.IEC61131;
using Jalvador.PlugIns.IECProjectProvider.Commands;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Collections;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public class VariableBindingUnknown : VariableBinding
	{
		private string _profileName;
		private string _profile;

		public string EmbeddedProfileName
		{
			get { return _profileName; }
		}

		public string EmbeddedProfile
		{
			get { return _profile; }
		}

		public VariableBindingUnknown() : base(VariableBindingFactory.FactoryUnknown) { ;}

		public override void LoadFrom(ProjectItemVar var)
		{
			// A null variable stores empty strings for both values.
			_profileName = var != null ? var.ProfileName : string.Empty;
			_profile = var != null ?  var.EmbeddedProfile : string.Empty;
		}

		public override VariableBinding ApplyTo(ProjectItemVar var)
		{
			return var.ApplyBinding(this, _profileName, _profile);

		}

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitUnknown(this);
		}

		/// <summary>
		/// The copy is made through the same factory and receives both stored strings, so it writes
		/// back an identical profile.
		/// </summary>
		public override VariableBinding Clone(IProject project)
		{
			VariableBindingUnknown v = Factory.CreateBinding(project) as VariableBindingUnknown;
			v._profile = EmbeddedProfile;
			v._profileName = EmbeddedProfileName;
			return v;
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", ProfileName, EmbeddedProfile);
		}

		public override bool IsComplete
		{
			get
			{
				return true;
			}
		}
	}
}

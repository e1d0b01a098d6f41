/*
 * Represents the absence of a binding as a single shared, stateless instance. Loading ignores the
 * variable, applying writes an empty profile name and profile, the instance always counts as
 * complete, and it displays as an empty string.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
	public class VariableBindingNone : VariableBinding
	{
        private static VariableBindingNone _instance = new VariableBindingNone();
		private VariableBindingNone() : base(VariableBindingFactory.FactoryNone) {}

        public static VariableBindingNone Instance
        {
            get
            {
                return _instance;
            }
        }

		public override void LoadFrom(IEC61331.ProjectItemVar var) {}

		public override VariableBinding ApplyTo(IEC61331.ProjectItemVar var)
		{
			return var.ApplyBinding(this, string.Empty, string.Empty);
		}

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitNone(this);
		}

		/// <summary>
		/// Returns the shared instance itself, since there are no fields to copy.
		/// </summary>
		public override VariableBinding Clone(SharedLibrary.IProject project)
		{
			return this;
		}

		public override string ToString()
		{
			return string.Empty;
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

/*
 * Binding to a numbered VR entry, formatted as NAME(index). It writes its index into the profile
 * when applied and is the base of the bit-level VR binding.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingVR : VariableBinding
    {
        public VariableBindingVR(VariableBindingFactory factory)
          : base(factory)
        {
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitVR(this);
        }

        public override string ToGlobalData()
        {
            return string.Format("{0}({1})", ProfileName.ToUpper(), IsComplete ? Index.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString()
        {
            return string.Format("{0}({1})", ProfileName, IsComplete ? Index.ToString() : Properties.Localizable.StrNotSet);
        }

        public override string ToString(bool localized)
        {
            return ToString();
        }

        public override int CompareTo(object obj)
        {
            // The base order decides first. On a tie with a bit-level VR binding, this one is
            // compared as if it were bit 0, so it sorts before any higher bit and equal to bit 0.
            var rc = base.CompareTo(obj);
            if (rc != 0)
                return rc;

            var part = obj as VariableBindingVRBit;
            if (part != null)
                return 0.CompareTo(part.BitIndex);

            return 0;
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            var previousBinding = var.ClearBinding(true);

            string properties = string.Empty;
            // Auto or incomplete bindings store empty properties; otherwise the profile gets e.g.
            // VERS=1 INDEX=8.
            if (IsComplete && !IsAuto)
                properties = string.Format("VERS=1 INDEX={0}", Index);

            var.ApplyProfile(this, ProfileName, properties, false);
            return previousBinding;
        }
    }
}

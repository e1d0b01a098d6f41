/*
 * Binding to an indexed table entry, formatted as NAME(index). It is also the base of the
 * bit-level table binding.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingTable : VariableBinding
    {
        public VariableBindingTable(VariableBindingFactory factory)
          : base(factory)
        {
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitTable(this);
        }

        public override string ToGlobalData()
        {
            // Shows the upper-cased profile name with the index, or with the localized not-set
            // text when incomplete.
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

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            // Clears the variable's current binding first and hands it back to the caller.
            var ret = var.ClearBinding(true);

            string properties = string.Empty;
            // Only a complete, non-auto binding records INDEX, e.g. VERS=1 INDEX=12.
            if (IsComplete && !IsAuto)
                properties = string.Format("VERS=1 INDEX={0}", Index);

            var.ApplyProfile(this, ProfileName, properties, false);
            return ret;
        }
    }
}

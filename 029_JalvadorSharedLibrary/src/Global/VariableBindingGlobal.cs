/*
 * Binding to a numbered global data slot. It formats as NAME(index) and writes its index into the
 * variable's profile when applied.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingGlobal : VariableBinding
    {
        public VariableBindingGlobal(VariableBindingFactory factory, GlobalDataManager globalData)
          : base(factory)
        {
            // Takes the manager's next free global index, or 0 when no manager is given.
            Index = globalData?.NextFreeGlobalIndex ?? 0;
        }

        public VariableBindingGlobal(VariableBindingFactory factory, int offset)
          : base(factory)
        {
            Index = offset;
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitGlobal(this);
        }

        public override string ToGlobalData()
        {
            // Upper-cases the profile name: a profile name Abc with Index 7 gives ABC(7). An
            // incomplete binding shows the localized not-set text instead of the index.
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
            // The variable's old binding is cleared first and returned to the caller.
            var ret = var.ClearBinding(true);

            string properties = string.Empty;
            // Auto or incomplete bindings store empty properties, so no index is fixed in the
            // profile.
            if (IsComplete && !IsAuto)
                properties = string.Format("VERS=1 INDEX={0}", Index);

            var.ApplyProfile(this, ProfileName, properties, false);
            return ret;
        }
    }
}

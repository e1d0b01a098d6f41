/*
 * Shared empty binding that stands for no binding. There is one instance; it is always complete,
 * empty in every text form, and applying it only clears the variable's existing binding.
 */
namespace Jalvador.SharedLibrary.Global
{
    public class VariableBindingNone : VariableBinding
    {
        /// <summary>
        /// The constructor is private, so Instance is the only object; it uses the factory's None
        /// entry.
        /// </summary>
        private VariableBindingNone()
          : base(VariableBindingFactory.None)
        {
        }

        public static VariableBindingNone Instance => _instance;

        /// <summary>
        /// There is nothing to load, so the profile text is ignored.
        /// </summary>
        public override void LoadFrom(string profile)
        {
        }

        public override VariableBinding ApplyTo(IBindingTarget var)
        {
            return var.ClearBinding(true);
        }

        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitNone(this);
        }

        public override VariableBinding Clone(GlobalDataManager manager)
        {
            // Cloning hands back the same shared instance.
            return this;
        }

        public override string ToGlobalData()
        {
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Empty;
        }

        public override string ToString(bool localized)
        {
            return ToString();
        }

        public override bool IsComplete => true;

        private static VariableBindingNone _instance = new VariableBindingNone();
    }
}

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Binding for shared memory table variables.
    /// </summary>
    public class SMBindingTable : SMBindingBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">The factory that creates this instance.</param>
        public SMBindingTable(VariableBindingFactory factory) : base(factory, BindingClass.Table)
        {
        }
        /// <summary>
        /// Visitor pattern accept method.
        /// </summary>
        /// <param name="visitor">The visitor that accepts visit.</param>
        public override void Accept(IVariableBindingVisitor visitor)
        {
            // Dispatch goes to VisitTableSM instead of VisitTable, so the shared-memory variant
            // gets its own checks.
            visitor.VisitTableSM(this);
        }
    }
}

namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Represents the global data binding for shared memory variables. Global variable indexes are always
    /// hardcoded (e.g G(1002) or @G(1002)). This class can be used as base for project global variables
    /// bindings.
    /// </summary>
    public class SMBindingGlobal : SMBindingBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">The factory that creates this instance.</param>
        /// <param name="globalData">The global data manager that holds this instance.</param>
        public SMBindingGlobal(VariableBindingFactory factory, GlobalDataManager globalData) : base(factory, BindingClass.Global) 
        {
            // this object should have a -1 so all saved metheod and project variables properly save and load 
            // Globally bound variable, as some controllers (Ubuntu) do not make a call to the global.var data during the 
            // saved files data file update.
            Index = -1; 
        }
        /// <summary>
        /// Visitor pattern accept method.
        /// </summary>
        /// <param name="visitor">The visitor that accepts visit.</param>
        public override void Accept(IVariableBindingVisitor visitor)
        {
            // Dispatch goes to VisitGlobalSM, so checks can tell shared-memory global bindings
            // apart from VariableBindingGlobal.
            visitor.VisitGlobalSM(this);
        }
    }
}

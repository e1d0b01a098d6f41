namespace Jalvador.SharedLibrary.Global
{
    /// <summary>
    /// Represents the shared memory variable binding for VR variable. This object can still
    /// have automatic binding.
    /// </summary>
    public class SMBindingVR : SMBindingBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="factory">The factory that creates this instance.</param>
        public SMBindingVR(VariableBindingFactory factory) : base(factory, BindingClass.VR) 
        { 
        }
        /// <summary>
        /// Visitor pattern accept method.
        /// </summary>
        /// <param name="visitor">The visitor that accepts visit.</param>
        public override void Accept(IVariableBindingVisitor visitor)
        {
            // Dispatch goes to VisitVRSM instead of VisitVR.
            visitor.VisitVRSM(this);
        }
    }
}

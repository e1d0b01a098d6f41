// This is the Variable Bindings for global variables
#region NameSpaces

using System;
using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Properties;

#endregion

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// The variable binding global class.
    /// </summary>
    public class VariableBindingGlobal : VariableBinding
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VariableBindingGlobal"/> class.
        /// </summary>
        /// <param name="project"> The Project. </param>
        public
        VariableBindingGlobal(IProject project)
            : base(VariableBindingFactory.Global)
        {
            // provide locate Index to be safe
            var manager = GlobalVariablesManager.ManagerForProject(project);

            // Takes the next free global index from the project's manager, so a new global binding
            // starts out complete.
            this.Index = manager.NextFreeGlobalIndex;
        }

        /// <summary>
        /// Accept the variable binding visitor.
        /// </summary>
        /// <param name="visitor"> Visitor. </param>
        public
        override
        void
            Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitGlobal(this);
        }

        /// <summary>
        /// Return a string representation of the binding.
        /// </summary>
        /// <returns> String rep. </returns>
        public
        override
        string
            ToString()
        {
            return string.Format("{0}({1})", this.ProfileName, this.IsComplete ? this.Index.ToString() : Localizable.StrNotSet);
        }

        /// <summary>
        /// Applies the binding to the variable.
        /// </summary>
        /// <param name="var"> The var. </param>
        /// <returns> updated binding. </returns>
        public
        override
        VariableBinding
            ApplyTo(IBindingTarget var)
        {
            return base.ApplyTo(var);
        }

    }
}

/*
 * A binding to a global slot of the project. Its constructor takes the next free index from the
 * project's GlobalVariablesManager, and visitors receive it through VisitGlobal.
 */
using System;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    public class VariableBindingGlobal : VariableBinding
    {
        public VariableBindingGlobal(IProject project)
            : base(VariableBindingFactory.FactoryGlobal)
        {
            GlobalVariablesManager manager = GlobalVariablesManager.ManagerForProject(project);
            // Clone also runs this constructor through FactoryGlobal, then overwrites the drawn
            // index with the source's index.
            Index = manager.NextFreeGlobalIndex;
        }

        #region VariableBinding overrides
        public override void Accept(IVariableBindingVisitor visitor)
        {
            visitor.VisitGlobal(this);
        }

        public override string ToString()
        {
            // For example, an index of 5 yields "GLOBAL(5)".
            return string.Format("{0}({1})", ProfileName, IsComplete ? Index.ToString() : Localizable.StrNotSet);
        }

        public override VariableBinding ApplyTo(ProjectItemVar var)
        {
            return base.ApplyTo(var);
        }
        #endregion
    }
}

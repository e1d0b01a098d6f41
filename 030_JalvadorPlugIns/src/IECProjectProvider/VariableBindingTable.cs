/*
 * Binds a variable through the TABLE factory by index. Loading, applying and cloning are inherited
 * from VariableBinding; this class adds only visitor dispatch and a display of the profile name
 * with the index, or the not-set text.
 */
using Jalvador.CommunicationsLibrary.IEC61131;
using Jalvador.PlugIns.IECProjectProvider.Commands;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Collections;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.IECProjectProvider
{
	public class VariableBindingTable : VariableBinding
	{
		public VariableBindingTable() : base(VariableBindingFactory.FactoryTABLE) { ; }

		public override void Accept(IVariableBindingVisitor visitor)
		{
			visitor.VisitTable(this);
		}

		public override string ToString()
		{
			return string.Format("{0}({1})", ProfileName, IsComplete ? Index.ToString() : Localizable.StrNotSet);
		}
	}
}

/*
 * A visitor with one method per concrete binding class, with separate methods for the SM variants
 * of table, VR and global bindings.
 */
namespace Jalvador.SharedLibrary.Global
{
	public interface IVariableBindingVisitor
	{
		void VisitNone(VariableBindingNone vb);
		void VisitIO(VariableBindingIO io);
		void VisitTable(VariableBindingTable t);
		void VisitTableSM(SMBindingTable t);
		void VisitVR(VariableBindingVR vr);
		void VisitVRSM(SMBindingVR vr);
		void VisitVRBit(VariableBindingVRBit vr);
		void VisitGlobal(VariableBindingGlobal global);
		void VisitGlobalSM(SMBindingGlobal global);
		void VisitTableBit(VariableBindingTableBit vr);
		void VisitUnknown(VariableBindingUnknown u);
	}
}

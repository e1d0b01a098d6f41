/*
 * Declares shared enumerations for variable bindings, sorting, breakpoint events and runtime
 * connection state. It also declares two contracts: one for factories that create and drive
 * editing elements for a CellContentControl, and a visitor with one Visit method per variable
 * binding class.
 */
using System.Windows;


namespace Jalvador.PlugIns.IECProjectProvider
{
    public enum BindingType
    {
        None,
        AnalogIO,
        DigitalIO,
        Table,
        VR,
		VR_BIT,
        Global,
        Unknown
    }

    /// <summary>
    /// A coarser grouping than BindingType: the analog and digital IO kinds fall under IO here, and
    /// VR and VR_BIT both fall under VR.
    /// </summary>
    public enum BindingClass
    {
        None,
        Table,
        VR,
        IO,
        Global,
        Unknown
    }

    public enum SortDirection
    {
        None,
        Ascending,
        Descending
    }

    public enum BreakpointEvent
    {
        Add,
        Remove,
        Enable,
        Hit
    }

    public enum OState
    {
        Disconnected,
        Connecting,
        NoApp,
        CommErr,
        Unknown,
        Run,
        OtherApp,
        BadVersion,
        Stop,
        Step,
        NoProject
    }

    public interface ICellContentControlFactoryBase
    {
        object CreateEditingElement(Style editingElementStyle, CellContentControl control);
        /// <summary>
        /// BeginEdit, EndEdit and IsEditing each take the object returned by CreateEditingElement.
        /// </summary>
        void BeginEdit(object editingElement);
        void EndEdit(object editingElement, bool commit);
        bool IsEditing(object editingElement);
    }

    public interface IVariableBindingVisitor
    {
        void VisitNone(VariableBindingNone vb);
        void VisitIO(VariableBindingIO io);
        void VisitTable(VariableBindingTable t);
        void VisitVR(VariableBindingVR vr);
        void VisitVRBit(VariableBindingVRBit vr);
        void VisitGlobal(VariableBindingGlobal global);
        void VisitUnknown(VariableBindingUnknown u);
    }
}

using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit written as a sequential function chart (SFC). Its steps and transitions
    /// carry code of their own (the second-level items), which the SFC editor keeps in the chart.
    /// </summary>
    public class IECObjectPOU_SFC : IECObjectPOU
    {
        /// <summary>
        /// The pieces of code a step or transition of the chart holds.
        /// </summary>
        public enum Level2Item
        {
            L2I_INVALID = -1,
            L2I_STEP_DEFAULT,
            L2I_STEP_N,
            L2I_STEP_NOTES,
            L2I_STEP_P0,
            L2I_STEP_P1,
            L2I_TRAN_CODE,
            L2I_TRAN_NOTES,
        }

        public IECObjectPOU_SFC(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// A chart is never an action, so no parent is given.
        /// </summary>
        public IECObjectPOU_SFC(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden)
            : base(project, name, desc, (uint)DBConstants.LD_SFC, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, null)
        {
        }

        /// <summary>
        /// Library projects and task projects use different descriptors for the same unit kind.
        /// </summary>
        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorSFC : TaskDescriptor.DescriptorSFC;
        }
    }
}

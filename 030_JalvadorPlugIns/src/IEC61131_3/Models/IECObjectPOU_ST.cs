using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit written in structured text (ST).
    /// </summary>
    public class IECObjectPOU_ST : IECObjectPOU
    {
        public IECObjectPOU_ST(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// The unit is created in the database with the ST language code; a UDFB gets kind 16,
        /// any other unit kind 1.
        /// </summary>
        public IECObjectPOU_ST(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, name, desc, (uint)DBConstants.LD_ST, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, parent)
        {
        }

        /// <summary>
        /// Library projects and task projects use different descriptors for the same unit kind.
        /// </summary>
        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorST : TaskDescriptor.DescriptorST;
        }

    }
}

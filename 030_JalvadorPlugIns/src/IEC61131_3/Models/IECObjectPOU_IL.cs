using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit written in instruction list (IL).
    /// </summary>
    public class IECObjectPOU_IL : IECObjectPOU
    {
        public IECObjectPOU_IL(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// The unit is created in the database with the IL language code; a UDFB gets kind 16,
        /// any other unit kind 1.
        /// </summary>
        public IECObjectPOU_IL(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, name, desc, (uint)DBConstants.LD_IL, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, parent)
        {
        }

        /// <summary>
        /// Library projects and task projects use different descriptors for the same unit kind.
        /// </summary>
        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorIL : TaskDescriptor.DescriptorIL;
        }

    }
}

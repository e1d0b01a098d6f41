using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A program unit written in function block diagram (FBD).
    /// </summary>
    public class IECObjectPOU_FBD : IECObjectPOU
    {
        public IECObjectPOU_FBD(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        /// <summary>
        /// The unit is created in the database with the FBD language code; a UDFB gets kind 16,
        /// any other unit kind 1.
        /// </summary>
        public IECObjectPOU_FBD(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, name, desc, (uint)DBConstants.LD_FBD, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, parent)
        {
        }

        /// <summary>
        /// Library projects and task projects use different descriptors for the same unit kind.
        /// </summary>
        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorFBD : TaskDescriptor.DescriptorFBD;
        }

    }
}

/*
 * Defines a POU of the FFLD kind. A newly created one starts with a fixed default network text,
 * and its descriptor comes from the library or the task set depending on whether its container is
 * a library.
 */
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.Views;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectPOU_FFLD : IECObjectPOU
    {
        private const string DEFAULT_TEXT =
            "#info=FFL\r\nNetwork:N=1,Z=1,I=0,S=1,C=-1,D=0,T=\r\nLab:\r\nPragma:\r\nEnd_Network";

        public IECObjectPOU_FFLD(IECContainer project, uint itemID)
            : base(project, itemID)
        {
        }

        public IECObjectPOU_FFLD(IECContainer project, string name, string desc, bool isUDFB, bool isSubProgram, VirtualFolder folder, bool isHidden, IECObjectPOU parent)
            : base(project, name, desc, 1024, (uint)(isUDFB ? 16 : 1), isSubProgram, folder, isHidden, parent)
        {
            // Gives a new POU a single empty network in place of blank text.
            Text = DEFAULT_TEXT;
        }

        internal override IItemDescriptorBase InternalGetDescriptor()
        {
            return Container.IsLibrary ? (IItemDescriptorBase)LibraryDescriptor.DescriptorFFLD : TaskDescriptor.DescriptorFFLD;
        }

    }
}

/*
 * Bundles a native build-context pointer with a parent U2C_Context so that creator can turn each
 * native U2N_TypeInfo pointer into a managed U2C_TypeInfo through U2C_TypeInfo.Create.
 */
using System.Runtime.InteropServices;

namespace Jalvador.U2C
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct TypeInfoFactory
    {
        public unsafe U2C_DynBuildContext* _buildContext;
        public U2C_Context _parent;

        public unsafe TypeInfoFactory(U2C_DynBuildContext* buildContext, U2C_Context parent)
        {
            _buildContext = buildContext; _parent = parent;
        }

        public unsafe U2C_TypeInfo creator(jalvador.U2N.U2N_TypeInfo* tn)
        {
            return  U2C_TypeInfo.Create(_parent, tn, _buildContext);
        }

    }
}

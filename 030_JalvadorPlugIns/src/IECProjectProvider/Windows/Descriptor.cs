/*
 * Declares a callback that validates a descriptor and returns a string result.
 */
using Jalvador.PlugIns.IECProjectProvider.IEC61331;


namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public delegate string ValidateDescriptorCallback( IECDescriptor data );
}

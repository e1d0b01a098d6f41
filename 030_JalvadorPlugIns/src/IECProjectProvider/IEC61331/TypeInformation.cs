/*
 * Enumerates build entry severities and the kinds of child entries in detailed type information.
 */
namespace Jalvador.PlugIns.IECProjectProvider.IEC61331
{
    public enum IECBuildEntryType
    {
        Error,
        Warning,
        Message
    }

    public enum DetailedTypeInfoChild
    {
        Input,
        Output,
        Private,
        Bit
    }
}

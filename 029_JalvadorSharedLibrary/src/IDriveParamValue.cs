using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Indicates that driver parameter value is being used.
    /// </summary>
    /// <remarks>
    /// Non value producing objects (such as names) are derived from this but not from IDriveParamValue
    /// </remarks>
    public interface IDriveParamValueInfo
    {
        /// <summary>
        /// Schema definition of the parameter.
        /// </summary>
        Jalvador.SharedLibrary.XSD.deviceParameter_t Info { get;}
    }

    /// <summary>
    /// Indicates whether inheriting object represents value type
    /// </summary>
    /// <remarks>
    /// Non value producing objects (such as names) are derived from IDriveParamInfo but not from this
    /// </remarks>
    public interface IDriveParamValue : IDriveParamValueInfo
    {
        /// <summary>
        /// True when the value equals the schema default.
        /// </summary>
        bool IsValueDefault { get; }
    }
}


/*
 * Lists the kinds of encryption a project setting can take.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Unspecified comes first, so it is the default zero value.
    /// </summary>
    public enum ProjectEncryptionType { Unspecified, Controller, Oem, User };
}

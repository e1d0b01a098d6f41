/*
 * Severity levels for encryption groups, numbered None 0, Warning 1, Error 2.
 */
namespace Jalvador.SharedLibrary
{
    public enum EncryptionGroupSeverity
    {
        None,
        Warning,
        Error
    }
}

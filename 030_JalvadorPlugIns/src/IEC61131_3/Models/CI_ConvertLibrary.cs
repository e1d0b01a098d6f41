/*
 * Compatibility issue for a library of the legacy type, which may be skipped; resolving it calls
 * the library's RemoveLibraryAttributesUpdateUsers, and its errors-list entry is a warning that
 * the legacy type lacks debugging support.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes the issue of conversion of old libraries(with *.iec extension) to new debuggable libraries (with *.library extension).
    /// </summary>
    internal class CI_ConvertLibrary : CompatibilityIssue
    {
        ContainerLibrary _lib;

        public CI_ConvertLibrary(ContainerLibrary lib)
        {
            _lib = lib;
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get { return Localizable.StrLegacyLibraryType; }
        }

        public override string ResolveAction
        {
            get { return Localizable.StrLibraryWillBeConvertedToADebuggableLibraryType_; }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            // Warning with no position (-1 for line, line base and column), named after the
            // library and tied to the library itself rather than to the container passed in.
            return new BuildEntry(CompileCheckEntryType.Warning, Localizable.StrLegacyLibraryTypeDoesNotSupportDebugging, _lib.DisplayName, -1, -1, -1, _lib) ;
        }

        public override void Resolve()
        {
            _lib.RemoveLibraryAttributesUpdateUsers();
        }
    }
}

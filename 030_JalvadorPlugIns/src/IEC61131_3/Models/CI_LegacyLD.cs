/*
 * Compatibility issue for a program still in the old ladder format, found by name in its
 * container; it may be skipped, appears as a program-targeted warning, and resolving it converts
 * the program to FFLD.
 */
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes programs written in the old ladder format, which need conversion to the new ladder format.
    /// </summary>
    internal class CI_LegacyLD : CompatibilityIssue
    {
        string _programName;
        IECContainer _container;

        public CI_LegacyLD(string programName, IECContainer container)
        {
            _programName = programName;
            _container = container;
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get { return string.Format(Localizable.StrProgram_0_HasBeenWrittenInOldLadderFormatAndNeedsToBeConvertedToNewLadderFormat_, _programName); }
        }

        public override string ResolveAction
        {
            get { return Localizable.StrConvertToNewLadderFormat_; }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            // Warning with line -1, line base 0 and column 0, using the container captured at
            // construction rather than the argument.
            return new BuildEntry(CompileCheckEntryType.Warning, Description, _programName, -1, 0, 0, _container) { ElementTarget = CodeElement.Target.Program };
        }

        public override void Resolve()
        {
            // A missing program leaves nothing to do, and any exception from the lookup or
            // conversion is swallowed, so Resolve never throws.
            try
            {
                IECObjectPOU program = _container.FindProgram(_programName);
                if (program != null)
                    program.ConvertTo(POULanguage.FFLD);
            }
            catch { }
        }
    }
}

/*
 * Reports an IEC object with an invalid name as a compatibility issue that can be omitted. The
 * object's display name is formatted into the description. The issue becomes an error build entry
 * aimed at a program of that name, and it is resolved by asking the object to rename itself.
 */
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models.CompatibilityIssues
{
    public class CI_InvalidName : CompatibilityIssue
    {
        private readonly IECObject _iecObject;

        public CI_InvalidName(IECObject iecObject)
        {
            _iecObject = iecObject;
        }

        public override bool CanBeOmitted
        {
            get
            {
                return true;
            }
        }

        public override string Description
        {
            get
            {
                return string.Format(Localizable.StrName_0_IsInvalid_,_iecObject.DisplayName);
            }
        }

        public override string ResolveAction
        {
            get
            {
                return Localizable.StrRenameWindowWillBeLaunched_;
            }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return new BuildEntry(CompileCheckEntryType.Error, Description,
                _iecObject.DisplayName, -1, -1, -1, project)
            {
                ElementTarget = CodeElement.Target.Program,
                ProgramName = _iecObject.DisplayName
            };
        }

        public override void Resolve()
        {
            // Objects with ItemID 0 are left untouched, so resolving them does nothing.
            if (_iecObject.ItemID != 0)
            {
                _iecObject.Rename(null);
            }
        }
    }
}

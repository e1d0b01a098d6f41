/*
 * Compatibility issue listing duplicated system type names; it may be skipped, has no resolve
 * action, adds no errors-list entry, and resolving it changes nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// Describes duplicated system types.
    /// </summary>
    internal class CI_DuplicatedSystemTypes : CompatibilityIssue
    {
        private IEnumerable<string> _duplicatedTypes;

        internal CI_DuplicatedSystemTypes(IEnumerable<string> duplicatedTypes)
        {
            _duplicatedTypes = duplicatedTypes;

            // The text is built once here from the names joined with ", ", e.g. {"A","B"} gives
            // "A, B"; later changes to the sequence do not alter it.
            Description = string.Format(Localizable.CI_DuplicatedSystemTypes_0, string.Join(", ", duplicatedTypes));
        }

        public override bool CanBeOmitted
        {
            get { return true; }
        }

        public override string Description
        {
            get;
        }

        public override string ResolveAction
        {
            get { return string.Empty; }
        }

        public override BuildEntry CreateBuildEntry(IECContainer project)
        {
            return null;
        }

        public override void Resolve()
        {
        }
    }
}

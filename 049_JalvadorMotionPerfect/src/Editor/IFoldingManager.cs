/*
 * Declares the editor's folding operations: reading and applying collapsed sections, recomputing
 * them, and collapsing or expanding all at once.
 */
namespace Jalvador.MotionPerfect.Editor
{
    using System.Collections.Generic;
    using Jalvador.SharedLibrary.TextEditing;

    public interface IFoldingManager
    {
        IEnumerable<CollapsedSection> CollapsedSections { get; }

        void CollapseSections(IEnumerable<CollapsedSection> sections);

        void UpdateSections();

        void CollapseAllSections();

        void ExpandAllSections();
    }

}

/*
 * Library program type derived from the BASIC library type. Its static constructor adds it to the
 * root container group's drag-and-drop mappings, and its instance constructor passes everything to
 * the base.
 */
using Jalvador.BaseLib;
using Pelrorix.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Real-Time BASIC Library
    /// </summary>
    public class Program_Real_Time_BASIC_Library : Program_BASIC_Library
    {
        static Program_Real_Time_BASIC_Library()
        {
            DragDropManager.AddDragDropMapping(DragDropManager.RootContainerGroupType, typeof(Program_Real_Time_BASIC_Library));
        }

        public Program_Real_Time_BASIC_Library(IProject p, FixedSuffixItemDescriptor descriptor, string name)
            : base(p, descriptor, name)
        {}
    }
}

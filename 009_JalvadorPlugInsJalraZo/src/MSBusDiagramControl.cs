using System.Windows.Documents;
using System.Windows;

namespace Jalvador.PlugIns.JalraZo
{
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Implementation of <see cref="DiagramControl"/> for an MSBus based module.
    /// </summary>
    internal class MSBusDiagramControl : DiagramControl
    {
        public MSBusDiagramControl()
        {
            // MSBus modules have no axis index, so the diagram hides that row.
            SetHideAxisIndexRow(this, true);
        }

        /// <summary>
        /// Every view gets the MSBus wiring adorner, which for now keeps the base wiring behaviour.
        /// </summary>
        protected override Adorner CreateAdorner(UIElement view)
        {
            return new MyWiringAdorner(this, view);
        }

        /// <summary>
        /// Implementation of <see cref="DiagramWiringAdorner"/> for <see cref="MSBusDiagramControl"/>.
        /// </summary>
        private class MyWiringAdorner : DiagramWiringAdorner
        {
            public MyWiringAdorner(MSBusDiagramControl module, UIElement view)
                : base(module, view)
            { }
        }
    }
}

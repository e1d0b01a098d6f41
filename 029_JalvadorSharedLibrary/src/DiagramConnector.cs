using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class DiagramConnector
    {
        /// <summary>
        /// Module which owns the connector.
        /// </summary>
        public IDiagramModuleView ModuleView { get; private set; }

        /// <summary>
        /// Name of the connector.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Index to identify the connector results in nested collection on specific diagram module.
        /// Value is based on module visual layout type.
        /// </summary>
        public Int32 Index { get; set; }

        /// <summary>
        /// Visible offset from base module dimension.
        /// Used to visually draw a connector.
        /// </summary>
        public Point Offset { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DiagramConnector(IDiagramModuleView moduleView, String name, Int32 index, Point offset)
        {
            // Only moduleView is required. Name may be null.
            if (moduleView == null)
            {
                throw new ArgumentNullException("module");
            }
            ModuleView = moduleView;
            Name = name;
            Offset = offset;
            Index = index;
        }
    }
}

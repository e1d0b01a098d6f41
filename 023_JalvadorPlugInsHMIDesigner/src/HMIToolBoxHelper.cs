using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.PlugIns.HMIDesigner.ComponentLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ToolBox;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The page editor's toolbox: the categories of the component libraries and where the user's
    /// arrangement of them is kept.
    /// </summary>
    public static class HMIToolBoxHelper
    {
        /// <summary>
        /// The tools a design of the given client version offers: the categories of every loaded
        /// component library.
        /// </summary>
        public static ToolboxTools GetToolboxContentFor(Version compatibility)
        {
            var categories = new ObservableCollectionEx<ToolBoxCategory>(
                HMIComponentLibrary.ComponentLibraries.SelectMany(library => library.Categories).Cast<ToolBoxCategory>());
            return new ToolboxTools(compatibility, categories);
        }

        /// <summary>
        /// A set of toolbox categories for one client version.
        /// </summary>
        public class ToolboxTools
        {
            public ToolboxTools(Version compatibility, ObservableCollectionEx<ToolBoxCategory> categories)
            {
                Compatibility = compatibility;
                Categories = categories;
            }

            public Version Compatibility { get; private set; }

            public ObservableCollectionEx<ToolBoxCategory> Categories { get; private set; }
        }

        /// <summary>
        /// The toolbox arrangement of the page editor, kept in the designer's settings.
        /// </summary>
        public class HMIToolBoxConfigNew : ToolBoxContentControlEx.ToolBoxContentConfig
        {
            public HMIToolBoxConfigNew()
                : base("HMI")
            {
            }

            public override string ConfigString
            {
                get { return Properties.Settings.Default.ToolBoxConfig; }
                set { Properties.Settings.Default.ToolBoxConfig = value; }
            }

            protected override void CommitChanges()
            {
                Properties.Settings.Default.Save();
            }
        }
    }
}

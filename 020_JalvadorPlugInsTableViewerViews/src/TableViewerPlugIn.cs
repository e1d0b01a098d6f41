namespace Jalvador.PlugIns.TableViewer.Views
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Documents;
    using Jalvador.BaseLib;
    using Jalvador.SharedLibrary;
    using SharedLocalizable = Jalvador.SharedLibrary.Properties.Localizable;

    /// <summary>
    /// What the host's plug-in scan finds in this assembly: the TABLE/VR viewers' plug-in.
    /// </summary>
    public class TableViewerPlugInInfo : PlugInInfoBase
    {
        public TableViewerPlugInInfo() : base(SharedLocalizable.ResourceManager, "TitleTableViewer", "TitleVRViewer", () => Singleton<TableViewerPlugIn>.Instance)
        { }

        public override IEnumerable<Block> Acknowledgements { get { return null; } }
    }

    /// <summary>
    /// Registers the viewers' dictionary and the list and grid viewer factories, for TABLE and for VR.
    /// </summary>
    public class TableViewerPlugIn : PlugInBase
    {
        public TableViewerPlugIn()
            : base(new ResourceDictionary[] { TableViewerResourceDictionary.Instance },
                   TableViewerControl.FactoryTable, TableViewerControl.FactoryVR,
                   TableViewer2DGridControl.FactoryTABLE, TableViewer2DGridControl.FactoryVR)
        { }
    }
}

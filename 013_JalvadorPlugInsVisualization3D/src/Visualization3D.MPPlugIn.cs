using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Markup;

using SharpDX;

using Jalvador.SharedLibrary;
using Jalvador.PlugIns.Visualization3D.Properties;

namespace Jalvador.PlugIns.Visualization3D {
  /// <summary>
  /// Built-in plug-ins are constructed using quasi-static constructors. This convention is
  /// used to ensure that the PlugInBase instance is constructed early enough to be used by
  /// MP during its initialization.
  /// </summary>
  internal static class Visualization3DPlugIn {
    /// <summary>
    /// Registers the theme dictionaries of this plug-in and of Lib3D, and both factories, at static
    /// construction time.
    /// </summary>
    static PlugInBase _instance = new PlugInBase(
      new ResourceDictionary[] { Themes.Theme.Instance, Jalvador.Lib3D.Themes.Theme.Instance },
      new IFactoryBase[] { Visualization3DToolControl.Factory, Visualization3DFactory.Instance });
    public static PlugInBase Instance { get { return _instance; } }

    /// <summary>The class instance for registering help files.</summary>
    class Visualization3DFactory : FactoryBase {
      /// <summary>
      /// Adds and removes the help file. OnRegister and OnUnregister must use the identical key
      /// "Vizualization3D".
      /// </summary>
      static FactoryBase _instance = new Visualization3DFactory();
      private Visualization3DFactory() { }
      public static IFactoryBase Instance { get { return _instance; } }

      protected override void OnRegister() {
        var app = MPSingletons.App;   // Don't want to use the global resource dictionary if using an SDK API documenter

        HelpRegistry.Instance.RegisterHelpFile("Vizualization3D", 0,
          SharedLibrary.Help.DisplayHelp.LocateHelpFile(typeof(Visualization3DPlugIn), "3DVisualizer.chm"), 
          new string[] { "tpl" });
      }

      protected override void OnUnregister() {
        var app = MPSingletons.App;   // Don't want to use the global resource dictionary if using an SDK API documenter
        HelpRegistry.Instance.UnregisterHelpFile("Vizualization3D");
      }
    }
  }

  /// <summary>
  /// Extend <see cref="PlugInInfoBase"/> to provide information about this plug-in as well as
  /// information about plug-ins that this plug-in depends upon.
  /// </summary>
  internal class Visualization3DPlugInInfo : PlugInInfoBase {
    /// <summary>
    /// Supplies the localised name and description keys, the plug-in instance through a delegate,
    /// the settings page type and the settings.
    /// </summary>
    public Visualization3DPlugInInfo() : base(Localizable.ResourceManager, nameof(Localizable.FriendlyName),
      nameof(Localizable.DescriptionID), () => Visualization3DPlugIn.Instance, typeof(PageSettingsVisualization3D), Settings.Default) { }

    public override IEnumerable<Block> Acknowledgements => GetAcknowledgementsFromResources(Visualization3DResourceDictionary.Instance);

    public override IEnumerable<AssemblyInfo> DependantAssemblies => s_dependantAssemblies;
    /// <summary>
    /// SharpDX is identified by one of its types and listed as a third-party dependency.
    /// </summary>
    static AssemblyInfo[] s_dependantAssemblies = new AssemblyInfo[]{
      new AssemblyInfo(typeof(SharpDXException), isThirdParty: true),
    };
  }
}

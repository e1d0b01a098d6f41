/*
 * Connects the ladder editor to the host as a plug-in. The info class gives its base a resource
 * manager, two resource keys and a lambda that returns the shared JalvadorLadderEditorPlugIn. The
 * plug-in gives its base this package's theme and one factory. That factory installs a component
 * under the key "App.LadderEditor" when registered and uninstalls it when unregistered, and each
 * time the component is built it yields a new FFLDEditor.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using Jalvador.LadderEditorCore.Interfaces;
using Jalvador.PlugIns.LadderEditor;
using Jalvador.PlugIns.LadderEditor.Themes;
using Jalvador.PlugIns.LadderEditor.UI;
using Jalvador.PlugIns.LadderEditor.Properties;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.LadderEditor
{
  public class JalvadorLadderEditorPlugInInfo : PlugInInfoBase
  {
    public JalvadorLadderEditorPlugInInfo() : base(Resources.ResourceManager, "FriendlyName", "DescriptionID", () => Singleton<JalvadorLadderEditorPlugIn>.Instance)
    { }

    public override System.Collections.Generic.IEnumerable<Block> Acknowledgements { get { return null; } }
  }

  public class JalvadorLadderEditorPlugIn : PlugInBase
  {
    public JalvadorLadderEditorPlugIn() : base(new[] { Theme.Instance }, new IFactoryBase[] { Singleton<LadderEditorFactory>.Instance })
    { } 
  }

  internal class LadderEditorFactory : FactoryBase
  {
    /// <summary>
    /// Set once in the constructor, so OnRegister and OnUnregister pass the very same delegate
    /// object.
    /// </summary>
    private Func<ILadderEditor> _creator;

    static private ILadderEditor CreateLadderEditor()
    {
      return new FFLDEditor();
    }

    public LadderEditorFactory()
    {
      _creator = CreateLadderEditor;
    }

    protected override void OnRegister()
    {
      MPSingletons.App.InstallComponent("App.LadderEditor", _creator, _creator);
    }

    protected override void OnUnregister()
    {
      MPSingletons.App.UninstallComponent("App.LadderEditor", _creator);
    }
  }
}

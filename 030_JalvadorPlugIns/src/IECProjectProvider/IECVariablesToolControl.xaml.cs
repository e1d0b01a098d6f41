/*
 * Hosts a variables editor as a dockable tool whose project follows the active document. A nested
 * tool class subscribes to the main window's ActiveDocumentChanged on wake-up and unsubscribes on
 * hibernate. On hibernate it also clears the editor's project. Each document change runs
 * SetContextFromActiveEditor, which takes the project from an active K5EditorControl and passes it
 * to SetContext. The editor's column layout is saved and restored through the tool's non-user XML
 * settings.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;


namespace Jalvador.PlugIns.IECProjectProvider
{
  /// <summary>
  /// Interaction logic for VariablesEditor.xaml
  /// </summary>
  public partial class IECVariablesToolControl : System.Windows.Controls.UserControl, IToolControl
  {
    #region Static tool factory

    /// <summary>
    /// Ties the control's event subscription and editor binding to the tool's hibernate and wake-up
    /// cycle, and adds the editor's column layout to the tool's XML content.
    /// </summary>
    private class MyTool : Tool<IECVariablesToolControl>
    {
      internal MyTool(IECVariablesToolControl control)
        : base(control, _factory)
      {
      }
      protected override void OnHibernate()
      {
        base.MainWindow.ActiveDocumentChanged -= _control.ActiveDocumentChangedHandler;
        // Clearing the project releases the editor's binding while the tool sleeps; wake-up
        // rebinds it from the active document.
        _control.__Editor.Project = null;
        base.OnHibernate();
      }
      protected override void OnWakeUp()
      {
        base.MainWindow.ActiveDocumentChanged += _control.ActiveDocumentChangedHandler;
        // Binds at once, because ActiveDocumentChanged does not fire for a document that is
        // already active at wake-up.
        _control.SetContextFromActiveEditor();

        base.OnWakeUp();
      }
      protected override bool ToXml(System.Xml.Linq.XElement xeContent, bool userSettings)
      {
        var saved = base.ToXml(xeContent, userSettings);
        // Column properties go only into non-user settings, and writing them marks the content as
        // saved even when the base wrote nothing.
        if (!userSettings)
        {
          _control.__Editor.StoreColumnProps(xeContent);
          saved = true;
        }
        return saved;
      }
      protected override void FromXML(System.Xml.Linq.XElement xeToolContent, bool userSettings)
      {
        base.FromXML(xeToolContent, userSettings);
        if (!userSettings)
        {
          // Mirrors ToXml: column properties are restored only from non-user settings.
          _control.__Editor.RestoreColumnProps(xeToolContent);
        }
      }


    }

    /// <summary>
    /// Default placement is floating, with a left docking hint and a manual size of 200 by 500.
    /// </summary>
    private static ToolPositionSettings _defaultPosition =
      new ToolPositionSettings(isFloating: true, dockHint: DockHint.Left, fsize: SizeToContent.Manual) { fwidth = 200, fheight = 500 };

    private static ToolFactory<IECVariablesToolControl> _factory = new ToolFactory<IECVariablesToolControl>(_defaultPosition);

    public static ToolFactory Factory
    {
      get { return _factory; }
    }

    #endregion

    private MyTool _tool;

    // The tool object manages the control's lifetime and its persisted settings.
    public ITool Tool
    {
      get { return _tool; }
    }

    /// <summary>Element that receives the focus when the tool is activated.</summary>
    public System.Windows.IInputElement DefaultFocusedElement
    {
      get { return __Editor.__tree; }
    }

    public IECVariablesToolControl()
    {
      _tool = new MyTool(this);
      InitializeComponent();
      Tool.Title = Properties.Localizable.TitleVariables;

      // __Editor exists only after InitializeComponent, so it is handed the tool here.
      __Editor.Tool = this.Tool;
    }

    public void IECCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
    {
      SetContextFromActiveEditor();
    }

    public void ActiveDocumentChangedHandler(object sender, System.EventArgs e)
    {
      SetContextFromActiveEditor();
    }

    internal void Select(ProjectItemVar v)
    {
      if ((v != null) && (__Editor != null))
      {
        __Editor.SelectedVariable = v;  // set selection in control to highlight
      }
    }

    internal void SetContext(IECProject context)
    {
      // A protected project is treated the same as no project at all.
      if ((context != null) && (context.IsProtected))
      {
        // If a project is protected, don't bind to it. This ensures also that
        // the current bind will not be released.
        context = null;
      }
      // A null context leaves the editor bound to the project it already shows, so switching to a
      // non-IEC document or to a protected project keeps the previous variables visible.
      if (context != null)  // don't destroy bind when switching from a project to a non-project doc 
      {
        __Editor.Project = context;
      }
    }

    internal void SetContextFromActiveEditor()
    {
      IMainWindow mw = Tool.MainWindow;
      IECProject prj = null;
      IDocumentContainer dc = mw == null ? null : mw.ActiveDocument;
      // Only K5EditorControl documents yield a project; any other active document, a missing main
      // window or an editor without a context gives null and leaves the current binding unchanged.
      if ((dc != null) && (dc.Content is K5EditorControl))
      {
        IECItem ie = null;

        if ((dc.Content as K5EditorControl).Control != null)
        {
          ie = (dc.Content as K5EditorControl).Control.Context;
        }


        if (ie != null)
        {
          prj = ie.IECProject;
        }
      }

      SetContext(prj);
    }
  }
}

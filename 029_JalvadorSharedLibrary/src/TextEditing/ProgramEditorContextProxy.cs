/*
 * Implements IProgramEditorContext by passing calls on to a wrapped parent context. Subclasses
 * supply InternalID and override the virtual members they want to change. Several members are not
 * virtual, so a subclass cannot change them: CreateProgramSectionEditHelper, Editor, ParentID,
 * IsInComment, both drag handlers and Snippets. CreateProgramSectionEditHelper is the only member
 * that does its own work instead of forwarding. Disposing the proxy also disposes the parent, so
 * the proxy owns the context it wraps.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
  using System.Windows;

  using ICSharpCode.AvalonEdit.Document;
  using Jalvador.SharedLibrary.Properties;

  public abstract class ProgramEditorContextProxy : IProgramEditorContext
  {
    /// <summary>
    /// Holds the parent program editor context that is being proxied.
    /// </summary>
    protected IProgramEditorContext _parentContext;

    #region IProgramEditorContext implementation
    /// <summary>
    /// Gets the identifier
    /// </summary>
    public abstract string InternalID { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgramEditorContextProxy" /> class.
    /// </summary>
    /// <param name="parentContext">The program editor context that is being proxied.</param>
    public ProgramEditorContextProxy(IProgramEditorContext parentContext)
      : base()
    {
      // Rejecting null here lets every forwarding member use _parentContext without a null check.
      if (parentContext == null)
      {
        throw new ArgumentNullException("parentContext");
      }

      _parentContext = parentContext;
    }

    /// <summary>
    /// An override that does not call the base method leaves the parent context undisposed.
    /// </summary>
    public virtual void Dispose()
    {
      _parentContext.Dispose();
    }

    public virtual void ParseLine(DocumentLine dl)
    {
      _parentContext.ParseLine(dl);
    }

    public virtual void CheckLineForUnexpectedSymbols(DocumentLine dl)
    {
      _parentContext.CheckLineForUnexpectedSymbols(dl);
    }

    public virtual void ParseDocument(bool checkForUnexpectedSymbols)
    {
      _parentContext.ParseDocument(checkForUnexpectedSymbols);
    }

    /// <summary>
    /// Builds a helper on the main window for the program shown in the parent's editor. The program
    /// type is fixed to Trans and the access mode to OpenCreate, whatever the parent context would
    /// do.
    /// </summary>
    public IProgramSectionEditHelper CreateProgramSectionEditHelper()
    {
      return ProgramSectionEditHelper.Create
      (
        mw: MPSingletons.MainWindow,
        programName: this.Editor.Program.DisplayName,
        programType: Jalvador.CommunicationsLibrary.ProgramType_t.Trans,
        access: ProgramSectionAccessMode.OpenCreate
      );
    }

    public virtual bool WillGenerateCode(string lineText)
    {
      return _parentContext.WillGenerateCode(lineText);
    }

    public virtual ILineSplitter LineSplitter
    {
      get { return _parentContext.LineSplitter; }
    }

    /// <summary>
    /// The out values come straight from the parent, so an override has to assign all four itself.
    /// </summary>
    public virtual string VariableFromSelection(out int lineNumber, out bool isLocal, out bool isArray, out int nameLength)
    {
      return _parentContext.VariableFromSelection(out lineNumber, out isLocal, out isArray, out nameLength);
    }

    public virtual bool CanExtractLabels
    {
      get { return _parentContext.CanExtractLabels; }
    }

    /// <summary>
    /// The location is passed by ref, so any change the parent makes to it reaches the caller.
    /// </summary>
    public virtual CodeLabel SymbolAtLocation(bool selectionOnly, ref CodeLocation location, out string symbol)
    {
      return _parentContext.SymbolAtLocation(selectionOnly, ref location, out symbol);
    }

    public ProgramEditor Editor
    {
      get { return _parentContext.Editor; }
    }

    /// <summary>
    /// This returns the InternalID of the direct parent only. With proxies nested inside each
    /// other, it names the next level down, not the innermost context.
    /// </summary>
    public string ParentID
    {
      get { return _parentContext.InternalID; }
    }

    public virtual void FormatProgramText(int startLine, int lineCount)
    {
      _parentContext.FormatProgramText(startLine, lineCount);
    }

    public virtual void CommentProgramText(int startLine, int lineCount, bool addComment)
    {
      _parentContext.CommentProgramText(startLine, lineCount, addComment);
    }

    public virtual void JumpToScopeKeyword()
    {
      _parentContext.JumpToScopeKeyword();
    }

    public virtual string ShowHelp()
    {
      return _parentContext.ShowHelp();
    }

    public virtual void HandleApplyEditsError(Exception ex, IController c)
    {
      _parentContext.HandleApplyEditsError(ex, c);
    }

    public virtual string GetWordAtLocation(bool allowTextInComment, ref TextLocation location)
    {
      return _parentContext.GetWordAtLocation(allowTextInComment, ref location);
    }

    public virtual bool IsNonAsciiAllowedAtCurrentPos()
    {
      return _parentContext.IsNonAsciiAllowedAtCurrentPos();
    }

    /// <summary>
    /// Jump requests are handled entirely by the parent unless a subclass overrides this.
    /// </summary>
    public virtual void JumpToPositionRequested(CaretPos targetLine, CodeLocation callerLine)
    {
      _parentContext.JumpToPositionRequested(targetLine, callerLine);
    }

    public virtual IHibernationManager AlternateEditor
    {
      get { return _parentContext.AlternateEditor; }
    }

    public virtual FoldingProvider FoldingProvider
    {
      get { return _parentContext.FoldingProvider; }
    }

    public virtual ICodeElementFilter CreateCodeElementFilter(CodeLocation location)
    {
      return _parentContext.CreateCodeElementFilter(location);
    }

    public virtual void DisableShowValuesInText()
    {
      _parentContext.DisableShowValuesInText();
    }

    public virtual void EnableShowValuesInText()
    {
      _parentContext.EnableShowValuesInText();
    }

    /// <summary>
    /// Not virtual: comment detection always follows the parent's rules.
    /// </summary>
    public bool IsInComment(int pos)
    {
      return _parentContext.IsInComment(pos);
    }

    public void OnTextViewPreviewDragOver(object sender, DragEventArgs e)
    {
      _parentContext.OnTextViewPreviewDragOver(sender, e);
    }

    public void OnTextViewPreviewDrop(object sender, DragEventArgs e)
    {
      _parentContext.OnTextViewPreviewDrop(sender, e);
    }

    /// <summary>
    /// The null-conditional returns null if a subclass has set the protected field to null.
    /// </summary>
    public Snippets Snippets
    {
      get { return this._parentContext?.Snippets; }
    }

    #endregion
  }
}

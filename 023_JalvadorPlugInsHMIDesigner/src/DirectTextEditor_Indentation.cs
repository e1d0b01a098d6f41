using System;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
  /// <summary>
  /// Indents text in the specified <see cref="ICSharpCode.AvalonEdit.TextEditor"/>.
  /// </summary>
  internal class DirectTextEditor_Indentation : IndentationStrategy_BAS_base
  {
    //------------------------------------------------------------
    #region Construction
    //------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="DirectTextEditor_Indentation"/> class.
    /// </summary>
    /// <param name="editor">The editor in which the text is to be indented.</param>
    /// <param name="settings">the settings which are used to perform the indentation.</param>
    public DirectTextEditor_Indentation(DirectTextEditor editor, IIndentationStrategySettings settings)
      : base(editor, settings)
    { }
    //------------------------------------------------------------
    #endregion
    //------------------------------------------------------------


    //------------------------------------------------------------
    #region Public methods
    //------------------------------------------------------------
    public override FormatProgramOptions CreateFormatOptions(bool enableIndentation, bool formatWhiteSpaces)
    {
      // The formatWhiteSpaces argument is ignored; whitespace is never reformatted in the direct
      // editor.
      return new FormatProgramOptions(enableIndentation, false);
    }
    //------------------------------------------------------------
    #endregion
    //------------------------------------------------------------
  }

  /// <summary>
  /// Indentation settings for the direct text editor.
  /// </summary>
  internal class DirectTextEditor_IndentationSettings : IIndentationStrategySettings, IDisposable
  {
    //------------------------------------------------------------
    #region Properties
    //------------------------------------------------------------
    public bool AutoTabOnEnter
    {
      get { return true; }
    }

    public bool AutoFormatWhiteSpaces
    {
      get { return false; }
    }

    public bool AutoIndentWholeScope
    {
      get { return false; }
    }

    public int MaxCharsPerLine
    {
      // Upper limit on line length used by the indentation strategy.
      get { return 1024; }
    }

    public int TabWidth
    {
      // Read on every access, so a changed setting takes effect without recreating this object.
      get { return Properties.Settings.Default.DirectTextEditor_TabWidth; }
    }
    public int CodeStartColumn
    {
      get { return 0; }
    }
    //------------------------------------------------------------
    #endregion
    //------------------------------------------------------------
    public void Dispose()
    {
    }
  }
}

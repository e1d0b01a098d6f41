namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// Enum that represents block types.
  /// </summary>
  public enum BlockType
  {
    /// <summary>
    /// Function block box.
    /// </summary>
    Function = 0,

    /// <summary>
    /// Function block instance box.
    /// </summary>
    FunctionBlock = 1,

    /// <summary>
    /// Execute ST block box.
    /// </summary>
    Execute = 2,

    /// <summary>
    /// A block dropped from the toolbox that needs an instance: a function block instance box.
    /// </summary>
    Instance = FunctionBlock,

    /// <summary>
    /// A block dropped from the toolbox that needs no instance: a function box.
    /// </summary>
    Macro = Function,

    /// <summary>
    /// The IEC ladder editor's name for an ST block box.
    /// </summary>
    ST = Execute,
  }
}

using System;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Block IO variable information. The defintion for each input and output of a block in the ladder editor.
  /// This is the model for creating a block IO, holding it's recpective input or output.
  /// </summary>
  public struct BlockIOInfo
  {
    /// <summary>
    /// The name of the block.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// The type of the block.
    /// </summary>
    public string Type { get; set; }

    /// <summary>
    /// The kind of the block. Reference to <see cref="BlockIOKind"/>
    /// </summary>
    public BlockIOKind Kind { get; set; }
  }
}

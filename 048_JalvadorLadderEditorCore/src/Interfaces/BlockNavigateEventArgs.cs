using System;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Event arg for block navigation
  /// </summary>
  public class BlockNavigateEventArgs
  {
    /// <summary>
    /// Block Type string for search block code
    /// </summary>
    public string BlockType { get; private set; }
    /// <summary>
    /// Block instance string for search block code 
    /// </summary>
    public string BlockInstance { get ; private set; }

    /// <summary>
    /// Block navigate argument.
    /// </summary>
    /// <param name="blockName">The type of the block.</param>
    /// <param name="instance">The instance of the block.</param>
    public BlockNavigateEventArgs(string blockName, string instance)
    {
      // The block name is exposed as BlockType.
      BlockType = blockName;
      BlockInstance = instance;
    }
  }
}

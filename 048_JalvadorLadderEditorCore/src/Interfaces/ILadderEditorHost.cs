using System.Collections.Generic;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// The Host interface provider additional information that the ladder editors need in order to correctly display
  /// and handle the cells and networks that either created, get removed or updated.
  /// </summary>
  public interface ILadderEditorHost
  {
      /// <summary>
      /// True if the symbol names a block.
      /// </summary>
      bool IsBlock(string symbol);

  /// <summary>
  /// Get an icon for a resource id.
  /// </summary>
  /// <param name="symbol"> The symbol that the icon should be linked to. </param>
  /// <returns></returns>
      ResourceKey GetBlockIcon(string symbol);

      /// <summary>
      /// Icon for an element type in the add menus.
      /// </summary>
      ResourceKey GetElementIcon(AddElementMask element);

      /// <summary>
      /// Get the instance list for a specific block resource id.
      /// </summary>
      /// <param name="symbol"> The symbol that the function block should be linked to. </param>
      /// <returns></returns>
      IEnumerable<BlockIOInfo> GetBlockIOs(string symbol);

      /// <summary>
      /// True if the block needs an instance name.
      /// </summary>
      bool BlockNeedsInstance(string symbol );

      /// <summary>
      /// The type, comment and binding of a variable are looked up by symbol.
      /// </summary>
      string GetVariableType( string symbol );
      string GetVariableComment( string symbol );
      string GetVariableBinding( string symbol );

      /// <summary>
      /// The three factories create value providers for a symbol, a state object or a constant.
      /// </summary>
      IProcessVariable CreateValueProvider( string symbol );
      IProcessVariable CreateStateValueProvider( string stateObjectName );
      IProcessVariable CreateConstValueProvider( string constValue );

      /// <summary>
      /// Gives back a provider obtained from one of the Create methods.
      /// </summary>
      void ReleaseValueProvider( IProcessVariable valueProvider );

      /// <summary>
      /// Called back for defining a new variable
      /// </summary>
      /// <param name="type"></param>
      /// <param name="existingName"></param>
      /// <returns></returns>
      string DefineVariable( string type, string existingName );

  }
}

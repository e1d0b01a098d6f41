using System.Linq;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Recognises watch variable names and creates the context objects that serve them.
  /// </summary>
  public interface IWatchVariableFactory : IFactoryBase
  {
    /// <summary>
    /// Resolve parameter value from metadata of the item.
    /// </summary>
    /// <param name="tool"></param>
    /// <param name="compositeName">Composition of names to access variable</param>
    /// <param name="baseName">The variable name</param>
    /// <param name="contextName">Context symbols defining address space</param>
    /// <param name="locationInfo"></param>
    /// <param name="contextError">Error text for unrecognised context. Normally empty.</param>
    /// <param name="contextErrorCanBeCleared">When true it means that the context is valid but missing segments in the path</param>
    /// <returns></returns>
    bool RecogniseCompositeName(ITool tool, ref string compositeName, out string baseName, ref string contextName, string locationInfo, out string contextError, out bool contextErrorCanBeCleared);
    /// <summary>
    /// Creates the context for the given controller. The contextName should come from a successful
    /// RecogniseCompositeName call.
    /// </summary>
    IWatchVariableContext ConstructContext(IController controller, IToolControl toolControl, string contextName);
  }
}

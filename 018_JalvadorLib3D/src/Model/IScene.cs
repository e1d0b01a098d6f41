using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model {
  /// <summary>
  /// The top level of a spatial object hierarchy, the object an engine renders. It counts its
  /// modifications so the engine can tell whether anything changed since the last frame.
  /// </summary>
  public interface IScene : ISpatialObject, IRenderable {

    int ModificationCount { get; }

    void SetModified();

  }
}

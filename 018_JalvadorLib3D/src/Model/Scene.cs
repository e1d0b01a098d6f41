using Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model {
  /// <summary>
  /// Represents a top level node of a spatial object's hierarchy.
  /// </summary>
  public class Scene : Node, IScene {

    #region '--------- IModifiable ----------'

    private int writeId = 0;

    public int ModificationCount => writeId;

    #endregion

    public override IScene Root => this;

    /// <summary>
    /// Only counts up, so a changed ModificationCount shows the scene was modified since it was
    /// last read.
    /// </summary>
    public override void SetModified() {
      ++writeId;
    }

    public override IRenderTarget CreateRenderTarget(I3DEngine engine) => new RenderScene(this, engine);

  }
}

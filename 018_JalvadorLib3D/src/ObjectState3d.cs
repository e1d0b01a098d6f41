using System;

namespace Jalvador.Lib3D
{
    /// <summary>
    /// CustomState bits that importers set on the objects they create.
    /// </summary>
    [Flags]
    public enum ObjectState3d : long
    {
        /// <summary>
        /// The object is picked and selected as a whole, never by its parts: a model part, as the
        /// STL reader marks its meshes.
        /// </summary>
        AtomicSelection = EntityFlags.Reserved.ModelPart,
    }
}

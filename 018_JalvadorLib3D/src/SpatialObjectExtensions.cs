namespace Jalvador.Lib3D
{
    public static class SpatialObjectExtensions
    {
        /// <summary>
        /// SpatialObject.TraverseNode called on the root object itself.
        /// </summary>
        public static bool TraverseNode<T>(this ISpatialObject root, SpatialObject.TraverseNodeDelegate<T> traverse, bool recursive) where T : class, ISpatialObject
        {
            return SpatialObject.TraverseNode(root, traverse, recursive);
        }
    }
}

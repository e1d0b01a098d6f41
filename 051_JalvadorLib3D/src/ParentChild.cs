/*
 * Holds a generic parent and child pair set at construction; only subclasses can reassign either
 * value afterwards.
 */
namespace Jalvador.Lib3D
{
    public class ParentChild<T1, T2>
    {
        public T1 Parent { get; protected set; }
        public T2 Child { get; protected set; }

        /// <summary>
        /// Neither argument is checked, so null values are stored as given.
        /// </summary>
        public ParentChild(T1 p, T2 c)
        {
            Parent = p;
            Child = c;
        }

    }
}

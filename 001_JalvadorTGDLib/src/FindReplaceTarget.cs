namespace Jalvador.TGDLib
{
    /// <summary>
    /// An item that can be searched, with the path that leads to it.
    /// </summary>
    public class FindReplaceTarget
    {
        public FindReplaceTarget(IFindReplace target, SearchPath path)
        {
            Target = target;
            Path = path;
        }

        public IFindReplace Target { get; private set; }

        public SearchPath Path { get; private set; }
    }
}

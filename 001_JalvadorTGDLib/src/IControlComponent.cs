/*
 * Contracts for walking a tree of path nodes, where a handler's TraverseResult tells the walk to
 * go on, skip a node's subtree or stop.
 */
namespace Jalvador.TGDLib
{
    /// <summary>
    /// ValidatableBase.ValidateAgainst uses ComponentName as the context control name for this
    /// child.
    /// </summary>
    public interface IControlComponent
    {
        string ComponentName { get; }
    }
    public delegate TraverseResult NodeWalkerDelegate(object node, SearchPath location);
    public enum TraverseResult { Continue, SkipChildren, Stop }
    public interface IPathNode
    {
        IPathNode NextPathNode(SearchPath.Node node);

        TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location);
    }

    /// <summary>
    /// ValidatableBase.ValidateAgainst calls this on each node before that node's own
    /// ValidateNodeData.
    /// </summary>
    public delegate void NodeValidationDelegate(IValidatable target, IValidatorContext validator, string contextControlName, SearchPath location);
}

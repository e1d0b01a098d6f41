namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Interface of cell view visitor.
  /// The visitor is implementing the visitor pattern.
  /// The visitor uses to avoid using switch by type on a cell view.
  /// </summary>
  /// <typeparam name="T"> The type of the visitor response. </typeparam>
  interface ICellViewVisitor<T>
	{
    /// <summary>
    /// Visit coil cell view.
    /// </summary>
    /// <param name="coil">The coil cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitCoilView(CoilView coil);
    /// <summary>
    /// Visit contact cell view.
    /// </summary>
    /// <param name="contact">The contact cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitContactView(ContactView contact);
    /// <summary>
    /// Visit block cell view.
    /// </summary>
    /// <param name="block">The block cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitBlockView(BlockView block);
    /// <summary>
    /// Visit comment cell view.
    /// </summary>
    /// <param name="comment">The comment cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitCommentView(CommentView comment);
    /// <summary>
    /// Visit data cell view.
    /// </summary>
    /// <param name="data">The data cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitDataView(DataView data);
    /// <summary>
    /// Visit line cell view.
    /// </summary>
    /// <param name="line">The line cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitLineView(LineView line);
    /// <summary>
    /// Visit branch cell view.
    /// </summary>
    /// <param name="branch">The branch cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitBranchView(BranchView branch);
    /// <summary>
    /// Visit jump cell view.
    /// </summary>
    /// <param name="jump">The jump cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitJumpView(JumpView jump);
    /// <summary>
    /// Visit rail cell view.
    /// </summary>
    /// <param name="rail">The rail cell view.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitRailView( RailView rail );
  }
}

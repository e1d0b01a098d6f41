using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Interface of element visitor.
  /// The visitor is implementing the visitor pattern.
  /// The visitor uses to avoid using switch by type on a program element.
  /// </summary>
  /// <typeparam name="T">The type of the visitor return value.</typeparam>
  public interface IElementVisitor<T>
  {
    /// <summary>
    /// Visit coil model.
    /// </summary>
    /// <param name="coil">The coil model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitCoil(Coil coil);
    /// <summary>
    /// Visit contact model.
    /// </summary>
    /// <param name="contact">The contact model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitContact(Contact contact);
    /// <summary>
    /// Visit block model.
    /// </summary>
    /// <param name="block">The block model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitBlock(Block block);
    /// <summary>
    /// Visit Network model.
    /// </summary>
    /// <param name="network">The Network model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitNetwork(Network network);
    /// <summary>
    /// Visit comment model.
    /// </summary>
    /// <param name="comment">The comment model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitComment(Comment comment);
    /// <summary>
    /// Visit data model.
    /// </summary>
    /// <param name="data">The data model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitData(Data data);
    /// <summary>
    /// Visit line model.
    /// </summary>
    /// <param name="line">The line model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitLine(Line line);
    /// <summary>
    /// Visit branch model.
    /// </summary>
    /// <param name="branch">The branch model class.</param>
    /// <returns>Result that the visitor returns.</returns>
    T VisitBranch(Branch branch);
    /// <summary>
    /// Visit jump model.
    /// </summary>
    /// <param name="jump">The jump model class.</param>
    /// <returns>Result that visitor return.</returns>
    T VisitJump(Jump jump);
    /// <summary>
    /// Visit rail model.
    /// </summary>
    /// <param name="rail">The rail model class.</param>
    /// <returns>Result that visitor return.</returns>
    T VisitRail(Rail rail);
  }
}

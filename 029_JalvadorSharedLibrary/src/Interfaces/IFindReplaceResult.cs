/*
 * A set of located matches: the text segments found plus a settable status.
 */
namespace Jalvador.SharedLibrary.Interfaces
{
  public interface IFindReplaceResult : ILocationPresentation
  {
    TextSegment[] Matches { get; }
    FindReplaceResultStatus Status { get; set; }
  }
}

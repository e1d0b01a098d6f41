namespace Jalvador.SharedLibrary.TextEditing
{
  /// <summary>
  /// Simple text match result (Location + Length).
  /// </summary>
  public class QuickTextMatch : CodeLocation
  {
    /// <summary>
    /// Length counts characters from the inherited code location.
    /// </summary>
    public QuickTextMatch(IProjectItem location)
      : base(location)
    {
    }

    /// <summary>
    /// Gets or sets the length of the text match.
    /// </summary>
    public int Length { get; set; }
  }
}

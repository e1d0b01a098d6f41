/*
 * A selectable data type that can insert itself into a WPF TextBox or suggest text for one, and
 * can validate or grade text against itself.
 */
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.Global
{
  public interface IDataTypeSelectableItem
  {
    string Name { get; }
    TypeGroup Group { get; }
    string Description { get; }
    string HelpId { get; }
    void InsertTo(TextBox tBox);
    void FillSuggestion(TextBox tBox);
    bool IsValid(string declaration);
    MatchLevel IsMatch(string expression);
  }
}

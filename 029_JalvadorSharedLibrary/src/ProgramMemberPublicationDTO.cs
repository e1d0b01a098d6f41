/*
 * An immutable record of a program member's name, literal value, comment and static flag, each set
 * once by the constructor.
 */
using System.Windows.Interop;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ProgramProtocol;

namespace Jalvador.SharedLibrary
{
  public class ProgramMemberPublicationDTO
  {
    public ProgramMemberPublicationDTO(string name, string literalValue, string comment, bool isStatic)
    {
      this.Name = name;
      // The literal value is stored as given, with no parsing or validation.
      this.Value = literalValue;
      this.Comment = comment;
      this.Static = isStatic;
    }
    public string Name { get; }
    public string Value { get; }
    public string Comment { get; }
    public bool Static { get; }
  }
}

using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Interface providing XML transformation and otehr support functions
  /// </summary>
  public interface IXmlTransform
  {
    /// <summary>
    /// Perform generaion of output by applying template transformation
    /// </summary>
    /// <param name="template"></param>
    /// <param name="stream"></param>
    void Transform(XElement template, StreamWriter stream);

    /// <summary>
    /// Perform parsing of the given item towards intermediate XML parse tree.
    /// </summary>
    /// <param name="program"></param>
    /// <returns></returns>
    XElement Parse(IItemBase program);

    /// <summary>
    /// Perform parsing of the given item towards intermediate XML parse tree.
    /// </summary>
    /// <param name="program"></param>
    /// <returns></returns>
    XElement Parse(string source);

    /// <summary>
    /// Perform checks for program implementation whether it is possible
    /// to modify an existing ST program
    /// </summary>
    /// <param name="program"></param>
    /// <returns></returns>
    bool CanReplace(IItemBase program, out string reason);

    /// <summary>
    /// Perform transformation that modifies existing program
    /// </summary>
    /// <param name="program"></param>
    /// <param name="existing"></param>
    /// <param name="replacement"></param>
    void Replace(IItemBase program, IEnumerable<XElement> existing, IEnumerable<XElement> replacement);
  }
}

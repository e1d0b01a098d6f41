using System;

namespace Jalvador.SharedLibrary.Interfaces
{
  [Flags]
  public enum FindReplaceContentScope : uint
  {
    /// <summary>
    /// Text is an alias for Code with the same bit. Everywhere sets every bit.
    /// </summary>
    Code = 0x00000001,
    Text = Code,
    Comments = 0x00000002,
    Tags = 0x00000004,
    Everywhere = 0xFFFFFFFF,
    // Other names the XML editors use, as their scope entries map them: data and text are Code,
    // element and attribute names are Tags.
    AllText = Everywhere,
    MPProgram = Everywhere,
    Comment = Comments,
    XmlComments = Comments,
    MPCodeComments = Comments,
    XmlData = Code,
    MPCode = Code,
    ElementAndAttributeContent = Code,
    XmlElements = Tags,
    MPCodeKeywords = Tags,
    ElementName = Tags,
    ElementAndAttributeName = Tags
  }
}

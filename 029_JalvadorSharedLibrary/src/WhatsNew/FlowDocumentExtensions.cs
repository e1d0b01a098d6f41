/*
 * Returns every Paragraph found anywhere in a FlowDocument's logical tree, at any nesting depth.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Jalvador.SharedLibrary.WhatsNew
{
  public static class FlowDocumentExtensions
  {
    public static IEnumerable<Paragraph> Paragraphs(FlowDocument doc) => DependencyObjectExtensions.Descendants(doc).OfType<Paragraph>();
  }
}

/*
 * Wraps a ScopeView.ScopeCursor and copies its visibility, position and trace index to and from a
 * CursorInfo XML element, one attribute each.
 */
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class CursorInfo : NotifyPropertyChangedBase
  {
    public const string _keyCursorInfo = "CursorInfo";

    const string _keyIsVisible = "IsVisible";
    const string _keyPosition = "Position";
    const string _keyTraceIndex = "TraceIndex";

    public ScopeView.ScopeCursor Cursor { get; private set; }

    public CursorInfo(ScopeView.ScopeCursor scopeCursor)
    {
      Cursor = scopeCursor;
    }

    public XElement ToXML()
    {
      return new XElement(_keyCursorInfo,
        new XAttribute(_keyIsVisible, Cursor.IsVisible),
        new XAttribute(_keyPosition, Cursor.Position),
        new XAttribute(_keyTraceIndex, Cursor.TraceIndex)
        );
    }

    public void FromXML(XElement element)
    {
      // An element with any other name leaves the cursor unchanged, and any missing attribute
      // keeps the cursor's current value as its default.
      if (element.Name == _keyCursorInfo)
      {
        Cursor.IsVisible = element.GetAttributeValueOrDefault(_keyIsVisible, Cursor.IsVisible);
        Cursor.Position = element.GetAttributeValueOrDefault(_keyPosition, Cursor.Position);
        Cursor.TraceIndex = element.GetAttributeValueOrDefault(_keyTraceIndex, Cursor.TraceIndex);
      }
    }
  }
}

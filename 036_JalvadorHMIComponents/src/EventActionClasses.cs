/*
 * TypeUIInfo holds display data for a type. TGDValidator converts TGD action and binding strings
 * to expression strings and back through EventActionBase and MCSourceBase. It also lists component
 * names and variables by walking the component tree of the TGDData it was given.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using System.Windows.Input;
using Jalvador.TGDLib;
using System.Linq;
using static Jalvador.CommunicationsLibrary.EDPROG;

namespace Jalvador.HMIComponents
{
  public class TypeUIInfo
  {
    public Type Type { get; set; }
    public string Text { get; set; }
    public Uri Image { get; set; }
    public KeyBinding KeyBinding { get; set; }

    public TypeUIInfo(string text, Uri image, Type type, KeyBinding key)
    {
      Text = text;
      Image = image;
      Type = type;
      KeyBinding = key;
    }

    public TypeUIInfo() { }
  }

  public class TGDValidator : ITGDValidator
  {
    TGDData _tgd;

    public TGDValidator(TGDData tgd)
    {
      _tgd = tgd;
    }

    public string TGDActionToExpression(string tgdAction)
    {
      var eab = EventActionBase.FromTGDAction(tgdAction);
      // When no action is parsed from the string, the result is null rather than an exception.
      if (eab == null) return null;
      return eab.ExpressionString;
    }

    public string ExpressionToTGDAction(string expr)
    {
      var eab = EventActionBase.FromExpression(expr, 0);
      if (eab == null) return null;
      return eab.TGDString;
    }

    /// <summary>
    /// Yields every descendant but not the parent itself: first all direct children, then each
    /// child's subtree in turn. For children A and B, where A has A1, A1 has A2 and B has B1, the
    /// order is A, B, A1, A2, B1.
    /// </summary>
    private IEnumerable<ComponentDescriptor> WalkComponents(ComponentDescriptor parent)
    {
      foreach(var c in parent.Children)
      {
        yield return c;
      }
      foreach (var c in parent.Children)
      {
        foreach (var child in WalkComponents(c))
        {
          yield return child;
        }
      }
    }

    public string MCSourceToExpression(string tgdBinding)
    {
      var src = MCSourceBase.FromTGDBinding(tgdBinding, true);
      return src.ToExecRead();
    }

    public string ExpressionToMCSource(string expr)
    {
      var src = MCSourceBase.FromExpression(expr, 0, false);
      return src.TGDString;
    }

    public IEnumerable<string> ComponentNames
    {
      get
      {
        return WalkComponents(_tgd).Select(c => c.Name);
      }
    }

    public IEnumerable<string> GetVariablesOf(string componentName)
    {
      var comp = WalkComponents(_tgd).FirstOrDefault(x => x.Name == componentName);
      // An unknown name gives null, not an empty sequence. With duplicate names, the first match
      // in walk order is used.
      if(comp == null) return null;

      return comp.Variables.Select(v => v.Name);
    }
  }
}

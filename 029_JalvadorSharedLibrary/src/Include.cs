using System;
using System.IO.Compression;
using ICSharpCode.AvalonEdit.Editing;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;



namespace Jalvador.SharedLibrary {
  public class BreakpointEventArgs {
    public enum Action : int { Set = 0, Remove = 1, RemoveAll = 2 }
    public readonly Program program;
    public readonly int line;
    public readonly Action action;

    public BreakpointEventArgs(Program p, int l, Action a) {
      program = p;
      line = l;
      action = a;
    }
  }

  /// <summary>Represents an INCLUDE statement in a CVP program.</summary>
  public class Include : CodeLineElement {
    private string _includedProgram;
    /// <summary>
    /// Held weakly so that an Include does not keep its including program alive.
    /// </summary>
    private WeakReference _includer;

    /// <summary>Provides the name of the program that will be included.</summary>
    public string IncludedProgram {
      get { return _includedProgram; }
      set {
        if (value != _includedProgram) {
          _includedProgram = value;
          NotifyPropertyChanged("IncludedProgram");
        }
      }
    }

    /// <summary>Creates the base include object.</summary>
    public Include(Program p, string includedProgram, int line) {
      _includedProgram = includedProgram;
      Line = line;
      // The name and line are assigned before the null check, but the exception still aborts
      // construction.
      if (p == null) throw new ArgumentNullException("p");
      _includer = new WeakReference(p);
    }

    /// <summary>Provides the program object, which includes the external program.</summary>
    public Program Includer {
      get {
        // Returns null once the including program has been collected.
        if (!_includer.IsAlive) return null;
        return (Program)_includer.Target;
      }
    }
  }
}

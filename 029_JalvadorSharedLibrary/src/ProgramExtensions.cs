using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary {
  public class ProgramBreakpoint : CodeLineElement, IBreakpoint {
    private bool _isEnabled;

    /// <summary>Initializes an empty breakpoint instance.</summary>
    public ProgramBreakpoint(Program p, int line, bool enabled) {
      // Program must not be null here, even though the property comment allows null.
      if (p == null) throw new ArgumentNullException("p");
      this.Program = p;
      _line = line;
      _isEnabled = enabled;
      ControllerNotificationEnabled = true;
    }

    /// <summary>
    /// Provides access to a program instance, for which the breakpoint is defined. 
    /// It may be null, in this case the breakpoint may refer to a byte code file that is not part of the
    /// open project or even the programming tool.
    /// </summary>
    public Program Program { get; private set; }

    /// <summary>
    /// Determines if we need to react on notifications from the controller
    /// or if te change we got has been our side effect.
    /// </summary>
    internal bool ControllerNotificationEnabled { get; set; }

    /// <summary>Enables / disables the breakpoint, either at UI or Controller level.</summary>
    internal void Enable(bool enable, bool syncWithController) {
      if (IsBkpEnabled == enable) return;
      if (syncWithController) {
        // The previous flag is restored in finally, so a throwing controller call cannot leave
        // notifications turned off.
        bool genable = ControllerNotificationEnabled;
        try {
          IController c = Program.Controller;
          // In any other mode, or with no controller, only the local state changes.
          if (c != null && c.IsInChannelMode) {
            // Turned off while this item sends its own change, so the echo from the controller is
            // ignored by the collection.
            ControllerNotificationEnabled = false;
            if (enable) c.SetBreakpoint(Program, Line);
            else c.RemoveBreakpoint(Program, Line);
          }
        } finally {
          ControllerNotificationEnabled = genable;
        }
      }
      _isEnabled = enable;
      NotifyPropertyChanged("IsBkpEnabled");
    }

    private static string _keyIsEnabled = "Enabled";
    /// <summary>Key used to identify Breakpoint elements when serializing to XML.</summary>
    public static readonly string _keyObjectName = "Breakpoint";

    public override void SaveAsXml(XmlWriter sw) {
      sw.WriteStartElement(_keyObjectName);
      base.SaveAsXml(sw);
      sw.WriteAttributeString(_keyIsEnabled, IsBkpEnabled.ToString());
      sw.WriteEndElement();
    }

    public static ProgramBreakpoint FromXml(XmlElement element, Program p) {
      if (element.Name != _keyObjectName) throw new ApplicationException(Localizable.ErrXmlBreakpointSerializationNode);
      // A missing or non-numeric line makes int.Parse throw a FormatException, not the localized
      // ApplicationException.
      int line = int.Parse(element.GetAttribute(_keyLine));
      if (line < 0) throw new ApplicationException(string.Format(Localizable.ErrXmlInvalidDataFor, _keyLine));
      bool enabled;
      // The enabled flag is written with bool.ToString, so "True" and "False" parse back.
      try { enabled = bool.Parse(element.GetAttribute(_keyIsEnabled)); } catch (Exception ex) {
        throw new ApplicationException(Localizable.ErrXmlInvalidBreakpointEnabledState, ex);
      }
      return new ProgramBreakpoint(p, line, enabled);
    }

    #region Implementation of IBreakpoint
    public bool IsBkpEnabled {
      get { return _isEnabled; }
      // Setting the property always syncs with the controller; controller events use Enable with
      // false instead.
      set { if (value != _isEnabled) Enable(value, true); }
    }
    public string BkpFile {
      get {
        if (Program == null) return string.Empty;
        return Program.ItemName;
      }
    }
    public int BkpLine {
      get { return Line; }
    }

    public IBreakpointProvider BkpProvider {
      get { return Program; }
    }
    #endregion Implementation of IBreakpoint

    public override int Line {
      get { return base.Line; }
      set {
        base.Line = value;
        // DisplayLocation depends on Line, so UI bindings are refreshed when the line moves.
        NotifyPropertyChanged("DisplayLocation");
      }
    }

    public string DisplayLocation { get { return string.Format("{0}:{1}", BkpFile, BkpLine); } }
  }

  public class ProgramBreakpoints : CodeLineElementCollection<ProgramBreakpoint>, IDisposable {
    public const string _keyObjectName = "Breakpoints";

    public ProgramBreakpoints(Program program) {
      if (program == null) throw new ArgumentNullException("program");
      _program = program;
      _ctrl = _program.Controller;
      if (_ctrl != null)
        _ctrl.BreakpointEdit += OnBreakpointEditOnController;
      // Project must not be null here; the handler follows controller changes on the project.
      _program.Project.PropertyChanged += OnProjectPropertyChanged;
    }

    private void OnProjectPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs a) {
      if (a.PropertyName == "Controller") {
        if (_ctrl != null)
          _ctrl.BreakpointEdit -= OnBreakpointEditOnController;
        _ctrl = _program.Controller;
        if (_ctrl != null)
          _ctrl.BreakpointEdit += OnBreakpointEditOnController;
      }
    }

    public void Dispose() {
      if (_program?.Project != null) _program.Project.PropertyChanged -= OnProjectPropertyChanged;
      _program = null;
      if (_ctrl != null) {
        _ctrl.BreakpointEdit -= OnBreakpointEditOnController;
        _ctrl = null;
      }
    }

    /// <summary>Updates the element collection according to the actual state of the controller.</summary>
    public void SyncWith(List<BREAK.BreakPoint> src) {
      bool listChanged = false;

      //
      // First part: Go through both lists in sync manner. In each step, compare the current
      // item in this collection with the current item in the source collection.
      //
      ProgramBreakpoint[] myList = this.ToArray();
      int myIndex = 0;
      int srcIndex = 0;
      while (myIndex < myList.Length && srcIndex < src.Count) {
        BREAK.BreakPoint b = src[srcIndex];
        
        // Applying our rules
        if (b.lineNumber > myList[myIndex].Line) {
          // Our item does no longer exist in controller => remove it
          Remove(myList[myIndex]);
          // Matched or removed slots are set to null, so the cleanup pass removes only what is
          // left unvisited.
          myList[myIndex] = null;
          ++myIndex;
          listChanged = true;
        } else if (b.lineNumber < myList[myIndex].Line) {
          // The breakpoint exists in controller, but not in our tool:
          ++srcIndex;
          // New controller breakpoints always arrive enabled, because the controller list has no
          // enabled flag here.
          AddSorted(new ProgramBreakpoint(_program, b.lineNumber, true));
          listChanged = true;
        } else {
          // Both lists point to same location: Nothing to do, go to next items
          myList[myIndex] = null;
          ++myIndex;
          ++srcIndex;
        }
      }

      //
      // 2nd part: Process the rest of the lists - one of them already are EOP, 
      // the other might still have items left.
      //

      // a) Remove all further locations in our list (they don't exist on controller anymore)
      for (myIndex = 0; myIndex < myList.Length; ++myIndex) {
        if (myList[myIndex] != null) {
          Remove(myList[myIndex]);
          listChanged = true;
        }
      }
      // b) Create all further locations from controller in our list (they don't exist in here yet)
      for (; srcIndex < src.Count; ++srcIndex) {
        listChanged = true;
        AddSorted(new ProgramBreakpoint(_program, src[srcIndex].lineNumber, true));
      }

      if (listChanged) {
        _program.NotifyBreakpointsChanged();
      }
    }

    public void LoadFromXml(XmlElement element) {
      foreach (XmlElement serElement in element.ChildNodes) {
        if (serElement.Name == ProgramBreakpoint._keyObjectName)
          Add(ProgramBreakpoint.FromXml(serElement, _program));
      }
    }

    public void SaveAsXml(XmlWriter sw) {
      base.SaveAsXml(sw, _keyObjectName);
    }

    #region Event handling
    private void OnBreakpointEditOnController(BreakpointEventArgs evt) {
      // The controller raises events for every program, so others are filtered out by reference.
      if (evt.program != _program) return;

      ProgramBreakpoint bp = GetAtLine(evt.line);
      // A breakpoint marked as changing itself means this event is the echo of our own call and is
      // ignored.
      if (bp != null && bp.ControllerNotificationEnabled == false) {
        // This is the notification from our same action. We must ignore it
        return;
      }

      switch (evt.action) {
      case BreakpointEventArgs.Action.Set:
        if (bp == null) {
          // Added as enabled at the line the controller reports.
          bp = new ProgramBreakpoint(evt.program, evt.line, true);
          AddSorted(bp);
        } else if (bp.IsBkpEnabled == false) 
          bp.Enable(true, false);
        break;
      case BreakpointEventArgs.Action.Remove: {
        // Only the remove path takes a lock; Set and RemoveAll change the list without one.
        lock (this) {
            ProgramBreakpoint b = GetAtLine(evt.line);
          if (b != null) Remove(b);
        }
        break;
      }
      case BreakpointEventArgs.Action.RemoveAll:
        Clear();
        break;
      }
      // Finally notify the UI
      evt.program.NotifyBreakpointsChanged();
    }
    #endregion

    #region Private Members

    private Program _program;
    private IController _ctrl;
    #endregion Private Members
  }

  public class ProgramError : ProgramBuildResultEntry {
    public object DocumentLocation { get; set; }

    public ProgramError(int line, string errorText, int errorCode) : base(line, errorText, errorCode) {
    }
  }
}

/*
 * Keeps the list of breakpoints for one IEC project and mirrors their enabled state into the
 * running program through MW.SetBreakpoint calls on the connected OnlineManager. Breakpoints enter
 * through AddBreakpoint or LoadFromXml, which subscribe to each one's PropertyChanged. A change to
 * IsBkpEnabled, or any debug status change, flows through UpdateBreakpoint to
 * EnableBreakpointInExe or DisableBreakpointInExe and then out as a BreakpointChanged event.
 * ConnectToDebugManager has to run before AddBreakpoint or SyncBreakpoints, which dereference
 * DebugManager; until it has run, DeleteBreakpoint and the Exe methods do nothing. SyncBreakpoints
 * maps a hit ID reported by the runtime back to a stored breakpoint.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Xml;
    using Jalvador.BaseLib;
    using Jalvador.PlugIns.IECProjectProvider.Controls;
    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using Jalvador.PlugIns.IECProjectProvider.Internal;
    using Jalvador.PlugIns.IECProjectProvider.Properties;
    using Jalvador.SharedLibrary;

    public class BreakpointManager : NotifyPropertyChangedBase, IBreakpointProvider, INotifyPropertyChanged
    {
        /// <summary>
        /// Breakpoints are identified by CodeLocation; AddBreakpoint keeps that unique, while
        /// LoadFromXml appends entries without a duplicate check.
        /// </summary>
        private ObservableCollection<IECBreakpoint> _breakpoints = new ObservableCollection<IECBreakpoint>();
        private OnlineManager _dm;
        private IECProject _project;
        /// <summary>
        /// Same element name that SaveToXml writes and LoadFromXml expects, both as literals.
        /// </summary>
        public const string s_keyBreakpoints = "Breakpoints";

        public event BreakpointEventHandler BreakpointChanged;

        public BreakpointManager(IECProject project)
        {
            this._project = project;
        }

        /// <summary>
        /// Each call adds both handlers again; nothing in this class removes them.
        /// </summary>
        public void ConnectToDebugManager(OnlineManager dm)
        {
            this._dm = dm;
            this._dm.DebugStatusChanged += new DebugStatusEventHandler(this._dm_DebugStatusChanged);
            this._dm.Project.RemoveProgram += new ProjectItemEventHandler(this.Project_RemoveProgram);
        }

        /// <summary>
        /// Returns the existing breakpoint when one with the same CodeLocation (ignoring case)
        /// exists, so only new locations are added and announced with an Add event. The enabled
        /// flag is applied afterwards in both cases; if IECBreakpoint raises PropertyChanged for
        /// IsBkpEnabled, bkp_PropertyChanged then pushes the state to the runtime. Needs
        /// ConnectToDebugManager first, since a new breakpoint is built from DebugManager.Project.
        /// </summary>
        public IECBreakpoint AddBreakpoint(CodeElement location, bool enabled)
        {
            IECBreakpoint breakpoint = this.FindBreakpoint(location);
            if (breakpoint == null)
            {
                breakpoint = new IECBreakpoint(this, location, this.DebugManager.Project);
                this._breakpoints.Add(breakpoint);
                breakpoint.PropertyChanged += new PropertyChangedEventHandler(this.bkp_PropertyChanged);
                this.OnBreakpointEvent(BreakpointEvent.Add, breakpoint);
            }
            breakpoint.IsBkpEnabled = enabled;
            return breakpoint;
        }

        public void DeleteAllBreakpoints()
        {
            // Snapshot first: DeleteBreakpoint removes from the live collection, and changing it
            // during enumeration would throw.
            List<IBreakpoint> list = new List<IBreakpoint>();
            list.AddRange(this.AllBreakpoints);
            foreach (IBreakpoint breakpoint in list)
            {
                this.DeleteBreakpoint(breakpoint);
            }
        }

        public void DeleteBreakpoint(IBreakpoint bp)
        {
            // Anything that is not an IECBreakpoint is ignored.
            IECBreakpoint item = bp as IECBreakpoint;
            if (item != null)
            {
                OnlineManager debugManager = this.DebugManager;
                // Without a connected debug manager the breakpoint stays in the list and no Remove
                // event is raised.
                if (debugManager != null)
                {
                    // The runtime breakpoint is switched off first, then the entry is removed and
                    // Remove raised.
                    this.DisableBreakpointInExe(item);
                    this._breakpoints.Remove(item);
                    this.OnBreakpointEvent(BreakpointEvent.Remove, item);
                }
            }
        }

        public void DisableAllBreakpointsInExe()
        {
            OnlineManager debugManager = this.DebugManager;
            if (debugManager != null)
            {
                if (debugManager.CanSetBreakpoint)
                {
                    foreach (IECBreakpoint breakpoint in this._breakpoints)
                    {
                        this.DisableBreakpointInExe(breakpoint);
                    }
                }
            }
        }

        public void DisableBreakpointInExe(IECBreakpoint bkp)
        {
            OnlineManager debugManager = this.DebugManager;
            if (debugManager != null)
            {
                if (debugManager.CanSetBreakpoint)
                {
                    // Position and line go by reference because MW.SetBreakpoint takes them that
                    // way; what it writes back is not used here.
                    uint olPos = (uint)bkp.BkpPos;
                    uint olLine = (uint)bkp.BkpLine;
                    string location = CompilerNode.FormatSFCLocation(bkp, false);
                    // Flag 0 switches the breakpoint off; the return code is ignored and BkpID is
                    // reset to -1 regardless.
                    MW.SetBreakpoint(debugManager.ClientID, debugManager.Project.OnlineID, 0, bkp.BkpFile, location, string.Empty, ref olPos, ref olLine);
                    bkp.BkpID = -1;
                }
            }
        }

        public void EnableBreakpointInExe(IECBreakpoint bkp)
        {
            OnlineManager debugManager = this.DebugManager;
            if (debugManager != null)
            {
                if (debugManager.CanSetBreakpoint)
                {
                    uint olPos = (uint)bkp.BkpPos;
                    uint olLine = (uint)bkp.BkpLine;
                    string location = CompilerNode.FormatSFCLocation(bkp, false);
                    // The flag follows IsBkpEnabled, so a breakpoint flagged disabled is also sent
                    // here with 0.
                    uint info = MW.SetBreakpoint(debugManager.ClientID, debugManager.Project.OnlineID, (uint)(bkp.IsBkpEnabled ? 1 : 0), bkp.BkpFile, location, string.Empty, ref olPos, ref olLine);
                    // A non-zero result counts as a failure only when enabling. The error is
                    // logged and the breakpoint is marked disabled with BkpID -1. If that property
                    // change is raised, bkp_PropertyChanged re-enters UpdateBreakpoint and takes
                    // the disable path.
                    if ((info != 0) && bkp.IsBkpEnabled)
                    {
                        Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.FormatCantSetBreakpointAt, bkp.CodeLocation), null);
                        bkp.IsBkpEnabled = false;
                        bkp.BkpID = -1;
                    }
                }
            }
        }

        /// <summary>
        /// Linear search returning the first breakpoint whose CodeLocation matches ignoring case,
        /// or null. Any CodeElement works as the key, which is how SyncBreakpoints passes a
        /// temporary breakpoint.
        /// </summary>
        public IECBreakpoint FindBreakpoint(CodeElement location)
        {
            foreach (IECBreakpoint breakpoint in this.AllBreakpoints)
            {
                if (string.Compare(breakpoint.CodeLocation, location.CodeLocation, true) == 0)
                {
                    return breakpoint;
                }
            }
            return null;
        }

        public void LoadFromXml(XmlElement xml)
        {
            // Only an element named exactly Breakpoints (case-sensitive) is read; any other
            // element leaves the list unchanged.
            if (string.Compare(xml.Name, "Breakpoints") == 0)
            {
                IECBreakpoint breakpoint;
                foreach (XmlNode node in xml.ChildNodes)
                {
                    if (string.Compare(node.Name, "IECBreakpoint") == 0)
                    {
                        breakpoint = new IECBreakpoint(this, this._project);
                        // An exception skips just this entry, and loading goes on with the next
                        // one.
                        try
                        {
                            breakpoint.LoadFromXml(node as XmlElement);
                            // Loaded breakpoints are subscribed and announced like new ones, but
                            // nothing is sent to the runtime here.
                            this._breakpoints.Add(breakpoint);
                            breakpoint.PropertyChanged += new PropertyChangedEventHandler(this.bkp_PropertyChanged);
                            this.OnBreakpointEvent(BreakpointEvent.Add, breakpoint);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        private void OnBreakpointEvent(BreakpointEvent e, IECBreakpoint bkp)
        {
            if (this.BreakpointChanged != null)
            {
                this.BreakpointChanged(this, new BreakpointEventArgs(bkp, e));
            }
            // Only membership changes re-notify AllBreakpoints; Enable and Hit change a
            // breakpoint, not the list.
            if ((e == BreakpointEvent.Add) || (e == BreakpointEvent.Remove))
            {
                base.NotifyPropertyChanged("AllBreakpoints");
            }
        }

        private void Project_RemoveProgram(IECItem sender, ProjectItemEventArgs args)
        {
            // Two passes: matches are gathered first because DeleteBreakpoint edits the collection
            // being enumerated.
            List<IECBreakpoint> list = new List<IECBreakpoint>();
            foreach (IECBreakpoint breakpoint in this.AllBreakpoints.OfType<IECBreakpoint>())
            {
                // A breakpoint belongs to the removed program when its BkpFile equals the item's
                // DisplayName, ignoring case.
                if (string.Compare(breakpoint.BkpFile, sender.DisplayName, true) == 0)
                {
                    list.Add(breakpoint);
                }
            }
            foreach (IECBreakpoint breakpoint2 in list)
            {
                this.DeleteBreakpoint(breakpoint2);
            }
        }

        private void UpdateBreakpoint(IECBreakpoint bkp)
        {
            if (bkp.IsBkpEnabled)
            {
                this.EnableBreakpointInExe(bkp);
            }
            else
            {
                this.DisableBreakpointInExe(bkp);
            }
            // Enable is raised for both outcomes, including after disabling.
            this.OnBreakpointEvent(BreakpointEvent.Enable, bkp);
        }

        /// <summary>
        /// Any status change, whatever the string, resends every breakpoint's current state to the
        /// runtime.
        /// </summary>
        private void _dm_DebugStatusChanged(string status)
        {
            List<IECBreakpoint> list = new List<IECBreakpoint>();
            // Snapshot, so that BreakpointChanged handlers can change the list during the loop.
            list.AddRange(this._breakpoints);
            foreach (IECBreakpoint breakpoint in list)
            {
                this.UpdateBreakpoint(breakpoint);
            }
        }

        private void bkp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsBkpEnabled changes reach the runtime; other property changes are ignored.
            if (string.Compare(e.PropertyName, "IsBkpEnabled") == 0)
            {
                IECBreakpoint bkp = sender as IECBreakpoint;
                this.UpdateBreakpoint(bkp);
            }
        }

        public void SaveToXml(XmlWriter xml)
        {
            // Each breakpoint writes itself inside one Breakpoints element, the shape LoadFromXml
            // reads back.
            xml.WriteStartElement("Breakpoints");
            foreach (IECBreakpoint breakpoint in this._breakpoints)
            {
                breakpoint.SaveAsXml(xml);
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// hit is a runtime breakpoint ID. Its location string is parsed into a throwaway
        /// breakpoint and matched by CodeLocation against the stored ones; the match gets BkpID =
        /// hit and a Hit event. An empty string, a failed parse, a negative line or no match
        /// changes nothing.
        /// </summary>
        public void SyncBreakpoints(int hit)
        {
            IECBreakpoint oldBkp;
            IntPtr iDStringValue = MW.GetIDStringValue(this.DebugManager.ClientID, this.DebugManager.Project.OnlineID, (uint)hit);
            // The native result is read as an ANSI string.
            string str = Marshal.PtrToStringAnsi(iDStringValue);
            if (!string.IsNullOrEmpty(str))
            {
                oldBkp = new IECBreakpoint(this, this._project);
                if (CompilerNode.ParseCodeLocation(str, oldBkp) && oldBkp.BkpLine >= 0)
                {
                    oldBkp = this.FindBreakpoint(oldBkp);
                    if (oldBkp != null)
                    {
                        oldBkp.BkpID = hit;
                        this.OnBreakpointEvent(BreakpointEvent.Hit, oldBkp);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the live collection; callers that delete while enumerating must copy it first,
        /// as DeleteAllBreakpoints does.
        /// </summary>
        public IEnumerable<IBreakpoint> AllBreakpoints
        {
            get
            {
                return this._breakpoints;
            }
        }

        public OnlineManager DebugManager
        {
            get
            {
                return this._dm;
            }
        }
    }
}

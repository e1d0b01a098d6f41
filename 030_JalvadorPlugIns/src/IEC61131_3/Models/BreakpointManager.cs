/*
 * Keeps the project's breakpoints and mirrors each one's enabled state into the running target
 * through MW.SetBreakpoint once an OnlineManager is connected. Adds, removes, hits and enable
 * changes are announced through BreakpointChanged, and adds and removes also raise a property
 * change for AllBreakpoints. ConnectToDebugManager has to come before AddBreakpoint or
 * SyncBreakpoints, which use DebugManager without a null check; until then, enable and disable
 * calls do nothing. Debug status changes and IsBkpEnabled changes both pass through
 * UpdateBreakpoint, which re-sends the state. Breakpoints are saved to and loaded from a
 * "Breakpoints" XML element through the BreakpointSerializer service.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Runtime.InteropServices;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.BaseLib;
using System.Xml;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.PlugIns.IEC61131_3.Properties;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class BreakpointManager : NotifyPropertyChangedBase, IBreakpointProvider
    {
        /// <summary>
        /// Null until ConnectToDebugManager; most target calls return early while it is null.
        /// </summary>
        private OnlineManager _dm;
        /// <summary>
        /// The only store of breakpoints, exposed directly as AllBreakpoints.
        /// </summary>
        private ObservableCollection<Breakpoint> _breakpoints = new ObservableCollection<Breakpoint>();
        /// <summary>
        /// Project given to breakpoints built in SyncBreakpoints and LoadFromXml; AddBreakpoint
        /// uses DebugManager.Project instead.
        /// </summary>
        private IECContainer _project;

        /// <summary>
        /// Element name written by SaveToXml and required by LoadFromXml.
        /// </summary>
        public const string s_keyBreakpoints = "Breakpoints";

        public BreakpointManager(IECContainer project)
        {
            _project = project;
        }
        public OnlineManager DebugManager
        {
            get
            {
                return _dm;
            }
        }

        public event BreakpointEventHandler BreakpointChanged;

        public IEnumerable<IBreakpoint> AllBreakpoints
        {
            get
            {
                return _breakpoints;
            }
        }

        /// <summary>
        /// Only clears the breakpoints on the target and resets their BkpID; IsBkpEnabled keeps its
        /// value, so a later status change can arm them again.
        /// </summary>
        public void DisableAllBreakpointsInExe()
        {
            if (DebugManager == null) return;
            if (DebugManager.CanSetBreakpoint)
            {
                foreach (Breakpoint b in _breakpoints)
                {
                    DisableBreakpointInExe(b);
                }
            }
        }
        /// <summary>
        /// Passes 0 as the enable flag so the target drops the breakpoint. The call result and the
        /// position and line returned by reference are ignored, and BkpID is reset to -1 whatever
        /// the outcome.
        /// </summary>
        public void DisableBreakpointInExe(Breakpoint bkp)
        {
            if (DebugManager == null) return;
            if (DebugManager.CanSetBreakpoint)
            {
                uint pos = (uint)bkp.BkpPos;
                uint line = (uint)bkp.GetLine(bkp.CodeLineBase);
                // We don't need to mark quad elements lines in breapoints:
                string l = CompilerNode.FormatSFCLocation(bkp, false);
                // "H" is sent only for network-relative breakpoints, otherwise an empty string.
                MW.SetBreakpoint(DebugManager.ClientID, DebugManager.Project.OnlineID, 0, bkp.BkpFile, l,
                    bkp.IsRelativeToNetwork ? "H" : string.Empty, ref pos, ref line);
                bkp.BkpID = -1;
            }
        }
        /// <summary>
        /// Sends IsBkpEnabled as 1 or 0, so calling this for a disabled breakpoint clears it on the
        /// target and still returns true.
        /// </summary>
        public bool EnableBreakpointInExe(Breakpoint bkp)
        {
            if (DebugManager == null) return false;
            if (DebugManager.CanSetBreakpoint)
            {
                uint pos = (uint)bkp.BkpPos;
                uint line = (uint)bkp.GetLine(bkp.CodeLineBase);
                // We don't need to mark quad elements lines in breapoints:
                string l = CompilerNode.FormatSFCLocation(bkp, false);
                uint bp_set_result = MW.SetBreakpoint(DebugManager.ClientID, DebugManager.Project.OnlineID, Convert.ToUInt32(bkp.IsBkpEnabled), 
                    bkp.BkpFile, l, bkp.IsRelativeToNetwork ? "H" : string.Empty, ref pos, ref line);
                // A nonzero result counts as a failure only for an enabled breakpoint; the
                // breakpoint is then marked disabled and unbound so the UI does not show it as
                // armed.
                if (bp_set_result != 0 && bkp.IsBkpEnabled)
                {
                    Logger.LogMessage(LogMessageType.Error, string.Format(Localizable.FormatCantSetBreakpointAt, bkp.CodeLocation), LogMessageSystemInfo.None);
                    bkp.IsBkpEnabled = false;
                    bkp.BkpID = -1;
                    return false;
                }
                // The online manager is told only when a breakpoint was actually armed.
                if (bkp.IsBkpEnabled) DebugManager.BreakpointRequested();
                return true;
            }
            // Reached when the target cannot take breakpoints at present.
            return false;
        }

        public void DeleteBreakpoint(IBreakpoint bp)
        {
            Breakpoint bkp = bp as Breakpoint;
            if (bkp == null) return;

            if (DebugManager == null) return; // Don't remove breakpoints when not connected (still define them)
            DisableBreakpointInExe(bkp);

            // Removed only after the target side is cleared, and only while connected.
            _breakpoints.Remove(bkp);
            OnBreakpointEvent(BreakpointEvent.Remove, bkp);
        }

        /// <summary>
        /// Works on a copy because DeleteBreakpoint removes from the collection being enumerated;
        /// while not connected nothing is deleted.
        /// </summary>
        public void DeleteAllBreakpoints()
        {
            List<IBreakpoint> breakpointsCopy = new List<IBreakpoint>();
            breakpointsCopy.AddRange(this.AllBreakpoints);
            foreach (IBreakpoint bkp in breakpointsCopy)
            {
                DeleteBreakpoint(bkp);
            }
        }

        /// <summary>
        /// From here on, every debug status change re-sends all breakpoints, and removing a program
        /// deletes the breakpoints in its file.
        /// </summary>
        public void ConnectToDebugManager(OnlineManager dm)
        {
            _dm = dm;
            _dm.DebugStatusChanged += new DebugStatusEventHandler(_dm_DebugStatusChanged);
            _dm.Project.RemoveProgram += new ProjectItemEventHandler(Project_RemoveProgram);
        }

        /// <summary>
        /// An existing breakpoint at the same location is reused rather than duplicated, and the
        /// enabled flag is applied to both new and reused ones. It is set after the PropertyChanged
        /// subscription so that a change of state can reach the target through bkp_PropertyChanged.
        /// </summary>
        public Breakpoint AddBreakpoint(CodeElement location, bool enabled)
        {
            Breakpoint bp = FindBreakpoint(location);
            if (bp == null)
            {
                bp = new Breakpoint(this, location, DebugManager.Project);
                _breakpoints.Add(bp);
                bp.PropertyChanged += bkp_PropertyChanged;
                OnBreakpointEvent(BreakpointEvent.Add, bp);
            }
            bp.IsBkpEnabled = enabled;
            return bp;
        }

        /// <summary>
        /// Linear search returning the first breakpoint with a case-insensitive equal program name
        /// and the same location.
        /// </summary>
        public Breakpoint FindBreakpoint(CodeElement location)
        {
            foreach (Breakpoint b in AllBreakpoints)
            {
                if (string.Compare(b.ProgramName, location.ProgramName, true) == 0 &&
                    b.HasSameLocation(location))
                {
                    return b;
                }
            }
            return null;
        }

        /// <summary>
        /// Translates a hit ID from the target into a stored breakpoint. The target's location
        /// string is parsed into a temporary breakpoint with line base 0. If parsing succeeds, the
        /// line is not negative and a stored breakpoint matches, that breakpoint gets the ID and a
        /// Hit event. Errors are logged, not thrown.
        /// </summary>
        public void SyncBreakpoints(int hit)
        {
            try
            {
                // The buffer stays locked while the returned pointer is copied into a managed
                // string.
                using (MW.LockStringValueBuffer())
                {
                    string bpLocation = Marshal.PtrToStringUni(MW.GetIDStringValue(DebugManager.ClientID, DebugManager.Project.OnlineID, (uint)hit));
                    if (!string.IsNullOrEmpty(bpLocation))
                    {
                        Breakpoint bpNew = new Breakpoint(this, _project, 0);
                        if (CompilerNode.ParseCodeLocation(bpLocation, 0, bpNew))
                        {
                            if (bpNew.GetLine(0) >= 0)
                            {
                                Breakpoint bpHit = FindBreakpoint(bpNew);
                                if (bpHit != null)
                                {
                                    bpHit.BkpID = hit;
                                    OnBreakpointEvent(BreakpointEvent.Hit, bpHit);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Exception, ex.Message, ex, LogMessageSystemInfo.None);
            }
        }

        public void LoadFromXml(XmlElement xml)
        {
            // The comparison is case-sensitive; any other element is ignored, and so are children
            // not named IECBreakpoint.
            if (string.Compare(xml.Name, s_keyBreakpoints) != 0) return;
            BreakpointSerializer serializer = ServiceManager.GetService<BreakpointSerializer>();
            foreach (XmlNode cur in xml.ChildNodes)
            {
                if (string.Compare(cur.Name, "IECBreakpoint") == 0)
                {
                    // Added only after loading succeeds, so a failed entry never reaches the list
                    // or raises Add.
                    Breakpoint bkp = new Breakpoint(this, _project, -1);
                    try
                    {
                        serializer.LoadFromXml(bkp, cur as XmlElement);
                        _breakpoints.Add(bkp);
                        bkp.PropertyChanged += bkp_PropertyChanged;
                        OnBreakpointEvent(BreakpointEvent.Add, bkp);
                    }
                    catch (Exception ) { } // keep going with other breakpoints
                }
            }
        }

        public void SaveToXml(XmlWriter xml)
        {
            BreakpointSerializer serializer = ServiceManager.GetService<BreakpointSerializer>();

            // The element is written even when there are no breakpoints.
            xml.WriteStartElement(s_keyBreakpoints);
            foreach (Breakpoint bkp in _breakpoints)
            {
                serializer.SaveAsXml(bkp, xml);
            }
            xml.WriteEndElement();
        }

        /// <summary>
        /// Iterates over a copy because UpdateBreakpoint raises events whose handlers run during
        /// the loop.
        /// </summary>
        private void _dm_DebugStatusChanged(object sender, DebugStatusChangeEventArgs e)
        {
            List<Breakpoint> scan = new List<Breakpoint>();
            scan.AddRange(_breakpoints);
            foreach (Breakpoint bkp in scan)
            {
                UpdateBreakpoint(bkp);
            }
        }

        private void bkp_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (string.Compare(e.PropertyName, "IsBkpEnabled") == 0)
            {
                Breakpoint bkp = sender as Breakpoint;
                UpdateBreakpoint(bkp);
            }
        }

        /// <summary>
        /// Breakpoints whose BkpFile equals the removed item's name, ignoring case, are collected
        /// first and deleted afterwards, since deleting changes the collection.
        /// </summary>
        private void Project_RemoveProgram(IECObject sender, ProjectItemEventArgs args)
        {
            List<Breakpoint> toRemove = new List<Breakpoint>();
            foreach (Breakpoint bkp in AllBreakpoints.OfType<Breakpoint>())
            {
                if (string.Compare(bkp.BkpFile, sender.ItemName, true) == 0)
                {
                    toRemove.Add(bkp);
                }
            }
            foreach (Breakpoint bkp in toRemove)
            {
                DeleteBreakpoint(bkp);
            }
        }

        /// <summary>
        /// The Enable event fires even when the target call failed or was skipped.
        /// </summary>
        private void UpdateBreakpoint(Breakpoint bkp)
        {
            if (bkp.IsBkpEnabled)
            {
                EnableBreakpointInExe(bkp);
            }
            else
            {
                DisableBreakpointInExe(bkp);
            }
            OnBreakpointEvent(BreakpointEvent.Enable, bkp);
        }

        /// <summary>
        /// Hit and Enable events reach only BreakpointChanged; AllBreakpoints change notice is
        /// raised just for Add and Remove.
        /// </summary>
        private void OnBreakpointEvent(BreakpointEvent e, Breakpoint bkp)
        {
            if (BreakpointChanged != null)
            {
                BreakpointChanged(this, new BreakpointEventArgs(bkp, e));
            }
            if (e == BreakpointEvent.Add || e == BreakpointEvent.Remove)
            {
                NotifyPropertyChanged("AllBreakpoints");
            }
        }
    }
}

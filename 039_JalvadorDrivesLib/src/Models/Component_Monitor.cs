/*
 * Builds and polls the list of drive monitors shown to the user. The constructor turns the
 * module's monitor descriptors into Monitor objects grouped by group id, recording each monitor's
 * default visibility. LoadMonitorsAndStartTrack then picks the monitors to display and the objects
 * to read, filtered by access mask, visibility and the ShowAllMonitors flag, and restarts polling
 * if it was running. Callers register trackers with BeginMonitoring and StopMonitoring, and a
 * DriveObjectPoller exists only while at least one tracker is registered. Settings are saved to
 * and loaded from XML; loading re-applies visibility and group expansion and rebuilds the tracked
 * list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// This component is tracker that every N seconds read the monitors values
    /// </summary>
    public class Component_Monitor : DriveComponent
    {
        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Monitor"; }
        }

        /// <summary>
        /// The monitors values that belongs to the drive
        /// </summary>
        public IEnumerable<Monitor> MonitorsValues => _parentMonitors;

        /// <summary>
        /// Objects that the poller and ManualUpdateMonitors read; a supported parent is read here
        /// as one object, while an unsupported parent contributes its children.
        /// </summary>
        private List<Monitor> _monitorObjectsToTrack = new List<Monitor>();

        private DriveObjectPoller _monitorPoller;
        private int _pollMonitorTimeoutMS;
        private MonitorResources _resources;
        /// <summary>
        /// The monitors that are displayed, exposed as MonitorsValues; rebuilt by
        /// LoadMonitorsAndStartTrack and reported through a MonitorsValues change notification.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<Monitor> _parentMonitors = new System.Collections.ObjectModel.ObservableCollection<Monitor>();
        private IEnumerable<ResourceManager> _valueResources;
        private bool _showAllParams;
        /// <summary>
        /// Every monitor built from the descriptors, both parents and sub-parameters; the source
        /// for each rebuild of the displayed and tracked lists.
        /// </summary>
        private List<Monitor> _monitorsConfigurations = new List<Monitor>();
        /// <summary>
        /// Default visibility keyed by (number, index); the first value recorded for a key is kept.
        /// Used when settings give no visibility list.
        /// </summary>
        private Dictionary<Tuple<uint, uint>, bool> _defaultMonitorData = new Dictionary<Tuple<uint, uint>, bool>();
        private List<MonitorsDriveValueGroup> _groups = new List<MonitorsDriveValueGroup>();
        private bool _isPeriodicUpdateEnabled = true;
        /// <summary>
        /// Registered callers that want polling; the list can hold the same tracker more than once
        /// and is only touched under _trackersLock.
        /// </summary>
        private List<object> _trackers = new List<object>();
        private object _trackersLock = new object();

        public Component_Monitor(Module module, int pollMonitorTimeoutMS, MonitorResources resources, IEnumerable<ResourceManager> valueResources = null, AsyncActionHelper asyncHelper = null)
            : base(Properties.Localizable.StrMonitor, module, ParameterLevels.None, asyncHelper)
        {
            _pollMonitorTimeoutMS = pollMonitorTimeoutMS;

            // Fails before any configuration is built when the module defines no monitor
            // descriptors.
            if (!module.ModuleData.MonitorDescritors.Any())
                throw new ApplicationException(Properties.Localizable.StrNoMonitorsDefined);
            _resources = resources;
            _valueResources = valueResources;

            // The tracked list is built before the empty-configuration check, so the check below
            // fails only after that build has run.
            LoadMonitorsConfiguration(_groups, _monitorsConfigurations);
            LoadMonitorsAndStartTrack();

            // Also fails when descriptors exist but none produced a monitor, for example because
            // none were supported or showable.
            if (_monitorsConfigurations.Count == 0)
                throw new ApplicationException(Properties.Localizable.StrNoMonitorsDefined);
        }

        public override bool Initialize()
        {
            //Load the arrays asynchronously at the Initialize function instead on the main thread.
            if (!_isInitialized)
            {
                // Queued only on the first call; reads each monitor's dependencies, and any
                // exception is logged so that reading stops at the failing monitor without
                // reaching the caller.
                _asyncHelper.AddAction((oc) =>
                {
                    try
                    {
                        foreach (var m in _monitorsConfigurations)
                        {
                            var dependencies = m.Dependencies;
                            if (dependencies != null)
                                this.Module.DataLink.ReadMultipleValues(dependencies, oc);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                    }
                }
                );
            }
            return base.Initialize();
        }

        /// <summary>
        /// Walks the descriptors in order, creating groups as needed and adding showable or
        /// sub-parameter monitors. A sub-parameter needs its parent Monitor first: the last parent
        /// is cached, then searched for among monitors already added, and only then built from a
        /// descriptor. Example: descriptors (5,1) and (5,2) in that order both resolve to the
        /// parent whose Index is 5; the second reuses the cached one without a search.
        /// </summary>
        protected virtual void LoadMonitorsConfiguration(List<MonitorsDriveValueGroup> groups, List<Monitor> monitorsConfigurations)
        {
            monitorsConfigurations.Clear();
            Monitor parent = null;
            foreach (var md in this.Module.ModuleData.MonitorDescritors)
            {
                //Identify supported
                var isSupported = this.Module.DataLink.IsObjectSupported(md);
                var groId = md.group;
                // Groups are shared by id, so every descriptor with the same group value lands in
                // one MonitorsDriveValueGroup.
                var gro = groups.FirstOrDefault(gr => gr.ID == groId);
                if (gro == null)
                {
                    gro = new MonitorsDriveValueGroup(md.group, this._resources);
                    groups.Add(gro);
                }

                //You add the monitors only when it is supported!
                if (md.showable || md.isSubParameter)
                {
                    // This is only for setting show all parameters to false           
                    var key = Tuple.Create(md.number, md.index);

                    // Parents are matched by Index against the descriptor's number, so all
                    // sub-parameters with the same number share one parent.
                    if (md.isSubParameter)
                    {
                        if (parent == null || parent.Index != md.number)
                        {
                            // Only top-level monitors (no parent) count as candidate parents.
                            parent = monitorsConfigurations.FirstOrDefault(m => !m.HasParent && m.Index == md.number);
                            if (parent == null)
                            {
                                deviceParameter_t parentMd = null;
                                //Known bug : if for some reason the parent arrives after of the child, the parent will be replaced
                                if (isSupported)
                                {
                                    // For a supported child the parent descriptor chosen is one
                                    // that is not supported, and for an unsupported child one that
                                    // is; this is the opposite of the child's own support.
                                    parentMd = this.Module.ModuleData.MonitorDescritors.FirstOrDefault(m => !m.isSubParameter && m.number == md.number &&
                                    !this.Module.DataLink.IsObjectSupported(m)
                                    );
                                }
                                else
                                {
                                    parentMd = this.Module.ModuleData.MonitorDescritors.FirstOrDefault(m => !m.isSubParameter && m.number == md.number &&
                                    this.Module.DataLink.IsObjectSupported(m)
                                    );
                                }

                                if (parentMd != null)
                                {
                                    // The default recorded here uses the child's key and visible
                                    // flag, guarded by the parent descriptor's showable flag.
                                    if (parentMd.showable && !_defaultMonitorData.ContainsKey(key))
                                        _defaultMonitorData.Add(key, md.visible);
                                    parent = new Monitor(this.Module, parentMd, null, gro, this._resources, _valueResources, false, null);
                                    monitorsConfigurations.Add(parent);
                                }
                            }
                        }
                    }
                    // A key already added, for example by the parent step above, keeps its first
                    // value.
                    if (md.showable && !_defaultMonitorData.ContainsKey(key))
                        _defaultMonitorData.Add(key, md.visible);

                    Monitor p = md.isSubParameter ? parent : null;
                    // For a top-level descriptor p is null; for a sub-parameter this is the
                    // support of its parent.
                    bool parentFormatTotaly = this.Module.DataLink.IsObjectSupported(p);
                    var monitor = new Monitor(this.Module, md, p, gro, this._resources, _valueResources, parentFormatTotaly, null);
                    // A monitor is kept if it or its parent is supported; for a sub-parameter of a
                    // supported parent, that also covers a child that is not supported itself.
                    if ((parentFormatTotaly | isSupported))
                        monitorsConfigurations.Add(monitor);
                }
            }
        }

        /// <summary>
        /// Updates the monitors configuration, Order, and visibility
        /// </summary>
        /// <param name="groupIdAndIsExpanded">Group id and if it is expanded if Null it expands all the groups</param>
        /// <param name="monitorsIndexSubIndex">monitors Indexes to be shown if its null it leaves as it was</param>
        internal void UpdateConfigurationFromSettings(IEnumerable<Tuple<uint, uint>> monitorsIndexSubIndex, Dictionary<uint, bool> groupIdAndIsExpanded)
        {
            foreach (var item in _groups)
            {
                // Groups missing from the dictionary, or all groups when it is null, are expanded.
                item.IsExpanded = groupIdAndIsExpanded != null && groupIdAndIsExpanded.ContainsKey(item.ID) ? groupIdAndIsExpanded[item.ID] : true;
            }

            foreach (var monitor in _monitorsConfigurations.Where((m) => m.Info.showable))
            {
                // With a list, a showable monitor is visible only if its (number, index) pair
                // appears in it; without one, the recorded default applies, and false if none was
                // recorded.
                if (monitorsIndexSubIndex != null)
                    //Check if Id is in the filter list.
                    monitor.IsVisible = monitorsIndexSubIndex.FirstOrDefault(m => m.Item1 == monitor.Info.number && m.Item2 == monitor.Info.index) != null;
                else
                {
                    var key = Tuple.Create(monitor.Info.number, monitor.Info.index);
                    monitor.IsVisible = _defaultMonitorData.ContainsKey(key) && _defaultMonitorData[key];
                }
            }
            LoadMonitorsAndStartTrack();
        }

        /// <summary>
        /// Resets the monitors settings to the default ones.
        /// </summary>
        public void ResetMonitorsSettings()
        {
            // Passing null for both resets visibility to the defaults and expands every group;
            // that call already rebuilds the tracked list, and the line after rebuilds it again.
            UpdateConfigurationFromSettings(null, null);
            LoadMonitorsAndStartTrack();
        }

        /// <summary>
        /// Loads the monitors to track where it is visible and there is no parent
        /// </summary>
        public void LoadMonitorsAndStartTrack()
        {
            // Both lists are rebuilt from scratch on every call.
            _monitorObjectsToTrack.Clear();
            _parentMonitors.Clear();

            var mask = this.Module.State.CurrentAccessMask;

            // Polling counts as running if a poller exists now, so it can be restarted after the
            // rebuild.
            bool running = (_monitorPoller != null);

            // A null tracker makes the queued stop dispose the poller whatever trackers are
            // registered.
            StopMonitoring(null);

            foreach (var mon in _monitorsConfigurations)
            {
                if (!mon.Info.mandatory)
                {
                    // A non-mandatory advanced monitor is skipped unless the current mask holds
                    // all of its bits. Example: advancedAccessMask 0b0110 with mask 0b0100 gives
                    // 0b0100, not equal, so it is skipped; mask 0b0111 gives 0b0110 and it stays.
                    if (mon.Info.isAdvancedParameter && ((mon.Info.advancedAccessMask & mask) != mon.Info.advancedAccessMask))
                        continue;
                }

                // An unsupported parent is shown as itself, but its children are read one by one
                // because the parent cannot be read as a whole.
                if (!this.Module.DataLink.IsObjectSupported(mon) && mon.HasChildren)
                {
                    if ((mon.IsVisible || ShowAllMonitors || mon.Info.mandatory) && mon.Info.showable)
                    {
                        _parentMonitors.Add(mon);
                        _monitorObjectsToTrack.AddRange(mon.Children);
                        continue;
                    }
                }

                // A supported parent is not shown itself; each shown child is displayed, and the
                // parent is read once if any child is shown.
                if (this.Module.DataLink.IsObjectSupported(mon) && mon.HasChildren)
                {
                    bool addParentToTrack = false;
                    foreach (var child in mon.Children)
                    {
                        if (child.IsVisible || ShowAllMonitors || mon.Info.mandatory)
                        {
                            _parentMonitors.Add(child);
                            addParentToTrack = true;
                        }
                    }
                    if (addParentToTrack)
                        _monitorObjectsToTrack.Add(mon);
                }
                else if (!mon.HasParent)
                {
                    // Top-level monitors without children are shown and read directly;
                    // sub-parameters reach neither list on this path, since they are handled
                    // through their parent.
                    if ((mon.IsVisible || ShowAllMonitors || mon.Info.mandatory) && mon.Info.showable)
                    {
                        _parentMonitors.Add(mon);
                        _monitorObjectsToTrack.Add(mon);
                    }
                }
            }

            // A restart goes through BeginMonitoring with a null tracker, which creates a poller
            // only if a tracker is still registered.
            NotifyPropertyChanged("MonitorsValues");
            if (running)
                BeginMonitoring(null);
        }
        /// <summary>
        /// Sets the groups high authority state.
        /// </summary>
        public void SetGroupsHighAuthorityState()
        {
            // Copies the module's current authority and access mask to every group, whether or not
            // it has displayed monitors.
            foreach (var g in _groups)
            {
                g.IsDriveInHighAuthority = this.Module.State.IsHighAuthority;
                g.DriveCurrentAccessMask = this.Module.State.CurrentAccessMask;
            }
        }

        /// <summary>
        /// Manual Updates the monitors values
        /// </summary>
        public void ManualUpdateMonitors()
        {
            // Runs the context overload on a separate thread with a new context.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                (SimpleCommunicationsContext oc) =>
                {
                    ManualUpdateMonitors(oc);
                },
                new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Manual Updates the monitors values
        /// </summary>
        public void ManualUpdateMonitors(Jalvador.CommunicationsLibrary.ICommunicationsContext oc)
        {
            // A failed read is logged and the loop continues with the next object.
            foreach (var o in _monitorObjectsToTrack)
            {
                try
                {
                    this.Module.DataLink.ReadObjectValue(o, oc);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
                }
            }
        }

        /// <summary>
        ///  Releases all resources used by this DriveComponent.
        /// </summary>
        public override void Dispose()
        {
            // The poller is disposed before the base dispose; trackers stay registered.
            if (_monitorPoller != null)
            {
                _monitorPoller.Dispose();
                _monitorPoller = null;
            }

            base.Dispose();
        }

        /// <summary>
        /// Accepts the visitor to iterate through the Component's hierarchy.
        /// See the visitor pattern to understand how this works.
        /// </summary>
        /// <param name="visitor">The dive component visitor</param>
        /// <returns>scoped result</returns>
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }

        /// <summary>
        /// Start polling the monitors
        /// </summary>
        /// <param name="tracker"></param>
        public void BeginMonitoring(object tracker)
        {
            var anyTracker = false;
            // The tracker snapshot is taken under the lock, while the poller is created later
            // inside the queued action.
            lock (_trackersLock)
            {
                if (tracker != null) _trackers.Add(tracker);
                anyTracker = _trackers.Any();
            }

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                (SimpleCommunicationsContext oc) =>
                {
                    // A poller is created only if a tracker is registered and none exists yet, so
                    // repeated calls do not create a second poller.
                    if (anyTracker && _monitorPoller == null)
                    {
                        _monitorPoller = new DriveObjectPoller(_monitorObjectsToTrack, this.Module.DataLink, this.Module.State, RalvaToObjectPollerPriority.High, _pollMonitorTimeoutMS);
                    }
                },
                new SimpleCommunicationsContext(), 1000);
        }
        /// <summary>
        /// Stop polling the monitors
        /// </summary>
        /// <param name="tracker"></param>
        public void StopMonitoring(object tracker)
        {
            var anyTracker = false;
            lock (_trackersLock)
            {
                // Remove drops one occurrence, so a tracker added twice must stop twice.
                if (tracker != null) _trackers.Remove(tracker);
                anyTracker = _trackers.Any();
            }

            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                (SimpleCommunicationsContext oc) =>
                {
                    if (_monitorPoller != null)
                    {
                        // A null tracker forces disposal; otherwise the poller is disposed only
                        // when no tracker remains.
                        if (tracker == null || !anyTracker)
                        {
                            _monitorPoller.Dispose();
                            _monitorPoller = null;
                        }
                    }
                },
                new SimpleCommunicationsContext(), 1000);
        }

        /// <summary>
        /// Gets if on the monitors view the automatic update should be enabled.
        /// </summary>
        public bool IsPeriodicUpdateEnabled
        {
            get { return _isPeriodicUpdateEnabled; }
            set
            {
                // Both properties raise change notifications only when the value actually changes.
                if (_isPeriodicUpdateEnabled != value)
                {
                    _isPeriodicUpdateEnabled = value;
                    NotifyPropertyChanged("IsPeriodicUpdateEnabled");
                }
            }
        }

        /// <summary>
        /// Gets or Sets if the monitors that doesn't have the "Visible" flag should be shown
        /// </summary>
        public bool ShowAllMonitors
        {
            get
            {
                return _showAllParams;
            }
            set
            {
                if (_showAllParams != value)
                {
                    _showAllParams = value;
                    NotifyPropertyChanged("ShowAllMonitors");
                }
            }
        }

        public XElement GetMonitorsSettings()
        {
            // Only displayed monitors are saved, and among them only those whose descriptor has
            // the visible flag, not the current IsVisible. Groups are taken from displayed
            // monitors, so a group with no displayed monitor is not saved.
            return new XElement("MonitorsSettings",
                new XAttribute("IsPeriodicUpdateEnabled", this.IsPeriodicUpdateEnabled),
                new XAttribute("ShowAllMonitors", this.ShowAllMonitors),
                //Monitors Order and Visibility
                new XElement("Monitors", this.MonitorsValues.Where(m => m.Info.visible).Select((m) =>
                  new XElement("Monitor",
                      new XAttribute("Index", m.Info.number),
                      new XAttribute("SubIndex", m.Info.index))
                  )),
                  //Groups Expansion info
                  new XElement("Groups",
                    this.MonitorsValues.GroupBy(m => m.Group)
                    .Select(gr => new XElement("Group",
                        new XAttribute("GroupId", gr.Key.ID),
                        new XAttribute("IsExpanded", gr.Key.IsExpanded))
                    )
                   )
            );
        }

        public void LoadMonitorsSettings(XElement settings)
        {
            if (settings == null)
                return;

            // The settings are read from a MonitorsSettings child of the given element; without it
            // only the rebuild at the end runs.
            var file = settings.Element("MonitorsSettings");
            if (file != null)
            {
                this.ShowAllMonitors = file.GetAttributeValueOrDefault("ShowAllMonitors", false);
                this.IsPeriodicUpdateEnabled = file.GetAttributeValueOrDefault("IsPeriodicUpdateEnabled", true);

                var monitors = file.Element("Monitors", true)?.Elements("Monitor", true);

                IEnumerable<Tuple<uint, uint>> monitorsOrderAndVisibility = null;
                if (monitors != null)
                {
                    // Missing Index or SubIndex attributes become 0.
                    monitorsOrderAndVisibility = monitors.Select(m => Tuple.Create(m.GetAttributeValueOrDefault("Index", 0U), m.GetAttributeValueOrDefault("SubIndex", 0U)));
                }

                var g = file.Element("Groups")?.Elements("Group", true);
                Dictionary<uint, bool> groupIdAndIsExpanded = null;
                if (g != null)
                {
                    // A missing GroupId becomes 0 and a missing IsExpanded becomes true;
                    // ToDictionary throws if two groups share an id.
                    groupIdAndIsExpanded = g.ToDictionary((m) => m.GetAttributeValueOrDefault<uint>("GroupId", 0), (m) => m.GetAttributeValueOrDefault<bool>("IsExpanded", true));
                }

                this.UpdateConfigurationFromSettings(monitorsOrderAndVisibility, groupIdAndIsExpanded);
            }

            // Runs even when no MonitorsSettings element was found, so the tracked list is always
            // rebuilt for a non-null element.
            this.LoadMonitorsAndStartTrack();
        }

        /// <summary>
        /// Contains every group created from the descriptors, including groups whose monitors were
        /// not added.
        /// </summary>
        public IEnumerable<DriveValueGroup> Groups => _groups;
    }
}

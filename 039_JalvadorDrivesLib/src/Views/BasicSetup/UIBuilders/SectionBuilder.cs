/*
 * Builds a section of the basic-setup view and keeps the sizes of related sections equal.
 * SectionBuilder wraps its child builders in a StackPanel, shown inside a GroupBox when there is
 * header text, and the header can list the parameter numbers. If the group names a shared height
 * or width group, the panel is registered with SectionResize; then the base class builds the
 * children into it. A top-level section turns on size notifications for its module and forces a
 * refresh. SectionResize is a per-module singleton registry of GroupMonitors, each holding
 * MonitorElements that watch SizeChanged and ask their monitor to raise every element's minimum
 * size to the largest actual size.
 */
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.BasicSetup;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Jalvador.DrivesLib.Views.BasicSetup.UIBuilders
{
    internal class SectionBuilder : UIBuilderBase
    {
        public SectionBuilder(UIBuilderContext context, BasicSetupParameterGroup group, IEnumerable<IUIBuilder> builders) : base(context)
        {
            Group = group;
    
            // The given builders are kept in their enumeration order; AddBuilder appends after
            // them.
            _builders.AddRange(builders);
        }

        public SectionBuilder(UIBuilderContext context, BasicSetupParameterGroup group) : base(context)
        {
            Group = group;
        }

        public void AddBuilder(IUIBuilder builder)
        {
            _builders.Add(builder);
        }

        public BasicSetupParameterGroup Group { get; }

        public override void Build(IAddChild panel, Module module)
        {
            // With no Group, children are built straight into the given panel with no wrapper,
            // header or size monitoring.
            IAddChild currentPanel = panel;

            if (Group != null)
            {
                string groupText = Group.Text;
                if (Group.ShowParameterNumberInHeader)
                {
                    IEnumerable<BasicSetupParameter> parameters = GetBuilderParameters();

                    if (parameters.Any())
                    {
                        // Parameters are sorted by Id then Index, and a negative Index drops the
                        // ".Index" part. For example, text "Motor" with parameters (Id "P1", Index
                        // 2) and (Id "P0", Index -1) gives "Motor (P0, P1.2)".
                        groupText = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", groupText,
                                                  string.Join(", ", parameters.OrderBy(item => item.Id)
                                                                              .ThenBy(item => item.Index)
                                                                              .Select(item => item.Index >= 0 ? string.Format(CultureInfo.InvariantCulture, "{0}.{1}", item.Id, item.Index) : item.Id)));
                    }
                }

                StackPanel stackPanel = new StackPanel()
                                            {
                                                Orientation = GetGroupOrientation(Group),
                                                Visibility = Visibility.Visible
                                            };
                // Makes this panel a shared-size scope, so Grid rows and columns using
                // SharedSizeGroup inside the section line up with each other.
                Grid.SetIsSharedSizeScope(stackPanel, true);
                
                currentPanel = stackPanel;

                // If ShareHeightGroup and ShareWidthGroup name the same group, both calls reach
                // the same GroupMonitor and element. The element's monitored type is then combined
                // into Width and Height.
                if (!String.IsNullOrWhiteSpace(Group.ShareHeightGroup))
                {
                    SectionResize.Instance.AddToMonitoring(module, Group.ShareHeightGroup, SectionResize.SizeMonitorType.Height, stackPanel);
                }

                if (!String.IsNullOrWhiteSpace(Group.ShareWidthGroup))
                {
                    SectionResize.Instance.AddToMonitoring(module, Group.ShareWidthGroup, SectionResize.SizeMonitorType.Width, stackPanel);
                }

                // Without header text, no GroupBox is made and dependences apply to the stack
                // panel itself.
                if (string.IsNullOrWhiteSpace(groupText))
                {
                    panel.AddChild(stackPanel);
                    ApplyDependences(Group, stackPanel, null, module);
                }
                else
                {
                    GroupBox groupBox = new GroupBox()
                                            {
                                                Header = groupText,
                                                Visibility = Visibility.Visible
                                            };
                    panel.AddChild(groupBox);
                    // The GroupBox shows the stack panel, and the children are built into that
                    // stack panel below.
                    groupBox.Content = currentPanel;
                    ApplyDependences(Group, groupBox, null, module);
                }
            }

            // Children are built into the inner stack panel when a Group exists, otherwise into
            // the caller's panel.
            base.Build(currentPanel, module);

            // A null Group also counts as top level. Nested sections built by base.Build above
            // have finished by this point, so the refresh covers their registered panels too.
            if (string.IsNullOrWhiteSpace(Group?.ParentGroupId))
            {
                SectionResize.Instance.EnableNotifications(module);
                SectionResize.Instance.ForceRefresh(module);
            }
        }

        private static Orientation GetGroupOrientation(BasicSetupParameterGroup group)
        {
            switch (group.Orientation)
            {
                case BasicSetupParameterGroup.GroupOrientation.Horizontal:
                    return Orientation.Horizontal;
                default:
                    return Orientation.Vertical;
            }
        }

        protected override void OnBuilderExecuting(IUIBuilder builder, IAddChild panel)
        {
            // Adds a separator before every child except the first. Hidden keeps the separator's
            // spacing without drawing a line.
            if ((Group?.AddSeparators ?? false) && _builders.Count > 1 && _builders.IndexOf(builder) > 0)
            {
                Separator separator = new Separator() { Visibility = Visibility.Hidden };
                panel.AddChild(separator);
            }

            base.OnBuilderExecuting(builder, panel);
        }
    }


    internal class SectionResize : Singleton<SectionResize>
    {
        [Flags]
        internal enum SizeMonitorType
        {
            None = 0,
            Width = 1,
            Height = 2,
            All = Width | Height
        };

        /// <summary>
        /// For each module, a list of GroupMonitors whose group names are unique, since
        /// AddToMonitoring reuses an existing monitor by name.
        /// </summary>
        private Dictionary<Module, List<GroupMonitor>> _monitoprs = new Dictionary<Module, List<GroupMonitor>>();

        internal void DisableNotifications(Module module)
        {
            if (_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                monitors.ForEach(item => item.DisableNotifications());
            }
        }

        internal void EnableNotifications(Module module) {

            if (_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                monitors.ForEach(item => item.EnableNotifications());
            }
        }


        /// <summary>
        /// Asks every group of the module to re-equalize both dimensions. Monitors whose
        /// notifications are still off ignore it.
        /// </summary>
        internal void ForceRefresh(Module module)
        {
            if (_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                monitors.ForEach(item => item.NotifySizeChanged(SizeMonitorType.All));
            }
        }

        internal void ClearMonitors(Module module)
        {
            if (module == null)
            {
                return;
            }

            if (_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                // Elements are unsubscribed from SizeChanged before the module's entry is dropped.
                monitors.ForEach(item => item.RemoveAll());
                _monitoprs.Remove(module);
            }
        }

        internal class MonitorElement : IDisposable
        {
            private GroupMonitor _monitor;

            internal FrameworkElement Element { get; }

            internal SizeMonitorType Type { get; set; }

            /// <summary>
            /// Subscribes to the element's SizeChanged at once. Type can be widened later by
            /// GroupMonitor.Add.
            /// </summary>
            internal MonitorElement(FrameworkElement element, SizeMonitorType type, GroupMonitor monitor)
            {
                Element = element;
                Type = type;
                this._monitor = monitor;

                SumbscribeForSizeChanged();
            }

            private void SumbscribeForSizeChanged()
            {
                Element.SizeChanged += Element_SizeChanged;
            }
            private void Element_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                var changed = SizeMonitorType.None;
                // Only a dimension that is both monitored and actually changed counts. For
                // example, a Height-only element whose width changes leaves changed at None, and
                // nothing is sent.
                if ((Type & SizeMonitorType.Height) == SizeMonitorType.Height && e.HeightChanged)
                {
                    changed |= SizeMonitorType.Height;
                }
                if ((Type & SizeMonitorType.Width) == SizeMonitorType.Width && e.WidthChanged)
                {
                    changed |= SizeMonitorType.Width;
                }
                if (changed != SizeMonitorType.None)
                {
                    NotifySizeChanged(sender as FrameworkElement, changed);
                }
            }

            private void UnsumbscribeForSizeChanged()
            {
                Element.SizeChanged -= Element_SizeChanged;
            }

            private void NotifySizeChanged(FrameworkElement element, SizeMonitorType type)
            {
                _monitor.NotifySizeChanged(type);
            }
            /// <summary>
            /// The update applies only when the requested dimension is also one this element
            /// monitors.
            /// </summary>
            internal void UpdateSize(double newValue, SizeMonitorType type)
            {
                if ((type & SizeMonitorType.Height) == SizeMonitorType.Height &&
                    (Type & SizeMonitorType.Height) == SizeMonitorType.Height)
                {
                    // An element smaller than the shared size is pinned to it. The element that
                    // already has that size gets MinHeight 0, so it can shrink again later. With
                    // heights 120 and 80, the 80 element gets MinHeight 120 and the 120 element
                    // gets 0.
                    if (Element.ActualHeight < newValue)
                    {
                        Element.MinHeight = newValue;
                    }
                    else
                    {
                        Element.MinHeight = 0;
                    }

                    // UpdateLayout applies the new minimum at once, so following reads of
                    // ActualHeight see it.
                    Element.UpdateLayout();
                }
                if ((type & SizeMonitorType.Width) == SizeMonitorType.Width &&
                    (Type & SizeMonitorType.Width) == SizeMonitorType.Width)
                {
                    if (Element.ActualWidth < newValue)
                    {
                        Element.MinWidth = newValue;
                    }
                    else
                    {
                        Element.MinWidth = 0;
                    }

                    Element.UpdateLayout();
                }
            }

            public void Dispose()
            {
                UnsumbscribeForSizeChanged();
            }
        }

        internal class GroupMonitor : IDisposable
        {
            private List<MonitorElement> _elements = new List<MonitorElement>();

            /// <summary>
            /// Starts true, so no equalizing happens until EnableNotifications is called for the
            /// module.
            /// </summary>
            private bool _ignoreNotification = true;

            internal bool HasElements => _elements.Count > 0;

            internal string GroupName { get; }

            internal GroupMonitor(string groupName)
            {
                GroupName = groupName;
            }

            internal void Add(FrameworkElement element, SizeMonitorType type)
            {
                // The same element registered twice, for height and then width, becomes one
                // MonitorElement whose Type holds both flags.
                MonitorElement me = _elements.Find(item => item.Element == element);
                if (me == null)
                {
                    me = new MonitorElement(element, type, this);
                    _elements.Add(me);
                }

                me.Type |= type;
            }

            public void RemoveAll()
            {
                // Clears the list first and disposes a snapshot, leaving the monitor empty before
                // elements unsubscribe.
                var copy = _elements.ToList();
                _elements.Clear();
                copy.ForEach(item => item.Dispose());
            }

            public void Remiove(FrameworkElement element)
            {
                var monitorElement = _elements.Find(item => item.Element == element);
                if (monitorElement != null)
                {
                    _elements.Remove(monitorElement);
                    monitorElement.Dispose();
                }
            }

            internal void DisableNotifications()
            {
                _ignoreNotification = true;
            }

            internal void EnableNotifications()
            {
                _ignoreNotification = false;
            }

            /// <summary>
            /// Changing MinWidth or MinHeight here raises SizeChanged on the elements, which calls
            /// back into this method. Disabling notifications first stops that recursion.
            /// </summary>
            internal void NotifySizeChanged(SizeMonitorType type)
            {
                if (_ignoreNotification)
                {
                    return;
                }
                DisableNotifications();
                
                try
                {
                    if ((type & SizeMonitorType.Width) == SizeMonitorType.Width)
                    {
                        // Minimums are reset and laid out again so ActualWidth shows each
                        // element's natural size. Without this, the previous shared minimum would
                        // keep the maximum from ever going down.
                        _elements.ForEach(item =>
                                              {
                                                  item.Element.MinWidth = 0;
                                                  item.Element.UpdateLayout();
                                              });

                        // The largest natural width becomes the shared width. For example, widths
                        // 200 and 150 give 200, and the 150 element gets MinWidth 200.
                        double newWidth = _elements.Max(item => item.Element.ActualWidth);
                        // A maximum of 0, as for elements not yet laid out, leaves every minimum
                        // at 0.
                        if (newWidth > 0)
                        {
                            _elements.ForEach(item => item.UpdateSize(newWidth, SizeMonitorType.Width));
                        }
                    }

                    if ((type & SizeMonitorType.Height) == SizeMonitorType.Height)
                    {
                        _elements.ForEach(item =>
                                              {
                                                  item.Element.MinHeight = 0;
                                                  item.Element.UpdateLayout();
                                              });

                        double newHeight = _elements.Max(item => item.Element.ActualHeight);
                        if (newHeight > 0)
                        {
                            _elements.ForEach(item => item.UpdateSize(newHeight, SizeMonitorType.Height));
                        }
                    }
                }
                finally
                {
                    // Re-enabling is queued on the dispatcher rather than done at once.
                    // SizeChanged events raised during this pass still find notifications off and
                    // are ignored.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => EnableNotifications()));
                }
            }

            public void Dispose()
            {
                _elements.ForEach(item => item.Dispose());
                _elements.Clear();
            }
        }

        /// <summary>
        /// Creates the module entry and the named GroupMonitor on first use. A new monitor ignores
        /// size changes until EnableNotifications runs for this module.
        /// </summary>
        public void AddToMonitoring(Module module, String group, SizeMonitorType monitoringType, FrameworkElement element)
        {
            if (!_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                monitors = new List<GroupMonitor>();
                _monitoprs.Add(module, monitors);
            }
        
            GroupMonitor gm = monitors.Find(item => item.GroupName == group);
            if (gm == null)
            {
                gm = new GroupMonitor(group);
                monitors.Add(gm);
            }

            gm.Add(element, monitoringType);
        }

        /// <summary>
        /// A group monitor is dropped once its last element is removed; the module entry stays even
        /// if its list becomes empty.
        /// </summary>
        public void RemoveMonitoring(Module module, String group, FrameworkElement element)
        {
            if (_monitoprs.TryGetValue(module, out List<GroupMonitor> monitors))
            {
                GroupMonitor gm = monitors.Find(item => item.GroupName == group);
                if (gm != null)
                {
                    gm.Remiove(element);
                    if (!gm.HasElements)
                    {
                        monitors.Remove(gm);
                    }
                }
            }
        }
    }
}

namespace Jalvador.SharedLibrary.UIBuilder.View.UIBuilders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Defines the element size monitoring type.
    /// </summary>
    public class ElementsSizeMonitor : IElementsSizeMonitor, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether this instance has monitors.
        /// </summary>
        /// <value>
        /// <c>True</c> if this instance has monitors; otherwise, <c>false</c>.
        /// </value>
        public bool HasMonitors
        {
            get
            {
                // A null monitor dictionary counts as having no monitors.
                return this._monitors?.Count > 0;
            }
        }

        /// <summary>
        /// Called when the UI Builders disabled notifications in heir c-Tor because there is no size change yet.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        internal void DisableNotifications(object groupMonitorsKey)
        {
            List<GroupMonitor> monitor;
            if (this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                // Groups start ignoring notifications, so builders re-disable them here while the
                // initial layout pass grows elements.
                monitor.ForEach(item => 
                {
                    item.DisableNotifications();
                });
            }
        }

        /// <summary>
        /// Called after the size change has been detected and the builder wants to listen for size changes.
        /// This is so because the size changes of elements are expansions and, in the beginning, they all get +1 for width and height.
        /// This can be removed by notifying ElementsSizeMonitor that there is no size change detected yet.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        public void EnableNotifications(object groupMonitorsKey)
        {
            List<GroupMonitor> monitor;
            if (this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                monitor.ForEach(item =>
                {
                    item.EnableNotifications();
                });
            }
        }

        /// <summary>
        /// Forces the refresh for the specified group monitor key.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        public void ForceRefresh(object groupMonitorsKey)
        {
            List<GroupMonitor> monitor;
            if (this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                monitor.ForEach(item =>
                {
                    // Forcing with All recomputes both width and height, but does nothing for
                    // groups whose notifications are currently ignored.
                    item.NotifySizeChanged(SizeMonitorType.All);
                });
            }
        }

        /// <summary>
        /// Forces the refresh.
        /// </summary>
        public void ForceRefresh()
        {
            // The keys are copied so the dictionary can change while each group is refreshed.
            foreach (var item in this._monitors.Keys.ToList())
            {
                this.ForceRefresh(item);
            }
        }

        /// <summary>
        /// Clears the monitors by key.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        public void ClearMonitors(object groupMonitorsKey)
        {
            // A null key is ignored here, while the other methods pass it to the dictionary, which
            // throws on null.
            if (groupMonitorsKey == null)
            {
                return;
            }

            List<GroupMonitor> monitor;
            if (this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                monitor.ForEach(item =>
                {
                    item.RemoveAll();
                });

                // Elements are unsubscribed before the key is removed, so no handler stays
                // attached to a removed group.
                this._monitors.Remove(groupMonitorsKey);
            }
        }

        /// <summary>
        /// Adds the element to monitoring.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        /// <param name="group">The group.</param>
        /// <param name="monitoringType">Type of the monitoring.</param>
        /// <param name="element">The element.</param>
        public void AddToMonitoring(object groupMonitorsKey, string group, SizeMonitorType monitoringType, FrameworkElement element)
        {
            List<GroupMonitor> monitor;
            if (!this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                monitor = new List<GroupMonitor>();
                this._monitors.Add(groupMonitorsKey, monitor);
            }

            // Groups are matched by name within a key; the same name under another key is a
            // separate group.
            var gmonitor = monitor.Find(item => item.GroupName == group);
            if (gmonitor == null)
            {
                gmonitor = new GroupMonitor(group);
                monitor.Add(gmonitor);
            }

            // Adding an element that is already present does not subscribe twice; its monitoring
            // type is OR-ed with the new one.
            gmonitor.Add(element, monitoringType);
        }

        /// <summary>
        /// Removes the element from monitoring.
        /// </summary>
        /// <param name="groupMonitorsKey">The group monitors key.</param>
        /// <param name="group">The group.</param>
        /// <param name="element">The element.</param>
        public void RemoveMonitoring(object groupMonitorsKey, string group, FrameworkElement element)
        {
            List<GroupMonitor> monitor;
            if (this._monitors.TryGetValue(groupMonitorsKey, out monitor))
            {
                var gmonitor = monitor.Find(item => item.GroupName == group);
                if (gmonitor != null)
                {
                    gmonitor.Remove(element);
                    if (!gmonitor.HasElements)
                    {
                        // Empty groups are dropped, but the key stays in the dictionary even if
                        // its list becomes empty.
                        monitor.Remove(gmonitor);
                    }
                }
            }
        }

        /// <summary>
        /// Clears all monitors.
        /// </summary>
        public void Dispose()
        {
            // The keys are copied because ClearMonitors removes entries from the dictionary being
            // enumerated.
            foreach (var item in this._monitors.Keys.ToList())
            {
                this.ClearMonitors(item);
            }
        }

        /// <summary>
        /// The dictionary container for monitors
        /// </summary>
        private readonly Dictionary<object, List<GroupMonitor>> _monitors = new Dictionary<object, List<GroupMonitor>>();

        /// <summary>
        /// The single element within a group
        /// </summary>
        internal class MonitorElement : IDisposable
        {
            /// <summary>
            /// The group monitor
            /// </summary>
            private GroupMonitor _monitor;

            /// <summary>
            /// Gets the element.
            /// </summary>
            /// <value>
            /// The element.
            /// </value>
            internal FrameworkElement Element { get; }

            /// <summary>
            /// Gets or sets the Type.
            /// </summary>
            /// <value>
            /// The Type.
            /// </value>
            internal SizeMonitorType Type { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="MonitorElement"/> class.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="type">The type.</param>
            /// <param name="monitor">The monitor.</param>
            internal MonitorElement(FrameworkElement element, SizeMonitorType type, GroupMonitor monitor)
            {
                this.Element = element;
                this.Type = type;
                this._monitor = monitor;

                this.SubscribeForSizeChanged();
            }

            /// <summary>
            /// Subscribes for size changed events.
            /// </summary>
            private void SubscribeForSizeChanged()
            {
                this.Element.SizeChanged += this.Element_SizeChanged;
            }

            /// <summary>
            /// Elements the size changed event handler.
            /// </summary>
            /// <param name="sender">The sender.</param>
            /// <param name="e">The <see cref="SizeChangedEventArgs" /> instance containing the event data.</param>
            private void Element_SizeChanged(object sender, SizeChangedEventArgs e)
            {
                // Only the dimensions this element is monitored for trigger a group update.
                var changed = default(SizeMonitorType);
                if ((this.Type & SizeMonitorType.Height) == SizeMonitorType.Height && e.HeightChanged)
                {
                    changed |= SizeMonitorType.Height;
                }

                if ((this.Type & SizeMonitorType.Width) == SizeMonitorType.Width && e.WidthChanged)
                {
                    changed |= SizeMonitorType.Width;
                }

                if (changed != default(SizeMonitorType))
                {
                    this.NotifySizeChanged(changed);
                }
            }

            /// <summary>
            /// Unsubscribes for size changed events.
            /// </summary>
            private void UnsubscribeForSizeChanged()
            {
                this.Element.SizeChanged -= this.Element_SizeChanged;
            }

            /// <summary>
            /// Notifies the size changed.
            /// </summary>
            /// <param name="type">The type.</param>
            private void NotifySizeChanged(SizeMonitorType type)
            {
                // After Dispose the monitor is null, so a late size event is ignored.
                this._monitor?.NotifySizeChanged(type);
            }

            /// <summary>
            /// Updates the size.
            /// </summary>
            /// <param name="newValue">The new value.</param>
            /// <param name="type">The type.</param>
            internal void UpdateSize(double newValue, SizeMonitorType type)
            {
                if ((type & SizeMonitorType.Height) == SizeMonitorType.Height && (this.Type & SizeMonitorType.Height) == SizeMonitorType.Height)
                {
                    // An element smaller than the group maximum is raised to it; the largest
                    // element gets MinHeight 0 and keeps its natural size. For example, heights 20
                    // and 30 give the first a MinHeight of 30 and the second 0.
                    if (this.Element.ActualHeight < newValue)
                    {
                        this.Element.MinHeight = newValue;
                    }
                    else
                    {
                        this.Element.MinHeight = 0;
                    }

                    // Layout is run at once so the next element read sees the updated size.
                    this.Element.UpdateLayout();
                }

                if ((type & SizeMonitorType.Width) == SizeMonitorType.Width && (this.Type & SizeMonitorType.Width) == SizeMonitorType.Width)
                {
                    if (this.Element.ActualWidth < newValue)
                    {
                        this.Element.MinWidth = newValue;
                    }
                    else
                    {
                        this.Element.MinWidth = 0;
                    }

                    this.Element.UpdateLayout();
                }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                this.UnsubscribeForSizeChanged();
                this._monitor = null;
            }
        }

        /// <summary>
        /// The group of elements
        /// </summary>
        internal class GroupMonitor : IDisposable
        {
            /// <summary>
            /// Determines whether this instance has elements.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance has elements; otherwise, <c>false</c>.
            /// </value>
            internal bool HasElements => this._elements.Count > 0;

            /// <summary>
            /// The collection of all Elements that are part of one monitoring group
            /// </summary>
            private readonly List<MonitorElement> _elements = new List<MonitorElement>();

            /// <summary>
            /// Gets the name of the group.
            /// </summary>
            /// <value>
            /// The name of the group.
            /// </value>
            internal string GroupName { get; }

            /// <summary>
            /// When true it is ignoring each size change because the monitors are disabled for the time being
            /// </summary>
            private bool _ignoreNotification = true;

            /// <summary>
            /// Initializes a new instance of the <see cref="GroupMonitor" /> class.
            /// </summary>
            /// <param name="groupName">Name of the group.</param>
            internal GroupMonitor(string groupName)
            {
                this.GroupName = groupName;
            }

            /// <summary>
            /// Add the specified element to the internal collection of elements.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="type">The type.</param>
            internal void Add(FrameworkElement element, SizeMonitorType type)
            {
                var monitor = this._elements.Find(item => item.Element == element);
                if (monitor == null)
                {
                    monitor = new MonitorElement(element, type, this);
                    this._elements.Add(monitor);
                }

                // Type is OR-ed, so an element first added for Width and later for Height is
                // monitored for both.
                monitor.Type |= type;
            }

            /// <summary>
            /// Unsubscribes from all elements and removes all of them from the internal collection.
            /// </summary>
            public void RemoveAll()
            {
                if (!this._elements.Any())
                {
                    return;
                }

                // The list is copied and cleared before disposing, so the element collection is
                // already empty while the monitors unsubscribe.
                var list = this._elements.ToList();
                this._elements.Clear();

                list.ForEach(item => item.Dispose());
            }

            /// <summary>
            /// Unsubscribes from an element and removes it from the internal collection.
            /// </summary>
            /// <param name="element">The element.</param>
            public void Remove(FrameworkElement element)
            {
                var monitor = this._elements.Find(item => item.Element == element);
                if (monitor != null)
                {
                    this._elements.Remove(monitor);
                    monitor.Dispose();
                }
            }

            /// <summary>
            /// Disables the notifications.
            /// </summary>
            internal void DisableNotifications()
            {
                this._ignoreNotification = true;
            }

            /// <summary>
            /// Enables the notifications.
            /// </summary>
            internal void EnableNotifications()
            {
                this._ignoreNotification = false;
            }

            /// <summary>
            /// Notifies the size changed and takes the same action for all elements.
            /// </summary>
            /// <param name="type">The type.</param>
            internal void NotifySizeChanged(SizeMonitorType type)
            {
                if (this._ignoreNotification)
                {
                    return;
                }

                // Notifications are turned off while this method resizes elements, because the
                // resizing raises SizeChanged events that would otherwise start this method again.
                this.DisableNotifications();
                try
                {
                    if ((type & SizeMonitorType.Width) == SizeMonitorType.Width)
                    {
                        // Get the maximum and resize
                        this._elements.ForEach(item =>
                        {
                            // Minimums are reset first so the maximum is taken from natural sizes;
                            // otherwise an earlier maximum would stick and elements could never
                            // shrink.
                            item.Element.MinWidth = 0;
                            item.Element.UpdateLayout();
                        });
                        // Max throws on an empty group; a zero result means nothing is laid out
                        // yet, so no sizes are changed.
                        var newWidth = this._elements.Max(item => item.Element.ActualWidth);
                        if (newWidth > 0)
                        {
                            this._elements.ForEach(item =>
                            {
                                item.UpdateSize(newWidth, SizeMonitorType.Width);
                            });
                        }
                    }

                    if ((type & SizeMonitorType.Height) == SizeMonitorType.Height)
                    {
                        // Get the maximum and resize
                        this._elements.ForEach(item =>
                        {
                            item.Element.MinHeight = 0;
                            item.Element.UpdateLayout();
                        });
                        var newHeight = this._elements.Max(item => item.Element.ActualHeight);
                        if (newHeight > 0)
                        {
                            this._elements.ForEach(item =>
                            {
                                item.UpdateSize(newHeight, SizeMonitorType.Height);
                            });
                        }
                    }
                }
                finally
                {
                    // Notifications are turned back on later through the dispatcher, after the
                    // SizeChanged events raised by this update have run, so those events are
                    // ignored instead of causing a loop.
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                    {
                        this.EnableNotifications();
                    }));
                }
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                this._elements.ForEach(item => item.Dispose());
                this._elements.Clear();
            }
        }
    }
}

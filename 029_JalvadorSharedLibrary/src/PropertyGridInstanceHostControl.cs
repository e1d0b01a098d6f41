/*
 * Extends the property grid so it builds its own descriptor lists from the objects being edited.
 * Instance and Instances are kept in sync; changing Instances or either provider delegate
 * schedules a deferred re-coercion of PropertyDescriptorsSource or EventDescriptorsSource. The
 * static constructor overrides those properties' metadata with coerce callbacks. When a provider
 * is set, they replace the source with the provider's result for Instances. The inherited change
 * handling then disposes the previous descriptors. Static helpers compute the members shared by
 * every selected object, one array of matching descriptors per member.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class PropertyGridInstanceHostControl : PropertyGridControl
    {
        #region Dependency properties

        public static readonly DependencyProperty InstanceProperty
            = DependencyProperty.Register(nameof(Instance),
            typeof(object), typeof(PropertyGridInstanceHostControl));

        public object Instance
        {
            get { return GetValue(InstanceProperty); }
            set { SetValue(InstanceProperty, value); }
        }

        public static readonly DependencyProperty InstancesProperty
            = DependencyProperty.Register(nameof(Instances),
            typeof(object[]), typeof(PropertyGridInstanceHostControl));

        public object[] Instances
        {
            get { return GetValue(InstancesProperty) as object[]; }
            set { SetValue(InstancesProperty, value); }
        }

        public static readonly DependencyProperty PropertyDescriptorsProviderProperty
            = DependencyProperty.Register(nameof(PropertyDescriptorsProvider),
            typeof(PropertyItemDescriptorsProviderDelegate), typeof(PropertyGridInstanceHostControl));

        /// <summary>
        /// Installed through the metadata override in the static constructor, so it runs on every
        /// CoerceValue request from the deferred updater.
        /// </summary>
        private static object CoercePropertyDescriptorsSourceCallback(
            DependencyObject d, object baseValue)
        {
            var overrideObj = d as PropertyGridInstanceHostControl;
            if (overrideObj != null)
            {
                return overrideObj.CreatePropertyDescriptorsSource(baseValue);
            }
            return baseValue;
        }

        /// <summary>
        /// A set provider takes precedence over any locally assigned source. Without one, the
        /// assigned value is kept.
        /// </summary>
        private object CreatePropertyDescriptorsSource(object baseValue)
        {
            if (PropertyDescriptorsProvider != null)
            {
                return PropertyDescriptorsProvider(this.Instances);
            }
            return baseValue;
        }

        public PropertyItemDescriptorsProviderDelegate PropertyDescriptorsProvider
        {
            get { return GetValue(PropertyDescriptorsProviderProperty) as PropertyItemDescriptorsProviderDelegate; }
            set { SetValue(PropertyDescriptorsProviderProperty, value); }
        }

        public static readonly DependencyProperty EventDescriptorsProviderProperty
            = DependencyProperty.Register(nameof(EventDescriptorsProvider),
            typeof(EventItemDescriptorsProviderDelegate), typeof(PropertyGridInstanceHostControl));

        private static object CoerceEventDescriptorsSourceCallback(
            DependencyObject d, object baseValue)
        {
            var overrideObj = d as PropertyGridInstanceHostControl;
            if (overrideObj != null)
            {
                return overrideObj.CreateEventDescriptorsSource(baseValue);
            }
            return baseValue;
        }

        private object CreateEventDescriptorsSource(object baseValue)
        {
            if (EventDescriptorsProvider != null)
            {
                return EventDescriptorsProvider(this.Instances);
            }
            return baseValue;
        }

        public EventItemDescriptorsProviderDelegate EventDescriptorsProvider
        {
            get { return GetValue(EventDescriptorsProviderProperty) as EventItemDescriptorsProviderDelegate; }
            set { SetValue(EventDescriptorsProviderProperty, value); }
        }

        #endregion

        /// <summary>
        /// Adds coerce callbacks to the inherited source properties for this type only, keeping a
        /// null default.
        /// </summary>
        static PropertyGridInstanceHostControl()
        {
            PropertyDescriptorsSourceProperty.OverrideMetadata(typeof(PropertyGridInstanceHostControl),
                new FrameworkPropertyMetadata(
                    null,
                    new CoerceValueCallback(CoercePropertyDescriptorsSourceCallback)));

            EventDescriptorsSourceProperty.OverrideMetadata(typeof(PropertyGridInstanceHostControl),
                new FrameworkPropertyMetadata(
                    null,
                    new CoerceValueCallback(CoerceEventDescriptorsSourceCallback)));
        }

        /// <summary>
        /// One updater per target property, each coalescing its own requests.
        /// </summary>
        public PropertyGridInstanceHostControl()
        {
            _propertiesUpdater = new DeferredUpdater(this, PropertyDescriptorsSourceProperty);
            _eventsUpdater = new DeferredUpdater(this, EventDescriptorsSourceProperty);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            switch (e.Property.Name)
            {
                // Mirrors a single Instance into Instances unless it is already the first element.
                // This uses reference comparison, which stops the two cases from bouncing back and
                // forth. Setting Instance to null clears Instances.
                case nameof(Instance):
                    {
                        var value = e.NewValue;
                        var instances = this.Instances;

                        if (instances == null || instances.Length == 0 || instances[0] != value)
                        {
                            this.Instances = value == null ? null : new object[] { value };
                        }
                    }
                    break;

                // Takes the first element as Instance. A null or empty array leaves Instance as it
                // was. For example, setting Instances to [A, B] sets Instance to A; the Instance
                // case then sees instances[0] == A and stops.
                case nameof(Instances):
                    {
                        var value = e.NewValue as object[];

                        if (value != null && value.Length > 0 && this.Instance != value[0])
                        {
                            this.Instance = value[0];
                        }

                        DeferredUpdateProperties();
                        DeferredUpdateEvents();
                    }
                    break;

                case nameof(PropertyDescriptorsProvider):
                    DeferredUpdateProperties();
                    break;

                case nameof(EventDescriptorsProvider):
                    DeferredUpdateEvents();
                    break;
            }
        }

        public void DeferredUpdateProperties()
        {
            _propertiesUpdater.DeferredUpdate();
        }

        public void DeferredUpdateEvents()
        {
            _eventsUpdater.DeferredUpdate();
        }

        /// <summary>
        /// Intersects properties across instances with TypeDescriptor and descriptor Equals,
        /// optionally filtered per instance.
        /// </summary>
        public static IEnumerable<PropertyDescriptor[]> CreatePropertyIntersectionCollection(
            object[] instances, System.Func<object, PropertyDescriptor, bool> filter)
        {
            return CreateMemberIntersectionCollection<object, PropertyDescriptor>(
                instances,
                obj => TypeDescriptor.GetProperties(obj).OfType<PropertyDescriptor>(),
                (l, r) => l.Equals(r), filter);
        }

        public static IEnumerable<EventDescriptor[]> CreateEventIntersectionCollection(
            object[] instances, System.Func<object, EventDescriptor, bool> filter)
        {
            return CreateMemberIntersectionCollection<object, EventDescriptor>(
                instances,
                obj => TypeDescriptor.GetEvents(obj).OfType<EventDescriptor>(),
                (l, r) => l.Equals(r), filter);
        }

        /// <summary>
        /// Returns null for a null or empty instance array. It throws when any instance is null or
        /// the provider is null. A null filter keeps every member.
        /// </summary>
        public static IEnumerable<TO[]> CreateMemberIntersectionCollection<TI, TO>(
            TI[] instances, System.Func<TI, IEnumerable<TO>> provider,
            System.Func<TO, TO, bool> equalityChecker, System.Func<TI, TO, bool> filter)
        {
            if (instances == null || instances.Length == 0)
            {
                return null;
            }

            if (instances.Any(obj => obj == null))
            {
                throw new System.ArgumentException(Properties.Localizable.StrSomeOrAllOfTheInstancesAreNull,
                    nameof(instances));
            }

            if (provider == null)
            {
                throw new System.ArgumentNullException(nameof(provider));
            }

            // Materializes each instance's filtered members once, so the provider and filter are
            // not re-run for every comparison below.
            var sInstances = instances.Select(obj => new { Instance = obj, PDC = provider(obj)
                .Where(pd => filter == null || filter(obj, pd)).ToList() }).ToList();

            // Picks the instance with the most members as the reference list. Strict < means the
            // first one wins a tie. Results follow that instance's member order.
            var leastIntersectionFramework = sInstances[0];
            for (int i = 1; i < instances.Length; i++)
            {
                if (leastIntersectionFramework.PDC.Count < sInstances[i].PDC.Count)
                {
                    leastIntersectionFramework = sInstances[i];
                }
            }

            // Null here only when the reference, and so every instance, has no members.
            if (leastIntersectionFramework.PDC.Count == 0)
            {
                return null;
            }

            // Keeps a reference member only if every instance has an equal one. Each array holds
            // the matching descriptor of each instance in instance order. For example, if A has
            // {X, Y} and B has {Y, Z, W}, B is the reference and the result is [[A.Y, B.Y]]. With
            // nothing shared, an empty list is returned, not null.
            if (sInstances.Count > 1)
            {
                var list = new List<TO[]>();
                foreach (var pd in leastIntersectionFramework.PDC)
                {
                    if (sInstances.All(pdc => pdc.PDC.Any(pd_ => equalityChecker(pd_, pd))))
                    {
                        var collection = sInstances.Select(pdc => pdc.PDC.FirstOrDefault(pd_ => equalityChecker(pd_, pd))).ToArray();
                        list.Add(collection);
                    }
                }

                return list;
            }
            else
            {
                // With one instance, each member becomes a one-element array.
                return leastIntersectionFramework.PDC.Select(pd => new TO[] { pd }).ToList();
            }
        }

        private DeferredUpdater _propertiesUpdater;
        private DeferredUpdater _eventsUpdater;

        // Used to execute delayed action on a DependencyProperty,
        // avoiding invalidating the value before its DependencyObject (this) has been completely initialized.
        private class DeferredUpdater
        {
            public DeferredUpdater(DependencyObject obj, DependencyProperty prop)
            {
                _object = obj;
                _property = prop;
            }

            public void DeferredUpdate()
            {
                if (_notDeferredYet)
                {
                    // Cleared before the queued action runs and reset at its start, before
                    // coercing. A request raised during coercion therefore queues a new pass
                    // instead of being dropped.
                    _notDeferredYet = false;
                    _object.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        _notDeferredYet = true;
                        _object.CoerceValue(_property);
                    }));
                }
            }

            private DependencyProperty _property;
            private DependencyObject _object;
            private bool _notDeferredYet = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The FindReplaceTextParams class contains all the values used to 
    /// locate and replace text within a project.
    /// </summary>
    public class FindReplaceTextParams : FindReplaceTextParamsBase
    {
        /// <summary>
        /// Wrapper for target <see cref="IProjectItemDescriptor"/> objects, adding selection status.
        /// </summary>
        public class ProjectItemDescriptorType : System.ComponentModel.INotifyPropertyChanged
        {
            bool _isSelected;
            public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

            protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
            {
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Initializes a <see cref="ProjectItemDescriptorType"/> with the specified <see cref="IProjectItemDescriptor"/>.
            /// </summary>
            /// <param name="descriptor"></param>
            public ProjectItemDescriptorType(IProjectItemDescriptor descriptor)
            {
                _descriptor = descriptor;
            }

            /// <summary>
            /// Gets or sets whether or not the file type should be search.
            /// Defaults to <see langword="false"/>.
            /// </summary>
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    // Raises PropertyChanged only on a real change, so bound views are not
                    // refreshed by repeated writes of the same value.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            readonly IProjectItemDescriptor _descriptor;
            /// <summary>
            /// Gets the wrapped <see cref="IProjectItemDescriptor"/>.
            /// </summary>
            public IProjectItemDescriptor Descriptor => _descriptor;
        }

        /// <summary>
        /// Nested static class so the descriptor registry is queried lazily, on first access to the
        /// list rather than when the outer type loads.
        /// </summary>
        private static class DescriptorItemsContainer
        {
            static DescriptorItemsContainer()
            {
                // Built once per process on first use: only unencrypted types the user can view,
                // each starting selected, so the shared selection state survives across every
                // parameter object.
                DescriptorItems = new List<ProjectItemDescriptorType>(RegistryProjectItemDescriptors.DescriptorsOfSupportedTypes(null).Where(d => d.Type.IsEncrypted() == false && d.IsCapabilityEnabled(ProjectItemTypeCapabilities.UserCanView)).Select(d => new ProjectItemDescriptorType(d) { IsSelected = true }));
            }

            internal static List<ProjectItemDescriptorType> DescriptorItems { get; }
        }

        /// <summary>
        /// Gets the <see cref="IProjectItemDescriptor"/> objects searchable in the current program mode.
        /// </summary>
        public static IEnumerable<ProjectItemDescriptorType> DescriptorItems
        {
            get
            {
                if (MPSingletons.Controller?.IsInChannelMode == true)
                {
                    // Filtered on each read against the current controller, so the set changes
                    // with the controller; outside channel mode nothing is searchable.
                    return DescriptorItemsContainer.DescriptorItems.Where(i => RegistryProjectItemDescriptors.IsSupportedType(i.Descriptor.Type, MPSingletons.Controller));
                }

                return Enumerable.Empty<ProjectItemDescriptorType>();
            }
        }

        IEnumerable<IProjectItemDescriptor>? _targetItemTypes;
        public IEnumerable<IProjectItemDescriptor> TargetItemTypes
        {
            // Until a value is set explicitly, this reflects the shared selection live, so
            // toggling IsSelected on a descriptor changes the targets without raising a
            // notification here.
            get => _targetItemTypes ??
                DescriptorItems.Where(i => i.IsSelected).Select(i => i.Descriptor);

            set
            {
                // Compares by reference only, so assigning a new sequence with the same items
                // still notifies; setting null returns to the shared selection.
                if (value != _targetItemTypes)
                {
                    _targetItemTypes = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}

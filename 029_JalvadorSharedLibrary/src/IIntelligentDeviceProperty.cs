/*
 * A named, grouped device value with change notification, shown in lists and optionally edited in
 * place or through an attached editor. It is refreshed through Update with a communications
 * context, and AddRef sits beside Dispose.
 */
using System;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentDeviceProperty : INotifyPropertyChanged, IDisposable
    {
        void AddRef();
        string DisplayName { get; }
        string ID { get; }
        string GroupName { get; }
        /// <summary>
        /// Typed as object, so callers cast it, and HasValue should be checked before relying on
        /// it.
        /// </summary>
        object Value { get; set; }
        bool SupportsInPlaceEdit { get; }
        bool HasValue { get; }
        bool IsVisible { get; }
        bool Showable { get; }
        IIntelligentDevicePropertyEditor Editor { get; }
        bool AutoUpdate { get; }
        void Update(ICommunicationsContext context);
    }
}

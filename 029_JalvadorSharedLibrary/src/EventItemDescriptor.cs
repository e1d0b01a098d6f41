/*
 * Describes one event shared by several objects. It keeps the descriptor array that is passed to
 * the base class and reports the first descriptor's event type, so the array needs at least one
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
namespace Jalvador.SharedLibrary
{
    public class EventItemDescriptor : MemberItemDescriptor, IEventItemDescriptor
    {
        #region Private data

        EventDescriptor[] _descriptors;

        #endregion

        public EventItemDescriptor(object[] objects, EventDescriptor[] descriptors)
            : base(objects, descriptors)
        {
            _descriptors = descriptors;
        }

        #region Public API
        public IEnumerable<EventDescriptor> PropertyDescriptors { get { return _descriptors; } }
        public override Type Type { get { return _descriptors[0].EventType; } }
        #endregion
    }
}

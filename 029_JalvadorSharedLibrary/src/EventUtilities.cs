/*
 * Reads and clears the delegate stored in an event's backing field by reflection, given the event
 * name and the object that owns it. Every public method finds the field through GetField. GetField
 * only accepts fields whose type is MulticastDelegate or derives from it. A name that matches no
 * such field gives null or false rather than an exception. The lookup works for events declared
 * without custom accessors, whose backing field carries the event's name.
 */
using System;
using System.Reflection;

#region Helper Classes
namespace Jalvador.SharedLibrary
{
    public static class EventUtilities
    {
        public static MulticastDelegate EventToMulticastDelegate(string eventName, 
            object obj)
        {
            if(null == obj)
            {
                throw new ArgumentNullException("obj");
            }

            if(null == eventName)
            {
                throw new ArgumentNullException("eventName");
            }

            FieldInfo fieldInfo = GetField(eventName, obj.GetType());
            if(null == fieldInfo)
            {
                return null;
            }

            // The as-cast gives null when the event has no subscribers, because the field then
            // holds null.
            return fieldInfo.GetValue(obj) as MulticastDelegate;
        }

        public static Delegate[] GetInvocationList(string eventName, object obj)
        {
            bool success;
            Delegate[] retList = TryGetInvocationList(eventName, obj, out success);
            if(success)
            {
                return retList;
            }

            throw new InvalidOperationException();
        }

        public static Delegate[] TryGetInvocationList(string eventName, 
            object obj, out bool success)
        {
            success = false;
            var del = EventToMulticastDelegate(eventName, obj);
            success = true;

            if(null == del)
            {
                return null;
            }

            // A handler subscribed twice appears twice in the array, in invocation order.
            return del.GetInvocationList();
        }

        public static bool ClearInvocationList(string eventName, object obj)
        {
            if(null == obj)
            {
                throw new ArgumentNullException("obj");
            }

            if(null == eventName)
            {
                throw new ArgumentNullException("eventName");
            }

            FieldInfo fieldInfo = GetField(eventName, obj.GetType());
            if (null == fieldInfo)
            {
                return false;
            }

            // Setting the field to null drops every subscriber on this one instance at once.
            fieldInfo.SetValue(obj, null);
            return true;
        }

        private static FieldInfo GetField(string eventName, Type type)
        {
            // Type.GetField does not return private fields declared in a base class, and
            // FlattenHierarchy only affects static members. So an event declared on a base type
            // resolves to null here.
            FieldInfo fieldInfo = type.GetField(eventName,
                BindingFlags.Instance | BindingFlags.Public |
                BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
            if (null == fieldInfo)
            {
                return null;
            }

            if (typeof(MulticastDelegate) == fieldInfo.FieldType)
            {
                return fieldInfo;
            }
            else if(fieldInfo.FieldType.IsSubclassOf(typeof(MulticastDelegate)))
            {
                return fieldInfo;
            }

            return null;
        }
    }
}

#endregion Helper Classes

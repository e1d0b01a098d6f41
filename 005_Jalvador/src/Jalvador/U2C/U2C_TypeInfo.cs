/*
 * Managed wrappers for native type, property and event metadata. Native code calls the static
 * Create methods with pointers to native info and to the shared build context; type creation goes
 * through the context's GetOrCreateType. Each type info keeps its own property and event lists
 * plus a base-type link, and every search, count and enumeration walks that chain. A property
 * forwards native change notifications for an instance id to the backing delegate of the generated
 * type's "<Name>Changed" event. Dispose detaches the lists under a lock, then clears static fields
 * on the generated type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using jalvador.U2N;

namespace Jalvador.U2C
{
	/// <summary>
	/// Native property
	/// </summary>
	public partial class U2C_PropInfo: IDisposable
	{
		// Called from native code
		internal unsafe static U2C_PropInfo Create(U2C_TypeInfo typeInfo, U2N_PropInfo* pi, U2C_DynBuildContext* buildContext)
		{
			return new U2C_PropInfo(typeInfo, pi, buildContext);
		}

		/// <summary>
		/// Resolves the instance id through the context, reads the event's backing delegate field
		/// by reflection and invokes it. It does nothing if the instance is gone, no Changed event
		/// was found or there are no subscribers.
		/// </summary>
		internal unsafe void OnPropertyChanged(int instance, void* context)
		{
			var o = _typeInfo.Context.GetInstance(instance);
			if (o != null && _fiPropChangedEventHandler != null)
			{
				// Reading the field once into a local means a concurrent unsubscribe cannot null
				// it between the check and the call.
				var eventHandler = (EventHandler)_fiPropChangedEventHandler.GetValue(o);
				if (eventHandler != null)
					eventHandler(o, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Cdecl matches how native code calls through the function pointer. A delegate handed to
		/// native code must stay referenced, as by _nativePropChangedHandler, or the GC may collect
		/// it while the pointer is still in use.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe delegate void OnPropChangedHandler(int instance, void* context);

		internal void FindPropChangedEvent()
		{
			// For a property named Text, the event and its backing field are both looked up as
			// "TextChanged".
			string name = _name + "Changed";
			var ei = _typeInfo.FindEvent(name, false);
			if (ei != null)
			{
				// An event declared on this type has its private backing field on DynType itself.
				_fiPropChangedEventHandler = _typeInfo.DynType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
				// Get strongly typed EventInfo instead of the generic one
				_eiPropChangedEvent = _typeInfo.DynType.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
			}
			else
			{
				// See if the event is defined in a base type
				ei = _typeInfo.FindEvent(name, true);
				// GetField with NonPublic does not return private fields declared in base classes,
				// so the loop climbs BaseType until a class declares the field. It leaves the
				// field null if none does.
				if (ei != null)
				{
					Type type = _typeInfo.DynType;
					do
					{
						var fi = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
						_fiPropChangedEventHandler = fi;
						if (fi != null) break;
						type = type.BaseType;
					}
					while (type != null);

					// Get strongly typed EventInfo instead of the generic one
					_eiPropChangedEvent = _typeInfo.DynType.GetEvent(name, BindingFlags.Public | BindingFlags.Instance);
				}
			}
		}

		internal void ResolveValueType()
		{
			// The exact type test catches a value type still held as a TypeBuilder, and CreateType
			// replaces it with the finished runtime type. This must run after that builder is
			// complete.
			if (_valueType != null && _valueType.GetType() == typeof(TypeBuilder))
				_valueType = ((TypeBuilder)_valueType).CreateType();
		}

		public string Name { get { return _name; } }

		public U2C_TypeInfo TypeInfo { get { return _typeInfo; } }

		public Type ValueType { get { return _valueType; } }

		public string ValueTypeName { get { return _valueTypeName; } }

		public void AddValueChanged(U2C_Object obj, EventHandler handler)
		{
			// A property with no Changed event silently ignores subscriptions.
			if (_eiPropChangedEvent != null)
				_eiPropChangedEvent.AddEventHandler(obj, handler);
		}

		public void RemoveValueChanged(U2C_Object obj, EventHandler handler)
		{
			if (_eiPropChangedEvent != null)
				_eiPropChangedEvent.RemoveEventHandler(obj, handler);
		}

		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReturnResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private U2C_TypeInfo _typeInfo;
		private unsafe U2N_PropInfo* _pi;
		private string _name;
		private string _valueTypeName;
		private Type _valueType;

		private unsafe U2N_ValueHolder* _valueHolder;

		private OnPropChangedHandler _nativePropChangedHandler;
		private EventInfo _eiPropChangedEvent; // MyUIPropChanged, MyUIPropChangedEvent
		private FieldInfo _fiPropChangedEventHandler; // _MyUIPropChanged, _MyUIPropChangedEvent
	};

	/// <summary>
	/// Native event
	/// </summary>
	public partial class U2C_EventInfo: IDisposable
	{
		// Called from native code
		internal unsafe static U2C_EventInfo Create(U2C_TypeInfo typeInfo, U2N_EventInfo* ei, U2C_DynBuildContext* buildContext)
		{
			return new U2C_EventInfo(typeInfo, ei, buildContext);
		}

		private unsafe void ReturnResources()
		{
			_ei = null;
			_name = null;
		}

		public string Name { get { return _name; } }

		public U2C_TypeInfo TypeInfo { get { return _typeInfo; } }

		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReturnResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		private U2C_TypeInfo _typeInfo;
		private unsafe U2N_EventInfo* _ei;
		private string _name;
	}

	/// <summary>
	/// Type metainfo
	/// </summary>
	public partial class U2C_TypeInfo: IDisposable
	{
		/// <summary>
		/// Raw native pointer, nulled by ReturnResources.
		/// </summary>
		internal unsafe U2N_TypeInfo* TypeInfo() { return _ti; }

		// Called from native code
		internal unsafe static U2C_TypeInfo Create(U2C_Context context, U2N_TypeInfo* ti, U2C_DynBuildContext* buildContext)
		{
			return context.GetOrCreateType(ti, buildContext);
		}

		internal U2C_PropInfo PropName { get { return _piName; } }

		internal void AddProp(U2C_PropInfo prop)
		{
			_ownProps.Add(prop);
		}

		internal void AddEvent(U2C_EventInfo ev)
		{
			_ownEvents.Add(ev);
		}

		internal U2C_Object CreateForInstance(U2C_Object owner, int instance)
		{
			// Types built without a parameterised constructor cannot be instantiated and yield
			// null.
			if (_ctorWithParams == null)
				return null;
			// Instance 0 reuses the cached box, while any other id is boxed on each call.
			return (U2C_Object)_ctorWithParams.Invoke(new object[] { this, owner, instance == 0 ? _boxedZero : (object)instance });
		}

		private unsafe void ReturnResources()
		{
			List<U2C_PropInfo> ownProps;
			List<U2C_EventInfo> ownEvents;
			Type dynType;

			// Fields are moved to locals and nulled under the lock, so the reflection work below
			// runs outside it.
			Monitor.Enter(this);
			try
			{
				_context = null;
				_ti = null;
				_baseType = null;

				ownProps = _ownProps;
				_ownProps = null;
				ownEvents = _ownEvents;
				_ownEvents = null;

				dynType = _dynType;
				_dynType = null;
			}
			finally
			{
				Monitor.Exit(this);
			}

			// Delete static members
			{
				// Nulls the static s_typeInfo and the s_<property name> fields of the generated
				// type, so the type stops referencing these wrappers.
				dynType.GetField("s_typeInfo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

				foreach (var p in ownProps)
				{
					dynType.GetField("s_" + p.Name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
				}
			}

			ownProps.Clear();
			// ownProps is dereferenced without a null check above, while ownEvents is allowed to
			// be null.
			ownEvents?.Clear();
		}

		public U2C_Object CreateInstance(U2C_Object owner)
		{
			return CreateForInstance(owner, 0);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsSubclassOf(U2C_TypeInfo other)
		{
			// The walk starts at the base type, so a type is not its own subclass. Identity is by
			// native pointer. For C : B : A, C.IsSubclassOf(A) is true and C.IsSubclassOf(C) is
			// false.
			for (U2C_TypeInfo baseType = _baseType; baseType != null; baseType = baseType._baseType)
			{
				if (baseType._ti == other._ti) return true;
			}
			return false;
		}

		/// <summary>
		/// Own properties are searched before the base chain, so a derived property hides a base
		/// property of the same name.
		/// </summary>
		public U2C_PropInfo FindProp(string propName, [MarshalAs(UnmanagedType.U1)] bool includeBase)
		{
			foreach (U2C_PropInfo prop in _ownProps)
			{
				if (prop.Name == propName) return prop;
			}

			if (includeBase)
			{
				U2C_TypeInfo baseType = _baseType;
				if (baseType != null)
					return baseType.FindProp(propName, includeBase);
			}

			return null;
		}

		public U2C_EventInfo FindEvent(string propName, [MarshalAs(UnmanagedType.U1)] bool includeBase)
		{
			foreach (U2C_EventInfo ev in _ownEvents)
			{
				if (ev.Name == propName) return ev;
			}

			if (includeBase)
			{
				U2C_TypeInfo baseType = _baseType;
				if (baseType != null)
					return baseType.FindEvent(propName, includeBase);
			}

			return null;
		}

		public U2C_Context Context { get { return _context; } }
		public string FullName { get { return _fullName; } }
		public string Name { get { return _name; } }
		public Type DynType { get { return _dynType; } }
		public U2C_TypeInfo BaseType { get { return _baseType; } }
		public int OwnPropCount { get { return _ownProps?.Count ?? 0; } }
		public int OwnEventCount { get { return _ownEvents?.Count ?? 0; } }
		/// <summary>
		/// Sums recursively: if C has 2 own properties, B has 3 and A has 1, C reports 6.
		/// </summary>
		public int AllPropCount { get { var baseType = _baseType; return baseType == null ? OwnPropCount : baseType.AllPropCount + OwnPropCount; } }
		public int AllEventCount { get { var baseType = _baseType; return baseType == null ? OwnEventCount : baseType.AllEventCount + OwnEventCount; } }
		public IEnumerable<U2C_PropInfo> OwnProps { get { return _ownProps; } }
		public IEnumerable<U2C_EventInfo> OwnEvents { get { return _ownEvents; } }
		/// <summary>
		/// Lists own members first, then the base chain's. Concat is lazy, so the lists are read
		/// when enumerated, not when the property is read.
		/// </summary>
		public IEnumerable<U2C_PropInfo> AllProps { get { var baseType = _baseType; return baseType == null ? _ownProps : _ownProps.Concat(baseType.AllProps); } }
		public IEnumerable<U2C_EventInfo> AllEvents { get { var baseType = _baseType; return baseType == null ? _ownEvents : _ownEvents.Concat(baseType.AllEvents); } }

		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReturnResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A single shared box for 0, used by CreateForInstance.
		/// </summary>
		static object _boxedZero = 0;

		U2C_Context _context;
		string _fullName;
		string _name;
		U2C_TypeInfo _baseType;
		List<U2C_PropInfo> _ownProps;
		List<U2C_EventInfo> _ownEvents;

		unsafe U2N_TypeInfo* _ti;
		U2C_PropInfo _piName;
		Type _dynType;
		ConstructorInfo _ctorWithParams;
	};
}

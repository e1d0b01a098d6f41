/*
 * Wraps one property of the hosted content, reading and writing its value through the owning
 * host's descriptor methods. When one of the registered creators supplies a value host, that host
 * holds and converts the value. The value creators live in a static list sorted by rank, and the
 * first one that returns non-null wins. Value, binding and default-value changes record undo
 * through the host's editor while it collects undo, and cloning turns collection off so copies
 * record nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using Jalvador.TGDLib;
using Jalvador.BaseLib;
using Jalvador.HMIComponents.Editor.Undo;

namespace Jalvador.HMIComponents.Editor
	{
	public abstract partial class ContentHost
		{
		/// <summary>
		/// Encapsulates a property of the hosted content
		/// </summary>
		[DebuggerDisplay("{Descriptor.Name}")]
		public partial class PropertyHost : MemberHost, IPropertyHost, IBindingHolder, INamed
			{
			#region Properties
			public new PropertyDescriptor Descriptor
				{
				get
					{
					return (base.Descriptor as PropertyDescriptor);
					}
				}

			public new Property TGTInfo
				{
				get
					{
					return base.TGTInfo as Property;
					}
				}

			IContentHost IPropertyHost.Host
				{
				get { return this.Host; }
				}

			String IPropertyHost.TypeName
				{
				get { return TGTInfo.TypeName; }
				}

			/// <summary>
			/// Null when no registered creator produced a value host for this property.
			/// </summary>
			public IValueHost ValueHost
				{
				get { return _valueHost; }
				}

			public bool IsValueHost
				{
				get { return _valueHost != null; }
				}

			#endregion


			#region TGD Value Holding and Construction
			/// <summary>
			/// The value host's saved form wins; otherwise the current property value is read
			/// through the host and wrapped according to the property type's full name.
			/// </summary>
			public ITGDValueHolder CreateValueHolder ()
				{
				if (_valueHost != null)
					return _valueHost.ToTGDValue ();

				return TGDValueHolderFactory.Create (Host.GetValueThroughDescriptor (Descriptor), Descriptor.PropertyType.FullName);
				}


			/// <summary>
			/// Writes a saved value into the content, going through the value host when there is
			/// one so it keeps its own state in step.
			/// </summary>
			public void SetFromValueHolder (ITGDValueHolder valueHolder, IControlContext context)
				{
				bool undoGrouping = false;
				HMIEditorControl editor = Host.Editor;
				try
					{
					object obj;
					if (_valueHost != null)
						{
						if (editor != null && editor.IsCollectingUndo)
							{
							UndoPropertyValueHostChange undo = new UndoPropertyValueHostChange (editor, Host.ContentName, Descriptor.Name, _valueHost.ToTGDValue (), valueHolder);
							// OpenUndoGroup's result says whether a group was opened here, so the
							// finally block closes only a group this call opened.
							undoGrouping = editor.OpenUndoGroup (undo.Name);
							editor.AddUndoAction (undo);
							}
						_valueHost.FromTGDValue (valueHolder, editor);
						obj = _valueHost.ConstructValue (context);
						}
					else
						obj = valueHolder != null ? valueHolder.ConstructValue (context) : null;
					// Null is written only to reference-typed properties, so a null value leaves value
					// types, including nullable ones, unchanged.
					if (obj != null || !Descriptor.PropertyType.IsValueType)
						Host.SetValueThroughDescriptor (obj, Descriptor);
					}
				finally
					{
					if (undoGrouping)
						editor.CloseUndoGroup ();
					}
				}
			#endregion

			#region Default Value
			/// <summary>
			/// Enums count as numeric, but bool and char do not, so they get no zero default below.
			/// </summary>
			public static bool IsNumericType (System.Type type)
				{
				return (type == typeof (byte) ||
						type == typeof (sbyte) ||
						type == typeof (Int16) ||
						type == typeof (UInt16) ||
						type == typeof (Int32) ||
						type == typeof (UInt32) ||
						type == typeof (Int64) ||
						type == typeof (UInt64) ||
						type == typeof(Single) ||
						type == typeof (Double) ||
						type == typeof (Decimal) ||
						type.IsEnum);
				}

			/// <summary>
			/// Tries the TGT default value first, then the descriptor's ResetValue, then zero for
			/// numeric value types, then null for reference types. Other value types are left
			/// unchanged: for an int property the result is 0, while a bool property is not
			/// touched.
			/// </summary>
			public void LoadDefaultValue (IControlContext context)
				{
				ITGDValueHolder defVal = (TGTInfo == null) ? null : TGTInfo.DefaultValue;
				var pd = this.Descriptor;
				if (defVal == null)
					{
					if (pd.CanResetValue (this.Host.Content))
						{
						pd.ResetValue (this.Host.Content);
						return;
						}
					var pt = pd.PropertyType;
					if (pt.IsValueType)
						{
						if (IsNumericType (pt))
							{
							this.SetFromValueHolder (new SimpleValueHolder (Activator.CreateInstance (pt), null), context);
							return;
							}
						}
					else
						{
						this.SetFromValueHolder (null, context);
						return;
						}
					}
				else
					{
					this.SetFromValueHolder (defVal, context);
					}
				}

			/// <summary>
			/// Reports whether loading the default would change anything. Without a TGT default,
			/// ignoreValue stands for the current value; with one, the serialized current and
			/// default values are compared case-insensitively, so "True" and "true" count as equal.
			/// </summary>
			public bool CanLoadDefaultValue (object ignoreValue)
				{
				ITGDValueHolder defVal = (TGTInfo == null) ? null : TGTInfo.DefaultValue;
				PropertyDescriptor pd = this.Descriptor;
				if (defVal == null)
					{
					var t = Host?.Content?.GetType ();
					// ResetValue counts only when the content's type exposes a public property of
					// that name and is the descriptor's component type or derives from it.
					if (t != null && t.GetProperty (pd.Name) != null)
						{
						if ((t == pd.ComponentType || t.IsSubclassOf (pd.ComponentType)) && pd.CanResetValue (this.Host.Content))
							return true;
						}

					var pt = pd.PropertyType;
					if (pt.IsValueType)
						{
						if (IsNumericType (pt))
							{
							var zeroValue = Activator.CreateInstance (pt);
							// Numeric properties can be reset unless ignoreValue already equals
							// the type's zero value.
							if (!Object.Equals (ignoreValue, zeroValue))
								return true;
							}
						}
					else
						{
						if (ignoreValue != null)
							return true;
						}
					}
				else
					{
					var cur = Serializers.SerializeValueHolder (this.CreateValueHolder ());
					if (!String.Equals (Serializers.SerializeValueHolder (defVal), cur, StringComparison.OrdinalIgnoreCase))
						return true;
					}

				return false;
				}
			#endregion

			#region Binding management

			public PropertyDataBinding Binding
				{
				get { return _binding; }
				// On a reference change, undo is recorded while collecting, and both IsBound and
				// Binding notifications are raised because IsBound derives from the field.
				set
					{
					if (_binding != value)
						{
						HMIEditorControl editor = (Host == null) ? null : Host.Editor;
						if (editor != null && editor.IsCollectingUndo)
							{
							editor.AddUndoAction (new UndoPropertyBindingChange (editor, Host.Name, Descriptor.Name, _binding, value));
							}
						_binding = value;
						this.NotifyPropertyChanged ("IsBound");
						this.NotifyPropertyChanged ("Binding");
						}
					}
				}

			public bool IsBound
				{
				get { return this._binding != null; }
				}

			public bool IsBindable
				{
				get { return this.TGTInfo.IsBindable; }
				}

			/// <summary>
			/// Never returns null: an unbound property gets a new binding with no source, the TGT
			/// binding mode as both mode and allowed mode, its default write event and a refresh
			/// time of 0.
			/// </summary>
			public PropertyDataBinding GetBindingCopy ()
				{
				PropertyDataBinding copy;
				if (_binding != null)
					copy = _binding.Clone ();
				else
					{
					copy = new PropertyDataBinding (
										 null,			// mc source
										 this.TGTInfo.BindingMode,	// mode
										 this.TGTInfo.BindingMode,
										 this.TGTInfo.DefaultWriteEvent,
										 0); // refresh time
					}

				return copy;
				}
			#endregion

			public string Name
				{
				get { return this.Descriptor.Name; }
				}

			public PropertyHost (ContentHost host, PropertyDescriptor descriptor, Property tgtInfo)
				: base (host, descriptor, tgtInfo)
				{
				// The value host is chosen once, at construction, from the registered creators.
				this._valueHost = PropertyHost.CreateValueHost (this);
				}

			#region Public Methods
			/// <summary>
			/// Builds a new PropertyHost for the target host and copies value-host state and
			/// binding without recording undo.
			/// </summary>
			public PropertyHost CloneFor (ContentHost host)
				{
				PropertyHost copy = new PropertyHost (host, this.Descriptor, this.TGTInfo);
				if (_valueHost != null)
					{
					var editor = host.Editor;
					var collecting = editor != null && editor.IsCollectingUndo;
					try
						{
						// Undo collection is switched off while the copy is filled and restored in
						// the finally block, so even a failed copy leaves the editor's setting as
						// it was.
						if (editor != null)
							editor.IsCollectingUndo = false;
						var valueHolder = _valueHost.ToTGDValue ();
						copy._valueHost.FromTGDValue (valueHolder, editor);
						}
					finally
						{
						if (editor != null)
							editor.IsCollectingUndo = collecting;
						}
					}
				if (_binding != null)
					copy._binding = GetBindingCopy ();
				return copy;
				}

			/// <summary>
			/// Registering the same delegate again with the same rank does nothing; with a
			/// different rank it is moved. The list stays sorted by descending rank.
			/// </summary>
			public static void RegisterValueHostCreator (int rank, Func<IPropertyHost, IValueHost> valueHostCreator)
				{
				if (valueHostCreator != null)
					{
					var item = _valueHostCreators.FirstOrDefault (p => p.Item2 == valueHostCreator);
					if (item != null)
						{
						if (item.Item1 == rank)
							return;

						// remove it
						_valueHostCreators.Remove (item);
						}
					_valueHostCreators.Add (Tuple.Create (rank, valueHostCreator));
					// Sorting puts higher ranks first, so creators with ranks 10 and 5 are asked
					// in that order.
					_valueHostCreators.Sort ((l, r) => r.Item1 - l.Item1);
					}
				}

			public static IValueHost CreateValueHost (IPropertyHost ph)
				{
				// Creators are asked in rank order, and the first non-null value host is used;
				// null means none applies.
				foreach (var creator in _valueHostCreators)
					{
					var vh = creator.Item2 (ph);
					if (vh != null)
						return vh;
					}
				return null;
				}

			public override bool ValidateNodeData (IValidatorContext validator, string controlContextName, SearchPath location)
				{
				this.DmpValidation (this.Descriptor.Name);
				return true;
				}

			public override IPathNode NextPathNode (SearchPath.Node node)
				{
				switch (node.NodeName)
					{
					// Node names are matched case-sensitively and lead to null when the binding or
					// value host is absent.
					case "binding":
						if (this.Binding != null)
							return this.Binding;
						break;
					case "Value":
						if (this.ValueHost != null)
							return this.ValueHost;
						break;
					}
				return null;
				}

			/// <summary>
			/// Visits the binding and then the value host, pushing one path node only if there is
			/// something to visit and removing it before returning.
			/// </summary>
			public override TraverseResult WalkChildren (NodeWalkerDelegate handler, SearchPath location)
				{
				TraverseResult result = TraverseResult.Continue;
				SearchPath.Node loc = null;

				// binding
				if (this.Binding != null)
					{
					if (loc == null)
						loc = location.SafeAdd (null, null, null);
					loc.SafeSet ("binding");
					result = handler (this.Binding, location);
					}

				if (result != TraverseResult.Stop && this.ValueHost != null)
					{
					if (loc == null)
						loc = location.SafeAdd (null, null, null);
					loc.SafeSet ("Value");
					result = handler (this.ValueHost, location);
					}

				if (loc != null)
					location.SafeRemoveLast ();
				return result;
				}
			#endregion

			static PropertyHost ()
				{
				_valueHostCreators = new List<Tuple<int, Func<IPropertyHost, IValueHost>>> ();
				}
			}
		}
	}

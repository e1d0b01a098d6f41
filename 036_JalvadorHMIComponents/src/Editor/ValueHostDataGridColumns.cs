using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents.Editor
{
	public class ValueHostDataGridColumns : ValidatableBase, IValueHost
	{
		public const string columnBaseType = "Jalvador.HMI.Controls.TVBDataGridColumnBase";
		public const string unknownColumnBaseType = "Jalvador.HMI.Support.TVBDataGridColumnUnknown";
		public const string columnsPropertyType = "Jalvador.HMI.Controls.TVBDataGridColumnBase[]";
		
		public IEnumerable<ColumnHost> ColumnHosts { get { return _columnHosts; } set { _columnHosts.Clear(); if (value != null) _columnHosts.AddRange(value); } }
		protected readonly List<ColumnHost> _columnHosts = new List<ColumnHost>();

		/// <summary>The list of available column types to show in the column type selector combo box. The Item1 is the user-facing name, and Item2 is the type to use with the respective column.</summary>
		public static readonly Tuple<string,string>[] columnTypes = new Tuple<string, string>[]
		{
			Tuple.Create(Localizable.StrTextColumn, "Jalvador.HMI.Support.TVBDataGridColumnTextBound"),
			Tuple.Create(Localizable.StrImageColumn, "Jalvador.HMI.Support.TVBDataGridColumnImageWithLabelBound"),
			Tuple.Create(Localizable.StrProgressColumn, "Jalvador.HMI.Support.TVBDataGridColumnProgressBarBound"),
			Tuple.Create(Localizable.StrDateTimeColumn, "Jalvador.HMI.Support.TVBDataGridColumnDateTime"),
		};

		private ValueHostDataGridColumns() { }

		// Called up front by HMIEditor to register the handling of this app-side property type.
		public static void RegisterMe()
		{
			// Registered with Int32.MaxValue as its value.
			ContentHost.PropertyHost.RegisterValueHostCreator(Int32.MaxValue, MyCreator);
		}

		#region IValueHost implementation

		public object ConstructValue(IControlContext context)
		{
			// An empty column list gives null here, matching ToTGDValue, so no zero-length array
			// is ever produced.
			int count = _columnHosts.Count;
			if (count > 0)
			{
				// Get the type of an array of the expected element type.
				var elementType = LoadedAssembly.ResolveType(null, columnBaseType);

				// If the column base type cannot be resolved, null is returned instead of an
				// array.
				if (elementType == null) return null;

				// Create an array of the expected element type, with the given number of elements.
				var array = Array.CreateInstance(elementType, count);

				// Set the elements of the array from the column hosts.
				for (int i = 0; i < count; i++)
				{
					// Each column content must be assignable to the resolved base type, or
					// SetValue throws.
					array.SetValue(_columnHosts[i].Content, i);
				}

				return array;
			}

			// If the array value is empty, just return null.
			return null;
		}

		public IValueHost Clone(HMIEditor editor)
		{
			var newProperty = new ValueHostDataGridColumns();
			// Undo collection is switched off while copying so the rebuild records no undo steps;
			// finally turns it back on even if the copy throws. It is set to true, not to its
			// earlier value.
			try
			{
				editor.IsCollectingUndo = false;
				newProperty.FromTGDValue(ToTGDValue(), editor);
			}
			finally
			{
				editor.IsCollectingUndo = true;
			}
			return newProperty;
		}

		public void FromTGDValue(ITGDValueHolder tgdValue, HMIEditor editor)
		{
			// Clearing first means a value that is not an array leaves no columns.
			_columnHosts.Clear();

			var arrayHolder = tgdValue as ArrayValueHolder;
			if (arrayHolder == null) return;

			// Elements that are not component holders are skipped silently.
			foreach (var kvp in arrayHolder.Elements)
			{
				var columnHolder = kvp.Value as ComponentValueHolder;
				if (columnHolder != null) _columnHosts.Add(CreateColumnHost(columnHolder.Descriptor, editor));
			}
		}

		public ITGDValueHolder ToTGDValue()
		{
			// The game designer TGT defines columns as a dynamic-length array of type TVBDataGridColumnBase.
			if (_columnHosts.Any())
			{
				// Array length is passed as a string, e.g. three columns give "3".
				var arrayHolder = new ArrayValueHolder(_columnHosts.Count.ToString(), columnsPropertyType);
				for (int i = 0, icount = _columnHosts.Count; i < icount; i++)
				{
					var descriptor = _columnHosts[i].CreateDescriptor();
					arrayHolder.Elements[i] = new ComponentValueHolder(descriptor);
				}
				return arrayHolder;
			}
			else
			{
				return null;
			}
		}

		public bool OnExternalImageUpdated(Image oldImage, Image newImage)
		{
			bool changed = false;
			foreach (var columnHost in _columnHosts)
			{
				// Every column is visited even after one reports a change, since |= does not
				// short-circuit.
				changed |= columnHost.OnExternalImageUpdated(oldImage, newImage);
			}
			return changed;
		}

		#endregion // IValueHost implementation

		#region ColumnHost
		public class ColumnHost : ContentHost
		{
			/// <summary>Creates a contained column ColumnHost for the HMIEditor.</summary>
			public ColumnHost(HMIEditor editor, object content, string originalAssemblyName, string originalTypeName)
				: base(editor, content, String.Empty, originalAssemblyName, originalTypeName) // Contained columns have no name.
			{
				// Column types missing from columnTypes are shown as the unknown-column label.
				var columnKind = columnTypes.FirstOrDefault(ct => originalTypeName == ct.Item2);
				ColumnTypeName = columnKind != null ? columnKind.Item1 : Localizable.StrUnknownColumn;

				// Choose special names for column host and content.
				var guid = Guid.NewGuid().ToString();
				ContentName = "Column_" + guid;
				Name = "column_host_" + guid;

				// Add the column type to the TGT filter, so we can look up its properties.
				var filter = editor.TGTFilter;
				// The content type must be in the TGT filter before InitMemberHosts, which reads
				// members from that filter.
				filter.AddComponent(content.GetType());

				// Attach the right TGT members to the host.
				InitMemberHosts(filter);

				// Give it some common default values.
				editor.ApplyTGTDefaults(this);
			}
			~ColumnHost() { }

			public override string ContentName { get; set; }

			public string ColumnTypeName { get; private set; }
		}

		/// <summary>Creates a column host for the given column type. This method is also intended to be used when figuring out the container of a column.</summary>
		public static ColumnHost CreateColumnHost(string assemblyName, string contentType, HMIEditor editor)
		{
			// Compose a column host to edit the values of the column type.
			var type = LoadedAssembly.ResolveType(assemblyName, contentType) ?? LoadedAssembly.ResolveType(assemblyName, unknownColumnBaseType);
			if (type == null) { throw new ApplicationException(Localizable.StrCannotResolveType_ + contentType); }

			var ccontent = Activator.CreateInstance(type);
			if (ccontent == null) { throw new ApplicationException(Localizable.StrCannotCreateInstanceOfType_ + contentType); }

			return new ColumnHost(editor, ccontent, assemblyName, contentType);
		}

		/// <summary>Creates a column host for the data in the given column descriptor.</summary>
		public static ColumnHost CreateColumnHost(ComponentDescriptor descriptor, HMIEditor editor)
		{
			// Create the host and the content.
			var columnHost = CreateColumnHost(descriptor.AssemblyName, descriptor.ControlType, editor);

			// Copy the data in the descriptor to the new host.
			var context = editor.Environment;
			// Variables are created before descriptor values are applied.
			foreach (var v in descriptor.Variables)
			{
				columnHost.CreateVariable(v, context);
			}
			HMIEditor.ApplyDescriptorValues(descriptor, columnHost, context, false);

			return columnHost;
		}
		#endregion // ColumnHost

		private static IValueHost MyCreator(IPropertyHost propertyHost)
		{
			// All that is needed to recognize a grid columns property is the requisite Array[] type string.
			if (propertyHost.TypeName == columnsPropertyType)
			{
				return new ValueHostDataGridColumns();
			}

			// It's not ours.
			return null;
		}

		#region implementation of IValidateable

		public override IEnumerable<string> PrivateValidationErrors { get { return null; } }

		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			this.DmpValidation(@"Grid columns");

			return true;
		}
		#endregion implementation of IValidateable

		#region implementation of IPathNode

		// Array elements are stored in the Selected slot, since there is no other place to put it in the SearchPath.Node.
		public IPathNode NextPathNode(SearchPath.Node node)
		{
			// Selected holds the running index stored by WalkChildren, or a ContentName.
			var selected = node.Selected as string;

			if (node.NodeName == "@Array")
			{
				if (node.Selected is int)
				{
					int index = (int)node.Selected;
					return index >= 0 && index < _columnHosts.Count ? _columnHosts[index] : null;
				}
				return _columnHosts.FirstOrDefault(ch => ch.ContentName == selected);
			}

			return null;
		}
		public TraverseResult WalkChildren(NodeWalkerDelegate handler, SearchPath location)
		{
			var result = TraverseResult.Continue;

			// With no columns no path node is added; the loop does not run, so the null localNode
			// is never used.
			var localNode = _columnHosts.Count > 0 ? location.SafeAdd("@Array", "#") : null;
			int n = 0;
			foreach (var columnHost in _columnHosts)
			{
				localNode.SafeSetSelected(n++);
				result = handler(columnHost, location);
				if (result == TraverseResult.Stop) break;
			}

			// Removes the "@Array" node even when a handler returned Stop.
			if (localNode != null) SearchPath_Extensions.SafeRemoveLast(location);
			return result;
		}
		#endregion implementation of IPathNode
	}
}

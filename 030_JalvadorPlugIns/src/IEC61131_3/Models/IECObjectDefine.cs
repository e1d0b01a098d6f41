/*
 * Represents a global define, a named constant, as a read-only process variable. Its value and
 * source position are fixed at construction, its type is inferred from the value text, and its
 * runtime subscription and update hooks do nothing.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    using System;
	using System.Globalization;
	using Jalvador.CommunicationsLibrary;
	using Jalvador.PlugIns.IEC61131_3.NativeAPI;

	public class IECObjectDefine : IECObject, Jalvador.SharedLibrary.IProcessVariable, Jalvador.SharedLibrary.IRuntimeObject, Jalvador.SharedLibrary.IUpdatableRuntimeValue
    {
		private bool? _isString;

		public IECObjectDefine(IECContainer project, IECObject parent, string displayName, string value, int offset, int line, int lineBase, int column)
            : base(project, 16777215u, null, VirtualFolderItemType.Item)
        {
            this.DisplayName = displayName;
            this.Parent = parent;
            this.Value = value;
            this.Offset = offset;
            this.Line = line;
            this.LineBase = lineBase;
            this.Column = column;
        }

        public IECObject Parent { get; }

        public override string DisplayName { get; set; }

        public override bool IsLocked { get => default; set { } }

        public override string ItemType => Properties.Localizable.IDSTL_GLOBAL_DEFINE;

        public string Value { get; }

        public int Offset { get; }

        public int Line { get; }
        public int LineBase { get; }

        public int Column { get; }

		public string VariablePath => DisplayName;

		#region IProcessVariable
		/// <summary>
		/// Decides once whether the value text is numeric and caches the answer in _isString: "1.5"
		/// or "1,000" give double, and other text gives string.
		/// </summary>
		public Type Type
		{
			get
			{
				if (_isString == null)
				{
					double d = 0;
					// The invariant culture is used so that a constant such as 1.5 is read as a
					// number whatever the decimal separator of the system.
					if (Double.TryParse(Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
						_isString = false;
					else
						_isString = true;
				}

				if (_isString.Value == false)
					return typeof(double);

				return typeof(string);
			}
		}

		/// <summary>
		/// Maps the inferred type to an IEC type name: STRING for text, LREAL for numbers.
		/// </summary>
		public string VariableType
		{
			get
			{
				if (this.Type == typeof(string))
					return "STRING";
				else
					return "LREAL";
			}
		}

		/// <summary>
		/// The runtime value is always the literal text, so it is reported as present and valid
		/// with no communication.
		/// </summary>
		public string RuntimeValue => Value;
		public bool HasRuntimeValue => true;
		public bool IsRuntimeValueValid => true;

		public event EventHandler RuntimeValueChanged;

		public string SourceString(ICommunicationsContext context) => null;
		public void AddRef()
		{
		}
		public void RemoveRef()
		{
		}

		public void Subscribe(ICommunicationsContext context)
		{
		}

		public void Unsubscribe()
		{
		}

		/// <summary>
		/// Reports success without reading anything, because the value never changes.
		/// </summary>
		public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName) => true;
		#endregion
	}
}

/*
 * Declares the shared delegate signatures, enums and interfaces used by the HMI support, controls,
 * rendering and inspector namespaces; there is no executable code, only contracts. The delegates
 * give fixed call shapes to callbacks and queued work items, and the enums encode flag sets and
 * statement kinds. The interfaces split data access (IDataPoint), deferred resolution
 * (ITGDResolvable), XML reading, layout and asynchronous event raising into small contracts that
 * other types implement.
 */
using System;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Jalvador.HMI.Support;

namespace Jalvador.HMI.Support
{
	/// <summary>
	/// StringDelegate, StringArrayDelegate, UIntDelegate, StringUIntDelegate and IntBoolDelegate
	/// are the signatures that the HMI work-queue item classes store and call from their process
	/// methods.
	/// </summary>
	public delegate void GenericDelegate();

	public delegate void IntDelegate(int integer);
	public delegate void UIntDelegate(uint uinteger);

	public delegate void StringDelegate(string str);
	public delegate void StringArrayDelegate(string[] str);
	public delegate void StringIntDelegate(string str, int integer);
	public delegate void StringUIntDelegate(string str, uint uinteger);
	public delegate void IntBoolDelegate(int integer, bool boolv);

	public delegate void ShowPageByNameDelegate(string pageName);
	public delegate void CommandStreamHandler(object sender, string cmd);

	public delegate bool Object2DelegateReturnBool(object obj1, object obj2);

	/// <summary>
	/// Custom delegate use for dynamic invoking of AddResolvable methods
	/// </summary>
	/// <param name="resolvable"></param>
	public delegate void AddResolvableDelegate(object resolvable);

	/// <summary>
	/// Possible values for the ECDStatus property or ECD operation error values
	/// </summary>
	public enum ECD_Status
	{
		/// <summary>
		/// Operation was successful
		/// </summary>
		ECD_OK = 0,
		/// <summary>
		/// Unknown operation failure
		/// </summary>
		ECD_FAIL = -1,
		/// <summary>
		/// Invalid argument error
		/// </summary>
		ECD_ERROR_ARG = -2,
		/// <summary>
		/// Cryptology error
		/// </summary>
		ECD_ERROR_CRYPT = -3,
		/// <summary>
		/// File error
		/// </summary>
		ECD_ERROR_FILE = -4,
		/// <summary>
		/// Buffer overflow error
		/// </summary>
		ECD_ERROR_BUFFER_OVERFLOW = -5,
		/// <summary>
		/// Invalid operation error
		/// </summary>
		ECD_INVALID_OPERATION = -6,
		/// <summary>
		/// Initialization error
		/// </summary>
		ECD_ERROR_INIT = -7
	}

	/// <summary>
	/// MaskSettable (0xFF) spans the whole low byte, so it covers MCValue, UIProperty, Expression
	/// and Environment but not Const or FormatString; for example MCValue|Const = 0x101, and 0x101
	/// &amp; 0xFF = 0x1.
	/// </summary>
	[FlagsAttribute]
	public enum DataPointCode
	{
		MCValue = 0x1,
		UIProperty = 0x2,
		Expression = 0x20,
		Environment = 0x40,
		MaskSettable = 0xFF,
		Const = 0x100,
		FormatString = 0x200
	}

	/// <summary>
	/// A struct, so each assignment copies Source, Value, InQuotedString and InsertPos together
	/// rather than sharing one instance.
	/// </summary>
	internal struct DataPointValue
	{
		public IDataPoint Source;
		public string Value;

		public bool InQuotedString;
		public int InsertPos;
	}

	/// <summary>
	/// Extends IDisposable, so implementations can sit in a using block as well as being closed
	/// explicitly through Close.
	/// </summary>
	public interface IJalvadorXmlReader : IDisposable
	{
		// System.Xml.XmlReader

		bool MoveToFirstAttribute();

		// This will move to the first child attribute OR the first
		// child of an element with no attributes (like text)
		bool MoveToNextAttribute();

		XmlNodeType MoveToContent();

		bool Read();

		bool IsEmptyElement { get; }
		string Name { get; }
		string Value { get; }

		XmlNodeType NodeType { get; }

		string ReadString();

		void Skip();

		bool MoveToAttribute(string name);

		int Depth { get; }

		void Close();
	}

	/// <summary>
	/// WHILE, REPEAT and FOR carry the LoopStart bit 0x10000000 on top of a small code, so (s &amp;
	/// Statement.LoopStart) != 0 finds loop openers; for example WHILE = 0x10000005 and keeps that
	/// bit, while WEND = 0x6 gives zero.
	/// </summary>
	internal enum Statement
	{
		IF = 0x1,
		ELSEIF = 0x2,
		ELSE = 0x3,
		ENDIF = 0x4,
		WHILE = (0x10000000 | 0x5),
		WEND = 0x6,
		REPEAT = (0x10000000 | 0x7),
		UNTIL = 0x8,
		SELECT_CASE = 0x9,
		CASE = 0xA,
		END_CASE = 0xB,
		FOR = (0x10000000 | 0xC),
		NEXT = 0xD,
		EXIT_LOOP = 0xE,
		// block markers: they take no part in the chain of actions
		BEGIN = 0xF,
		END = 0x11,
		THEN = 0x12,
		ENDTHEN = 0x13,
		LoopStart = 0x10000000
	}

	internal interface Statement_LoopStart
	{
		/// <summary>
		/// The handler that follows an exit-loop statement for this loop opener.
		/// </summary>
		EventHandlerBase FollowingExitLoop { get; }
	}

	internal interface IValueVerification
	{
		bool NeedsValidation { get; }
		/// <summary>
		/// display is passed by ref, so an implementation can replace the caller's array instead of
		/// only filling it.
		/// </summary>
		bool ValidateValue(string value, ref ValidationDisplayData[] display);
	}

	internal interface IDataGridBoundColumn
	{
		Jalvador.HMI.Controls.TVBDataGrid Grid { get; }
		/// <summary>
		/// Reads or writes this column's cell in row r.
		/// </summary>
		object this[int r] { get; set; }
		ColumnMetadata Metadata { get; set; }

		string CellReadExpression { get; }
		event EventHandler CellReadExpressionChanged;
	}

	internal interface IDataPoint : IDisposable
	{
		/// <summary>
		/// Returns the value and, through the out parameter, the session ID that belongs to that
		/// read, so the caller gets both from a single call.
		/// </summary>
		object GetValue(out int sessionID);
		int SetValue(object value);
		int SessionID { get; }
		Type ValueType { get; }

		string Description { get; }

		DataPointCode ContentCode { get; }

		string SpyName { get; }
		string SpyValue { get; }
	}

	internal interface ITGDResolvable
	{
		void Resolve(ITGDResolveContext context, ComponentMetadata owner);
		bool IsResolved { get; }
	}

	public interface ILocaleProvider
	{
		string PreferredLocale { get; }
	}

	/// <summary>
	/// Each event is paired with a Has_..._Listener check and an Invoke_... method, because a C#
	/// event can only be raised inside its declaring type; these let other code test for
	/// subscribers and raise it.
	/// </summary>
	internal interface IAsyncEventsProvider
	{
		KeyHookList KeyHooks { get; set; }
		/// <summary>
		/// keyUp separates a key release from a key press for the same keyCode.
		/// </summary>
		void HandleKeyHook(uint keyCode, bool keyUp);

		event EventHandler mcChannel9Message;
		bool Has_mcChannel9Message_Listener { get; }
		void Invoke_mcChannel9Message();

		event EventHandler mcCmdError;
		bool Has_mcCmdError_Listener { get; }
		void Invoke_mcCmdError();

		event EventHandler mcProgramStateChanged;
		bool Has_mcProgramStateChanged_Listener { get; }
		void Invoke_mcProgramStateChanged();

		event EventHandler mcRobotModified;
		bool Has_mcRobotModified_Listener { get; }
		void Invoke_mcRobotModified();

		event EventHandler mcRobotMoved;
		bool Has_mcRobotMoved_Listener { get; }
		void Invoke_mcRobotMoved();

		event EventHandler mcRobotItemActivated;
		bool Has_mcRobotItemActivated_Listener { get; }
		void Invoke_mcRobotItemActivated();

		event EventHandler mcRobotItemModified;
		bool Has_mcRobotItemModified_Listener { get; }
		void Invoke_mcRobotItemModified();

		event EventHandler mcRobotItemDeleted;
		bool Has_mcRobotItemDeleted_Listener { get; }
		void Invoke_mcRobotItemDeleted();

		event EventHandler mcUserMessage;
		bool Has_mcUserMessage_Listener { get; }
		void Invoke_mcUserMessage();

		event EventHandler mcProgramCompiled;
		bool Has_mcProgramCompiled_Listener { get; }
		void Invoke_mcProgramCompiled();

		event EventHandler mcGlobalAdded;
		bool Has_mcGlobalAdded_Listener { get; }
		void Invoke_mcGlobalAdded();

		event EventHandler mcGlobalDeleted;
		bool Has_mcGlobalDeleted_Listener { get; }
		void Invoke_mcGlobalDeleted();

		event EventHandler MountedChanged;
		bool Has_MountedChanged_Listener { get; }
		void Invoke_MountedChanged();
	}

	/// <summary>
	/// A pair of calls: GetBitmap asks for a bitmap of width w and height h, and ReturnBitmap hands
	/// one back to the provider.
	/// </summary>
	public interface IBitmapSurfaceProvider
	{
		CanvasBitmap GetBitmap(int w, int h);
		void ReturnBitmap(CanvasBitmap bmp);
	}
}


namespace Jalvador.HMI.Controls
{
	public enum TVBDataGridSelectionMode
	{
		None,
		Rows,
		Columns,
		Cells,
		RowAndColumn
	}

	public interface IDesigner
	{
		bool DesignerMode { get; set; }
	}


	public enum AlarmDataViewMode
	{
		AlarmList,
		AlarmLog
	}

	public enum RecipeDataViewMode
	{
		RecipeList,
		RecipeLog
	}

	public enum TVBTextFormat
	{
		FORMAT_TEXT,
		FORMAT_INTEGER,
		FORMAT_REAL
	}

	internal interface IListControlForceSetters
	{
		void ForceNextSetItemsStringAndItemAdd();
	}

	internal interface ILayoutSupport
	{
		void InvalidateLayout();

		string GridLayout { get; set; }
		event EventHandler GridLayoutChanged;

		bool IsPerformingLayout { get; }
	}

	internal interface IGridCell
	{
		CellLocation GridCell { get; set; }
		event EventHandler GridCellChanged;

		Jalvador.HMI.Support.Padding Margins { get; set; }
		event EventHandler MarginsChanged;

		AnchorStyles Anchor { get; set; }
		Size BaseSize { get; set; }
	}

	/// <summary>
	/// The values combine like bits without [Flags]: Left 1, Right 2, Top 4, Bottom 8. TopLeft =
	/// 4|1 = 5, BottomRight = 8|2 = 10, Stretch = 15 sets all four, Center = 0 sets none, and Zoom
	/// = 16 uses a separate bit.
	/// </summary>
	public enum ContentLayout
	{
		Stretch = 15,
		Center = 0,
		Zoom = 16,
		Left = 1,
		Right = 2,
		Top = 4,
		Bottom = 8,
		TopLeft = 5,
		TopRight = 6,
		BottomLeft = 9,
		BottomRight = 10
	}

	public interface IChannelWriteNumber
	{
		int WriteChannel { get; }
	}

	public interface ICultureInfo
	{
		void SetCultureInfo(CultureInfo culture);
	}

	public enum ScrollBarVisibility
	{
		Auto,
		Hidden,
		Visible
	}

	public enum ShapeOutlook
	{
		Standard,
		Oval
	}

	/// <summary>
	/// Returns a ulong for a control, a style ID string and a byte target state.
	/// </summary>
	public delegate ulong StyleProviderDelegate2(Control c, string styleID, byte targetState);
}


namespace Jalvador.HMI.Controls.Rendering
{
	public enum CheckMarkType
	{
		Tick,
		Circle,
		Rectangle
	}

	public enum RenderingStyle
	{
		Flat,
		Classic3D
	}
}


namespace Jalvador.HMIClient.Inspector
{
	public delegate void Delegate2(object parameter, object parameter2);

	internal interface ISpyPrmblk
	{
		event EventHandler DesignLoaded;
		Jalvador.TECP.TECPParamBlockPoller Poller { get; }
		/// <summary>
		/// Gives a page name for a page index.
		/// </summary>
		string PageName(int pageIndex);
	}
}

namespace Jalvador.HMIClient
{
	/// <summary>
	/// An Interface for hmiWorkItems
	/// </summary>
	public interface IHMIWorkQueueItem
	{
		/// <summary>
		/// Called when the queue runs the item; it invokes the stored delegate with the arguments
		/// captured at construction.
		/// </summary>
		void process();
		/// <summary>
		/// Label that identifies the item for logging and inspection; it plays no part in
		/// processing.
		/// </summary>
		string dbgStr { get; }
	}

	/// <summary>
	/// Derived class for holding function calls with a string parameter, 
	/// allowing to inspect the pointer
	/// </summary>
	public class StringParamHMIWorkQueueItem : IHMIWorkQueueItem
	{
		private Jalvador.HMI.Support.StringDelegate m_FormDelegate;
		private string m_Arg;
		private string m_dbgID;
		/// <summary>
		/// The debug id is fixed at construction and never changes afterwards.
		/// </summary>
		public string dbgStr  { get { return m_dbgID; } }

		public StringParamHMIWorkQueueItem(Jalvador.HMI.Support.StringDelegate z_FormDelegate, string z_Arg, string dbgID)
		{
			m_FormDelegate = z_FormDelegate;
			m_Arg = z_Arg;
			m_dbgID = dbgID;
		}

		public void process()
		{
			// A null delegate throws here, when the item is processed, not when it is built.
			m_FormDelegate(m_Arg);            
		}
	}

	/// <summary>
	/// Derived class for holding function calls with an string array parameter, 
	/// allowing to inspect the pointer
	/// </summary>
	public class StringArrayParamHMIWorkQueueItem : IHMIWorkQueueItem
	{
		private Jalvador.HMI.Support.StringArrayDelegate m_FormDelegate;
		/// <summary>
		/// The array reference is kept as given, so changes the caller makes to it later are seen
		/// when the item runs.
		/// </summary>
		private string[] m_Arg;
		private string m_dbgID;
		public string dbgStr  { get { return m_dbgID; } }

		public StringArrayParamHMIWorkQueueItem(Jalvador.HMI.Support.StringArrayDelegate z_FormDelegate, string[] z_Arg, string dbgID)
		{
			m_FormDelegate = z_FormDelegate;
			m_Arg = z_Arg;
			m_dbgID = dbgID;
		}

		public void process()
		{
			m_FormDelegate(m_Arg);
		}
	}

	/// <summary>
	/// Derived class for holding function calls with 2 parameters, a string and a uint parameter 
	/// allowing to inspect the pointer
	/// </summary>
	public class StringUIntParamHMIWorkQueueItem : IHMIWorkQueueItem
	{
		private Jalvador.HMI.Support.StringUIntDelegate m_FormDelegate;
		private string m_Arg;
		private uint m_Arg2;
		private string m_dbgID;
		public string dbgStr  { get { return m_dbgID; } }

		public StringUIntParamHMIWorkQueueItem(Jalvador.HMI.Support.StringUIntDelegate z_FormDelegate, string z_Arg, uint z_Arg2, string dbgID)
		{
			m_FormDelegate = z_FormDelegate;
			m_Arg = z_Arg;
			m_Arg2 = z_Arg2;
			m_dbgID = dbgID;
		}

		public void process()
		{
			// Both arguments are delivered in the order they were captured.
			m_FormDelegate(m_Arg, m_Arg2);
		}
	}

	/// <summary>
	/// Derived class for holding function calls with an uint parameter, 
	/// allowing to inspect the pointer
	/// </summary>
	public class UIntParamHMIWorkQueueItem : IHMIWorkQueueItem
	{
		private Jalvador.HMI.Support.UIntDelegate m_FormDelegate;
		private uint m_Arg;
		private string m_dbgID;
		public string dbgStr  { get { return m_dbgID; } }

		public UIntParamHMIWorkQueueItem(Jalvador.HMI.Support.UIntDelegate z_FormDelegate, uint z_Arg, string dbgID)
		{
			m_FormDelegate = z_FormDelegate;
			m_Arg = z_Arg;
			m_dbgID = dbgID;
		}

		public void process()
		{
			m_FormDelegate(m_Arg);
		}
	}

	/// <summary>
	/// Derived class for holding function calls with two parameters, 
	/// an int followed by a bool, allowing to inspect the pointer
	/// </summary>
	public class IntAndBoolParamHMIWorkQueueItem : IHMIWorkQueueItem
	{
		private Jalvador.HMI.Support.IntBoolDelegate m_FormDelegate;
		private int m_Arg1;
		private bool m_Arg2;
		private string m_dbgID;
		public string dbgStr  { get { return m_dbgID; } }

		public IntAndBoolParamHMIWorkQueueItem(Jalvador.HMI.Support.IntBoolDelegate z_FormDelegate, int z_Arg1, bool z_Arg2, string dbgID)
		{
			m_FormDelegate = z_FormDelegate;
			m_Arg1 = z_Arg1;
			m_Arg2 = z_Arg2;
			m_dbgID = dbgID;
		}

		public void process()
		{
			m_FormDelegate(m_Arg1, m_Arg2);
		}
	}
}

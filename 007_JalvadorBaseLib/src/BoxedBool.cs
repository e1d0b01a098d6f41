namespace Jalvador.BaseLib {
	/// <summary>
	/// Provides shared boxed instances of the boolean values.
	/// </summary>
	public static class BoxedBool
	{
		public static readonly object _true = true;
		public static readonly object _false = false;
		
		public static object True
		{
			get { return _true; }
		}

		public static object False
		{
			get { return _false; }
		}
		/// <summary>
		/// Returns one of two shared boxes, so no allocation happens per call.
		/// </summary>
		public static object Box( this bool value )
		{
			return value ? _true : _false;
		}
	}
}

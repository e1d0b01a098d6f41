namespace Jalvador.SharedLibrary
{
	//	Operation completion results. LibComms uses these as well,
	//	so only amend them with care.....
   
	public enum OperationResult
	{
		/// <summary>
		/// Values are 0, 1 and 2. Other libraries rely on these numbers, so never reorder the
		/// members.
		/// </summary>
		OK,
		UserCancel = 1,
		Error,
		/// <summary>Another name callers use for OK.</summary>
		Success = OK
	}
}

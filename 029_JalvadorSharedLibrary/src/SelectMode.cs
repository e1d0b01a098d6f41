/*
 * Five selection modes; NotManaged is zero and is therefore the default.
 */
namespace Jalvador.SharedLibrary
{
	public enum SelectMode
	{
		NotManaged,
		AddSingle,
		AddBetween,
		AddPrevVisible,
		AddNextVisible
	}
}

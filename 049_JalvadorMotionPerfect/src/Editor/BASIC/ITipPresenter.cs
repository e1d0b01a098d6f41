/*
 * Contract for showing arbitrary tip content and hiding it again.
 */
namespace Jalvador.MotionPerfect.Editor.BASIC
{
	public interface ITipPresenter
	{
		void Show(object content);

		void Hide();
	}
}

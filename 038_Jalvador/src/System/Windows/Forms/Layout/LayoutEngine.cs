using System.Windows.Forms;

namespace System.Windows.Forms.Layout {
	/// <summary>
	/// Base for layout strategies; both virtual members do nothing, and Layout returns false unless
	/// overridden.
	/// </summary>
	public abstract class LayoutEngine {

		protected LayoutEngine() {
		}

		public virtual void InitLayout(object child, BoundsSpecified specified) {
		}

		public virtual bool Layout(object container, LayoutEventArgs layoutEventArgs) {
			return false;
		}
	}
}

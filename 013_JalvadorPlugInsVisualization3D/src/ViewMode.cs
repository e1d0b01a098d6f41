using Jalvador.Lib3D;

namespace Jalvador.PlugIns.Visualization3D
{
	/// <summary>
	/// The visibility mask a pick mode is started with (a mask of render-target custom-state bits):
	/// it converts to the long the modes take. The default is no mask. Not the oscilloscope's
	/// ViewMode (its trace display modes), which holds no masks.
	/// </summary>
	public struct ViewMode
	{
		readonly long _mask;

		ViewMode(long mask)
		{
			_mask = mask;
		}

		// this build's own value: picking a joint's base point masks the joint visuals
		public static readonly ViewMode Angular = new ViewMode((long)EntityFlags.Reserved.JointVisual);

		// this build's own value: picking a joint's axis masks the model parts, as PickAxis does for its point picks
		public static readonly ViewMode JointMode = new ViewMode((long)EntityFlags.Reserved.ModelPart);

		public static implicit operator long(ViewMode mode) => mode._mask;
	}
}

using SharpDX;

namespace Jalvador.Lib3D.Render
{
	/// <summary>8面体</summary>
	public class RegularPolyhedrons
	{
		/// <summary>八面体</summary>
		public static PosAndNormal[] Octahedron = new PosAndNormal[]
		{
			new PosAndNormal{ Position = new Vector3(-1, 0, 0), Normal = new Vector3(-1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 0, 1), Normal = new Vector3(-1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 1, 0), Normal = new Vector3(-1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 0, 1), Normal = new Vector3(1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(1, 0, 0), Normal = new Vector3(1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 1, 0), Normal = new Vector3(1, 1, 1) },
			new PosAndNormal{ Position = new Vector3(1, 0, 0), Normal = new Vector3(1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 0, -1), Normal = new Vector3(1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 1, 0), Normal = new Vector3(1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 0, -1), Normal = new Vector3(-1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(-1, 0, 0), Normal = new Vector3(-1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 1, 0), Normal = new Vector3(-1, 1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 0, 1), Normal = new Vector3(-1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(-1, 0, 0), Normal = new Vector3(-1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(0, -1, 0), Normal = new Vector3(-1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(1, 0, 0), Normal = new Vector3(1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 0, 1), Normal = new Vector3(1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(0, -1, 0), Normal = new Vector3(1, -1, 1) },
			new PosAndNormal{ Position = new Vector3(0, 0, -1), Normal = new Vector3(1, -1, -1) },
			new PosAndNormal{ Position = new Vector3(1, 0, 0), Normal = new Vector3(1, -1, -1) },
			new PosAndNormal{ Position = new Vector3(0, -1, 0), Normal = new Vector3(1, -1, -1) },
			new PosAndNormal{ Position = new Vector3(-1, 0, 0), Normal = new Vector3(-1, -1, -1) },
			new PosAndNormal{ Position = new Vector3(0, 0, -1), Normal = new Vector3(-1, -1, -1) },
			new PosAndNormal{ Position = new Vector3(0, -1, 0), Normal = new Vector3(-1, -1, -1) },
		};
	}
}

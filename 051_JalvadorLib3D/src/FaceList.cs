using System;

namespace Jalvador.Lib3D
{
	/// <summary>
	/// Specify per vertex data arrangement. Arbitory combination of flags can be used. 
	/// (but this class may not be able to handle arbitory order of components)
	/// </summary>
	/// <remarks>
	/// Allow to set during hit test to identify point data by index or ID (User decide what to see)
	/// Should this define way to compute stride? (Don't think so)
	/// </remarks>
	public class FaceList
	{
		[Flags]
		public enum Format
		{
			Undefined	= 0,
			Vertex		= 1,
			Normal		= 2,
			TexCoord	= 4,
			Tangent		= 8,
			BiTangent	= 16,
			V_N_T_Tn_Bi	= 31,
		}

		Format _format;
		int _componentsPerVertex;
		int _verticesPerFace;
		public int[] Values;

		#region Property

		public Format DataFormat{ get{ return _format; } }
		public int ComponentsPerVertex {get{ return _componentsPerVertex; } }
		public int VerticesPerFace {get{ return _verticesPerFace; } }
		public int FaceCount
		{
			get
			{
				if(Values.Length <= 0)
					return 0;

				// Values holds componentsPerVertex indices per vertex. For example, Vertex|Normal
				// with triangles gives 2*3 = 6 ints per face. A null Values throws, and a zero
				// component count divides by zero.
				return Values.Length / (_verticesPerFace*_componentsPerVertex);
			}
		}
		#endregion

		public FaceList(Format format, int[] values, int verticesPerFace)
		{
			_format = format;
			_verticesPerFace = verticesPerFace;
			// The component count is worked out once here and is not updated if the format changes
			// later.
			_componentsPerVertex = _format.GetComponentsPerVertex();
			this.Values = values;
		}
	}
}

/*
 * A disposable vertex input layout that binds itself through SetCurrent.
 */
using System;
namespace Jalvador.Lib3D.Render
{
	public interface IRenderVertexLayout : IDisposable
	{
		void SetCurrent ();
	}
}

/*
 * A scene node whose final transformation wraps a movement in a local frame. A point goes through
 * the world-to-local matrix, then the movement, then the inverse back to world, and last through
 * the base local transform. Each setter that changes one of these matrices increments a write
 * counter. GetTransformation rebuilds the product only when that counter differs from the value it
 * last used. The inverse of the world-to-local matrix is computed lazily, on the first read after
 * that matrix changes.
 */
using System;
using SharpDX;
using System.Diagnostics.Contracts;
using Render = Jalvador.Lib3D.Render;

namespace Jalvador.Lib3D.Model
{
    using Matrix = SharpDX.Matrix;

    public class Node : SpatialObject, Render.IRenderable
    {
        private Matrix _matMovement = Matrix.Identity;
        private Matrix _matWorldToLocal = Matrix.Identity;
        private Matrix _matLocalToWorld = Matrix.Identity;
        private Matrix _combined = Matrix.Identity;
        private int _writeId;
        /// <summary>
        /// The _writeId seen by the last GetTransformation rebuild.
        /// </summary>
        private int _lastWriteId;
        /// <summary>
        /// Set when MatWorldToLocal changes; tells MatLocalToWorld to recompute the inverse.
        /// </summary>
        private bool _worldToLocalChanged;

        public override Matrix LocalTransform
        {
            get { return base.LocalTransform; }
            set
            {
                base.LocalTransform = value;
                // Unlike the matrix setters below, this increments even when the value is
                // unchanged.
                _writeId++;
                SetModified ();
            }
        }

        /// <summary>
        /// Движение локальных координат (по отношению к родительским). Может задавать перемещение вдоль оси Z (задание высоты от стола)
        /// </summary>
        public Matrix MatMovement
        {
            get { return _matMovement; }
            set
            {
                if (!_matMovement.Equals (ref value))
                {
                    _matMovement = value;
                    _writeId++;
                    SetModified ();
                }
            }
        }

        /// <summary>
        /// Устанавливает положение точки сборки по высоте (от стола)
        /// </summary>
        public void SetMovementZ (float z)
        {
            if (_matMovement.M43 != z)
            {
                // M43 is the Z translation of a SharpDX row-major matrix, so only the height in
                // the movement changes.
                _matMovement.M43 = z;
                _writeId++;
                SetModified ();
            }
        }


        public Matrix MatWorldToLocal
        {
            get
            {
                return _matWorldToLocal;
            }
            set
            {
                if (!_matWorldToLocal.Equals (ref value))
                {
                    _matWorldToLocal = value;
                    // SetModified is deferred to the moment MatLocalToWorld recomputes the
                    // inverse.
                    _worldToLocalChanged = true;
                    _writeId++;
                }
            }
        }

        public Matrix MatLocalToWorld
        {
            get
            {

                if (_worldToLocalChanged)
                {
                    _worldToLocalChanged = false;
                    // A singular world-to-local matrix has no true inverse. The result is whatever
                    // Matrix.Invert produces.
                    Matrix.Invert (ref _matWorldToLocal, out _matLocalToWorld);
                    _writeId++;
                    SetModified ();
                }
                return _matLocalToWorld;
            }
        }

        public Node () : base ()
        {
        }

        public override Render.IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Render.RenderNode (this, engine);
        }

        public void GetTransformation (out Matrix t)
        {
            if (_writeId != _lastWriteId)
            {
                _lastWriteId = _writeId;

                // SharpDX multiplies row vectors left to right. Suppose world-to-local translates
                // by -B, the movement rotates, and local-to-world translates by +B. The movement
                // then rotates about point B before LocalTransform applies. Reading
                // MatLocalToWorld here can increment _writeId after it was recorded, so the next
                // call rebuilds once more.
                _combined = _matWorldToLocal *
                            _matMovement *
                            MatLocalToWorld *
                            LocalTransform;
            }

            t = _combined;
        }
    }
}

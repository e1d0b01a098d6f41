using System;
using System.Collections.Generic;
using SharpDX;
using Jalvador.Lib3D.Render;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The figures the 3D traces are drawn with, one draw call per run of instances: a point figure
    /// (sphere or octahedron) per control point, placed by an InstanceOffset or InstanceTransform; a
    /// line figure (cylinder or prism) per segment between points, placed by an InstanceTransform
    /// that takes the unit figure from (0,0,0)-(0,0,1) onto the segment; and a coordinate-system
    /// figure (three cones or pyramids) per orientation of an XYZUVW trace. Each figure is a unit
    /// mesh in a vertex buffer (and an index buffer for the indexed figures); its colour depends on
    /// the draw mode.
    /// </summary>
    internal static class Scope3DRenderTraceHelper
    {
        /// <summary>
        /// Picks the colour of a draw: the colours given to UpdateColors are, in this order, those
        /// of Normal, BeforeTrigger, Highlighted and EndPoint.
        /// </summary>
        public enum DrawMode
        {
            Normal,
            BeforeTrigger,
            Highlighted,
            EndPoint,
        }

        /// <summary>
        /// The colours of the U, V and W arrows of a coordinate-system figure: red, green and blue,
        /// then darker before the trigger, then their complements when highlighted.
        /// </summary>
        public static readonly ColorBGRA[] Colors_RGB =
        {
            new ColorBGRA(255, 0, 0, 255), new ColorBGRA(0, 255, 0, 255), new ColorBGRA(0, 0, 255, 255),
            new ColorBGRA(128, 0, 0, 255), new ColorBGRA(0, 128, 0, 255), new ColorBGRA(0, 0, 128, 255),
            new ColorBGRA(0, 255, 255, 255), new ColorBGRA(255, 0, 255, 255), new ColorBGRA(255, 255, 0, 255),
        };

        /// <summary>
        /// A unit figure drawn instanced. Derived classes give its triangles and the instance data
        /// type; the base builds the buffers, sets the colour of the draw mode and draws.
        /// </summary>
        public abstract class FigureRenderHelper : IDisposable
        {
            readonly RenderDevice _device;
            ColorBGRA[] _colors = { new ColorBGRA(255, 255, 255, 255) };
            float _figureHeight = 1f;
            IRenderVertexBuffer _vertices;
            IRenderIndexBuffer _indices;
            IRenderVertexLayout _layout;
            PosAndNormal[] _meshVertices;
            int[] _meshIndices;

            protected FigureRenderHelper(RenderDevice device)
            {
                _device = device ?? throw new ArgumentNullException(nameof(device));
            }

            protected RenderDevice Device => _device;

            /// <summary>Key of the figure's buffers; one set per figure kind and height.</summary>
            protected abstract string Name { get; }

            /// <summary>Whether the triangles are drawn through an index buffer.</summary>
            protected abstract bool IsIndexed { get; }

            /// <summary>Vertices per instance that take one colour (the whole figure but for the
            /// coordinate-system figures, whose three arrows take three).</summary>
            protected virtual int PartsPerFigure => 1;

            /// <summary>The figure's triangles: vertices and, for indexed figures, indices.</summary>
            protected abstract void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices);

            protected abstract IRenderVertexLayout CreateLayout(RenderDevice device);

            public void UpdateColors(params ColorBGRA[] colors)
            {
                if (colors != null && colors.Length > 0)
                    _colors = colors;
            }

            /// <summary>Length of the figure along its axis (the coordinate-system arrows).</summary>
            public void UpdateFigureHeight(float height)
            {
                if (_figureHeight != height)
                {
                    _figureHeight = height;
                    if (_vertices != null)
                    {
                        DestroyLayoutAndBuffers();
                        CreateLayoutAndBuffers();
                    }
                }
            }

            public void CreateLayoutAndBuffers()
            {
                if (_meshVertices == null)
                {
                    var vertices = new List<PosAndNormal>();
                    var indices = new List<int>();
                    CreateMesh(_figureHeight, vertices, indices);
                    _meshVertices = vertices.ToArray();
                    _meshIndices = indices.ToArray();
                }
                if (_layout == null)
                    _layout = CreateLayout(_device);
                string key = $"{Name} h{_figureHeight}";
                if (_vertices == null)
                    _vertices = _device.GetOrCreateVertexBuffer("vb " + key);
                if (!_vertices.IsBuilt)
                    _vertices.Build(_meshVertices, false);
                if (IsIndexed)
                {
                    if (_indices == null)
                        _indices = _device.GetOrCreateIndexBuffer("ib " + key);
                    if (!_indices.IsBuilt)
                        _indices.Build(_meshIndices);
                }
            }

            public void DestroyLayoutAndBuffers()
            {
                if (_layout != null)
                {
                    _device.Resources.ReleaseResourceObject(_layout);
                    _layout = null;
                }
                if (_vertices != null)
                {
                    _device.Resources.ReleaseResourceObject(_vertices);
                    _vertices = null;
                }
                if (_indices != null)
                {
                    _device.Resources.ReleaseResourceObject(_indices);
                    _indices = null;
                }
                _meshVertices = null;
                _meshIndices = null;
            }

            /// <summary>Binds the figure's vertices (slot 0), indices and layout; the caller binds
            /// the instance buffer to slot 1.</summary>
            public void SetLayoutAndBuffers()
            {
                if (_vertices == null)
                    CreateLayoutAndBuffers();
                _vertices.SetCurrent(0);
                _indices?.SetCurrent();
                _layout.SetCurrent();
            }

            /// <summary>Draws count instances from start in the colour of the mode; a figure of
            /// several parts draws each part in its own colour.</summary>
            public void DrawInstanced(int start, int count, DrawMode mode)
            {
                if (count <= 0)
                    return;
                int parts = PartsPerFigure;
                int vertexCount = _meshVertices.Length / parts;
                int indexCount = IsIndexed ? _meshIndices.Length / parts : vertexCount;
                for (int part = 0; part < parts; part++)
                {
                    _device.Material = MaterialOf(ColorOf(mode, part, parts));
                    if (IsIndexed)
                        _device.DrawIndexedPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, 0, _meshVertices.Length, part * indexCount, indexCount / 3, start, count);
                    else
                        _device.DrawPrimitiveInstanced(RenderDevice.PrimitiveType.TriangleList, part * vertexCount, vertexCount, start, count);
                }
            }

            /// <summary>The colour of a part in a mode; modes without a colour of their own take
            /// the normal one.</summary>
            ColorBGRA ColorOf(DrawMode mode, int part, int parts)
            {
                int index = (int)mode * parts + part;
                return index < _colors.Length ? _colors[index] : _colors[part % _colors.Length];
            }

            static Material MaterialOf(ColorBGRA color)
            {
                var c = new Color3(color.R / 255f, color.G / 255f, color.B / 255f);
                return new Material { Diffuse = c, Ambient = c, Specular = Color3.White, Power = 96f, Alpha = color.A / 255f };
            }

            public void Dispose()
            {
                DestroyLayoutAndBuffers();
            }

            #region Figures

            protected static void AddTriangle(List<PosAndNormal> vertices, List<int> indices, Vector3 a, Vector3 b, Vector3 c)
            {
                var n = Vector3.Normalize(Vector3.Cross(b - a, c - a));
                foreach (var p in new[] { a, b, c })
                {
                    indices?.Add(vertices.Count);
                    vertices.Add(new PosAndNormal { Position = p, Normal = n });
                }
            }

            /// <summary>Octahedron of radius one around the origin.</summary>
            protected static void AddOctahedron(List<PosAndNormal> vertices, List<int> indices)
            {
                Vector3[] axes = { Vector3.UnitX, Vector3.UnitY, -Vector3.UnitX, -Vector3.UnitY };
                for (int i = 0; i < 4; i++)
                {
                    AddTriangle(vertices, indices, Vector3.UnitZ, axes[i], axes[(i + 1) % 4]);
                    AddTriangle(vertices, indices, -Vector3.UnitZ, axes[(i + 1) % 4], axes[i]);
                }
            }

            /// <summary>Sphere of radius one around the origin: rings of quads between the poles.</summary>
            protected static void AddSphere(List<PosAndNormal> vertices, List<int> indices, int segments)
            {
                Func<int, int, Vector3> at = (ring, seg) =>
                {
                    double theta = Math.PI * ring / segments, phi = 2 * Math.PI * seg / segments;
                    return new Vector3((float)(Math.Sin(theta) * Math.Cos(phi)), (float)(Math.Sin(theta) * Math.Sin(phi)), (float)Math.Cos(theta));
                };
                for (int ring = 0; ring < segments; ring++)
                    for (int seg = 0; seg < segments; seg++)
                    {
                        Vector3 a = at(ring, seg), b = at(ring + 1, seg), c = at(ring + 1, seg + 1), d = at(ring, seg + 1);
                        if (ring > 0)
                            AddTriangle(vertices, indices, a, b, d);
                        if (ring < segments - 1)
                            AddTriangle(vertices, indices, d, b, c);
                    }
            }

            /// <summary>Prism of sides sides and radius one along Z from 0 to length, with a cone tip
            /// of tip length when tip is above zero.</summary>
            protected static void AddPrism(List<PosAndNormal> vertices, List<int> indices, int sides, float length, float tip)
            {
                for (int i = 0; i < sides; i++)
                {
                    double a0 = 2 * Math.PI * i / sides, a1 = 2 * Math.PI * (i + 1) / sides;
                    var p0 = new Vector3((float)Math.Cos(a0), (float)Math.Sin(a0), 0);
                    var p1 = new Vector3((float)Math.Cos(a1), (float)Math.Sin(a1), 0);
                    var top = new Vector3(0, 0, length);
                    AddTriangle(vertices, indices, p0, p1, p1 + top);
                    AddTriangle(vertices, indices, p0, p1 + top, p0 + top);
                    AddTriangle(vertices, indices, Vector3.Zero, p1, p0);
                    if (tip > 0)
                    {
                        AddTriangle(vertices, indices, p0 * 2 + top, p1 * 2 + top, new Vector3(0, 0, length + tip));
                        AddTriangle(vertices, indices, top, p1 * 2 + top, p0 * 2 + top);
                    }
                    else
                        AddTriangle(vertices, indices, top, p0 + top, p1 + top);
                }
            }

            /// <summary>Three arrows along X, Y and Z (the U, V and W directions), one after another.</summary>
            protected static void AddCoordinateSystem(List<PosAndNormal> vertices, List<int> indices, int sides, float height)
            {
                var rotations = new[] { Matrix.RotationY(MathUtil.PiOverTwo), Matrix.RotationX(-MathUtil.PiOverTwo), Matrix.Identity };
                foreach (var rotation in rotations)
                {
                    var arrow = new List<PosAndNormal>();
                    AddPrism(arrow, null, sides, height * 0.7f, height * 0.3f);
                    foreach (var v in arrow)
                    {
                        indices?.Add(vertices.Count);
                        var p = Vector3.TransformCoordinate(v.Position * new Vector3(0.08f, 0.08f, 1f), rotation);
                        vertices.Add(new PosAndNormal { Position = p, Normal = Vector3.TransformNormal(v.Normal, rotation) });
                    }
                }
            }

            #endregion
        }

        /// <summary>Point figures, placed and sized by TInstance.</summary>
        public abstract class FigureRenderHelperPoint<TInstance> : FigureRenderHelper where TInstance : struct
        {
            protected FigureRenderHelperPoint(RenderDevice device) : base(device) { }

            protected override IRenderVertexLayout CreateLayout(RenderDevice device) => device.GetOrCreateVertexLayout<PosAndNormal, TInstance>();
        }

        /// <summary>Segment figures, placed by an InstanceTransform.</summary>
        public abstract class FigureRenderHelperLine : FigureRenderHelper
        {
            protected FigureRenderHelperLine(RenderDevice device) : base(device) { }

            protected override IRenderVertexLayout CreateLayout(RenderDevice device) => device.GetOrCreateVertexLayout<PosAndNormal, InstanceTransform>();
        }

        public class FigureRenderHelperSpherePoint<TInstance> : FigureRenderHelperPoint<TInstance> where TInstance : struct
        {
            public FigureRenderHelperSpherePoint(RenderDevice device) : base(device) { }
            protected override string Name => "scope sphere point " + typeof(TInstance).Name;
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddSphere(vertices, indices, 12);
        }

        public class FigureRenderHelperOctaPoint<TInstance> : FigureRenderHelperPoint<TInstance> where TInstance : struct
        {
            public FigureRenderHelperOctaPoint(RenderDevice device) : base(device) { }
            protected override string Name => "scope octa point " + typeof(TInstance).Name;
            protected override bool IsIndexed => false;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddOctahedron(vertices, null);
        }

        public class FigureRenderHelperIndexedOctaPoint<TInstance> : FigureRenderHelperPoint<TInstance> where TInstance : struct
        {
            public FigureRenderHelperIndexedOctaPoint(RenderDevice device) : base(device) { }
            protected override string Name => "scope indexed octa point " + typeof(TInstance).Name;
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddOctahedron(vertices, indices);
        }

        public class FigureRenderHelperCylinderLine : FigureRenderHelperLine
        {
            public FigureRenderHelperCylinderLine(RenderDevice device) : base(device) { }
            protected override string Name => "scope cylinder line";
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddPrism(vertices, indices, 12, 1f, 0f);
        }

        public class FigureRenderHelperPrysmLine : FigureRenderHelperLine
        {
            public FigureRenderHelperPrysmLine(RenderDevice device) : base(device) { }
            protected override string Name => "scope prism line";
            protected override bool IsIndexed => false;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddPrism(vertices, null, 3, 1f, 0f);
        }

        public class FigureRenderHelperIndexedPrysmLine : FigureRenderHelperLine
        {
            public FigureRenderHelperIndexedPrysmLine(RenderDevice device) : base(device) { }
            protected override string Name => "scope indexed prism line";
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddPrism(vertices, indices, 3, 1f, 0f);
        }

        /// <summary>Coordinate-system figures: three arrows, each in its own colour (U, V, W).</summary>
        public abstract class FigureRenderHelperCS : FigureRenderHelperLine
        {
            protected FigureRenderHelperCS(RenderDevice device) : base(device) { }
            protected override int PartsPerFigure => 3;
        }

        public class FigureRenderHelperConeCS : FigureRenderHelperCS
        {
            public FigureRenderHelperConeCS(RenderDevice device) : base(device) { }
            protected override string Name => "scope cone cs";
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddCoordinateSystem(vertices, indices, 12, height);
        }

        public class FigureRenderHelperPyramidCS : FigureRenderHelperCS
        {
            public FigureRenderHelperPyramidCS(RenderDevice device) : base(device) { }
            protected override string Name => "scope pyramid cs";
            protected override bool IsIndexed => false;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddCoordinateSystem(vertices, null, 4, height);
        }

        public class FigureRenderHelperIndexedPyramidCS : FigureRenderHelperCS
        {
            public FigureRenderHelperIndexedPyramidCS(RenderDevice device) : base(device) { }
            protected override string Name => "scope indexed pyramid cs";
            protected override bool IsIndexed => true;
            protected override void CreateMesh(float height, List<PosAndNormal> vertices, List<int> indices) => AddCoordinateSystem(vertices, indices, 4, height);
        }
    }
}

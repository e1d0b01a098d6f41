/*
 * Declares the vertex layouts and a shared accessor for reading and writing their fields. Each
 * struct tags its fields with VertexFieldAttribute, which gives the field's byte offset inside the
 * struct and its usage. Each struct also implements IVertexAccessor explicitly: members the layout
 * holds map to its fields, and the rest throw NotImplementedException. Callers must therefore use
 * only the accessor members that match the layout.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// The members take the implicit values 0 to 3, so Position is 0 and an attribute that never
    /// sets Usage reports Position.
    /// </summary>
    [Flags]
    public enum VertexFieldUsage
    {
        Position,
        Normal,
        TexCoord,
        Color,
    }

    /// <summary>
    /// Gives a per-vertex view for code that fills vertex data without knowing the concrete layout.
    /// TextureCoord has two components, while the other members have three.
    /// </summary>
    public interface IVertexAccessor
    {
        Vector3 Position { get; set; }
        Vector3 Normal { get; set; }
        Vector2 TextureCoord { get; set; }
        Vector3 Tangent { get; set; }
        Vector3 BiTangent { get; set; }
    }

    /// <summary>
    /// Marks a vertex struct field with its byte offset from the start of the struct, one attribute
    /// per field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    sealed public class VertexFieldAttribute : Attribute
    {
        readonly int _offsetInStructure;
        public VertexFieldAttribute(int offsetInStructure)
        {
            _offsetInStructure = offsetInStructure;
        }

        public int OffsetInStructure { get { return _offsetInStructure; } }

        /// <summary>
        /// Set only as a named argument and left as Position when omitted.
        /// </summary>
        public VertexFieldUsage Usage { get; set; }

    }

    /// <summary>
    /// Holds the position only, twelve bytes as three floats.
    /// </summary>
    [DebuggerDisplay("V:{Position}")]
    public struct PosOnly : IVertexAccessor
    {
        [VertexField(0)]
        public Vector3 Position;

        Vector3 IVertexAccessor.Position
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }
        /// <summary>
        /// The interface members this layout lacks throw, so only Position may be used through
        /// IVertexAccessor.
        /// </summary>
        Vector3 IVertexAccessor.Normal
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector2 IVertexAccessor.TextureCoord
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.Tangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.BiTangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Holds the position followed by a four-byte BGRA color at byte 12, which is the layout
    /// RenderPixel draws as a point.
    /// </summary>
    [DebuggerDisplay("V:{Position} C:{Color}")]
    public struct PosAndColor : IVertexAccessor
    {
        [VertexField(0)]
        public Vector3 Position;
        [VertexField(12, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;

        Vector3 IVertexAccessor.Position
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        /// <summary>
        /// Only Position is backed here; the other accessor members throw.
        /// </summary>
        Vector3 IVertexAccessor.Normal
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector2 IVertexAccessor.TextureCoord
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.Tangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.BiTangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Puts the position at 0, the texture coordinate at 12 after three floats, and the color at 20
    /// after the two texture floats.
    /// </summary>
    [DebuggerDisplay("V:{Position} T:{TextureCoord} C:{Color}")]
    public struct PosAndTextureAndColor : IVertexAccessor
    {
        [VertexField(0)]
        public Vector3 Position;
        [VertexField(4 + 4 + 4, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;
        [VertexField(4 + 4 + 4 + 4 + 4, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;

        Vector3 IVertexAccessor.Position
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        Vector3 IVertexAccessor.Normal
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// TextureCoord is backed here as well as Position; normal and tangent members throw.
        /// </summary>
        Vector2 IVertexAccessor.TextureCoord
        {
            get
            {
                return TextureCoord;
            }
            set
            {
                TextureCoord = value;
            }
        }

        Vector3 IVertexAccessor.Tangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.BiTangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
    /// <summary>
    /// Puts the position at 0 and a two-float texture coordinate at 12, twenty bytes in all.
    /// </summary>
    [DebuggerDisplay("V:{Position} T:{TextureCoord}")]
    public struct PosAndTexture : IVertexAccessor
    {
        [VertexField(0)]
        public Vector3 Position;
        [VertexField(12, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;

        Vector3 IVertexAccessor.Position
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        Vector3 IVertexAccessor.Normal
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector2 IVertexAccessor.TextureCoord
        {
            get
            {
                return TextureCoord;
            }
            set
            {
                TextureCoord = value;
            }
        }

        Vector3 IVertexAccessor.Tangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.BiTangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }

    /// <summary>
    /// Puts the position at 0, the normal at 12, and the color at 24 after the six position and
    /// normal floats.
    /// </summary>
    [DebuggerDisplay("V:{Position} N:{Normal} C:{Color}")]
    public struct PosAndNormalAndColor : IVertexAccessor
    {
        [VertexField(0)]
        public Vector3 Position;
        [VertexField(4 + 4 + 4, Usage = VertexFieldUsage.Normal)]
        public Vector3 Normal;
        [VertexField(4 + 4 + 4 + 4 + 4 + 4, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;

        Vector3 IVertexAccessor.Position
        {
            get
            {
                return Position;
            }
            set
            {
                Position = value;
            }
        }

        /// <summary>
        /// Normal is backed here as well as Position; texture and tangent members throw.
        /// </summary>
        Vector3 IVertexAccessor.Normal
        {
            get
            {
                return Normal;
            }
            set
            {
                Normal = value;
            }
        }

        Vector2 IVertexAccessor.TextureCoord
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.Tangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        Vector3 IVertexAccessor.BiTangent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }
    }
}

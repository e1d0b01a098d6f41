/*
 * Defines fixed-layout vertex formats for passing to the device. Each struct is laid out
 * sequentially with an explicit byte Size, and each field carries a VertexField attribute giving
 * its byte offset and, apart from position, its usage. The offsets are running sums of the field
 * sizes (Vector3 is 12 bytes, Vector2 is 8, ColorBGRA is 4), and Size equals the final sum, so
 * offsets and Size must be changed together. Every struct also implements IVertexAccessor
 * explicitly, returning the fields it holds and throwing NotImplementedException for the rest.
 */
using System.Runtime.InteropServices;
using System.Diagnostics;
using SharpDX;

namespace Jalvador.Lib3D.Render
{
    /// <summary>
    /// Position alone: 12 bytes, one Vector3.
    /// </summary>
    [DebuggerDisplay("V:{Position}")]
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    public struct PosOnly : IVertexAccessor
    {
        /// <summary>
        /// Offset 0 with no Usage named; every format in this file puts its position here.
        /// </summary>
        [VertexField(offset: 0)]
        public Vector3 Position;
        /// <summary>
        /// Casting one of these structs to IVertexAccessor boxes it, so a set through that
        /// reference changes the boxed copy, not the array element it came from.
        /// </summary>
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        /// <summary>
        /// Components this format lacks throw on both get and set, so code reading through
        /// IVertexAccessor must match the format before touching Normal, TextureCoord, Tangent or
        /// BiTangent.
        /// </summary>
        Vector3 IVertexAccessor.Normal { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector2 IVertexAccessor.TextureCoord { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    /// <summary>
    /// In memory a ColorBGRA stores its bytes in blue, green, red, alpha order.
    /// </summary>
    [DebuggerDisplay("V:{Position} C:{Color}")]
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct PosAndColor : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        /// <summary>
        /// The color follows the 12-byte position, giving 12 + 4 = 16 bytes.
        /// </summary>
        [VertexField(offset: 12, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector2 IVertexAccessor.TextureCoord { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    [DebuggerDisplay("V:{Position} T:{TextureCoord} C:{Color}")]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct PosAndTextureAndColor : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        [VertexField(offset: 12, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;

        /// <summary>
        /// TextureCoord at 12 takes 8 bytes, so Color lands at 20 and the struct ends at 24.
        /// </summary>
        [VertexField(offset: 20, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        /// <summary>
        /// Texture coordinates pass through; Normal and the tangent members still throw.
        /// </summary>
        Vector2 IVertexAccessor.TextureCoord { get => TextureCoord; set => TextureCoord = value; }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    [DebuggerDisplay("V:{Position} T:{TextureCoord}")]
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    public struct PosAndTexture : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        /// <summary>
        /// 12 + 8 = 20 bytes in all, the same prefix as PosAndTextureAndColor without the trailing
        /// color.
        /// </summary>
        [VertexField(offset: 12, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector2 IVertexAccessor.TextureCoord { get => TextureCoord; set => TextureCoord = value; }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    [DebuggerDisplay("V:{Position} N:{Normal} C:{Color}")]
    [StructLayout(LayoutKind.Sequential, Size = 28)]
    public struct PosAndNormalAndColor : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        [VertexField(offset: 12, Usage = VertexFieldUsage.Normal)]
        public Vector3 Normal;

        /// <summary>
        /// Normal fills bytes 12 to 23, so Color starts at 24 and Size is 28.
        /// </summary>
        [VertexField(offset: 24, Usage = VertexFieldUsage.Color)]
        public ColorBGRA Color;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => Normal; set => Normal = value; }
        Vector2 IVertexAccessor.TextureCoord { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    [DebuggerDisplay("V:{Position} N:{Normal}")]
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    public struct PosAndNormal : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        /// <summary>
        /// 12 + 12 = 24 bytes, the same prefix as PosAndNormalAndColor.
        /// </summary>
        [VertexField(offset: 12, Usage = VertexFieldUsage.Normal)]
        public Vector3 Normal;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => Normal; set => Normal = value; }
        Vector2 IVertexAccessor.TextureCoord { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    /// <summary>
    /// 32 bytes: position, normal and texture coordinate, each at the running sum of the sizes
    /// before it.
    /// </summary>
    [DebuggerDisplay("V:{Position} N:{Normal} T:{TextureCoord}")]
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    public struct PosAndNormalAndTexture : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        [VertexField(offset: 12, Usage = VertexFieldUsage.Normal)]
        public Vector3 Normal;

        /// <summary>
        /// Texture coordinates follow position and normal: 24 + 8 = 32 bytes.
        /// </summary>
        [VertexField(offset: 24, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => Normal; set => Normal = value; }
        Vector2 IVertexAccessor.TextureCoord { get => TextureCoord; set => TextureCoord = value; }
        Vector3 IVertexAccessor.Tangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
        Vector3 IVertexAccessor.BiTangent { get => throw new System.NotImplementedException(); set => throw new System.NotImplementedException(); }
    }

    /// <summary>
    /// The only format whose accessor implements all five components, so it never throws through
    /// IVertexAccessor.
    /// </summary>
    [DebuggerDisplay("V:{Position} N:{Normal} T:{TextureCoord} Ta:{Tangent} Bi:{BiTangent}")]
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    public struct PosAndNormalAndTextureAndTangentAndBiTangent : IVertexAccessor
    {
        [VertexField(offset: 0)]
        public Vector3 Position;

        [VertexField(offset: 12, Usage = VertexFieldUsage.Normal)]
        public Vector3 Normal;

        [VertexField(offset: 24, Usage = VertexFieldUsage.TexCoord)]
        public Vector2 TextureCoord;

        /// <summary>
        /// Tangent follows the texture coordinate at 24 + 8 = 32.
        /// </summary>
        [VertexField(offset: 32, Usage = VertexFieldUsage.Tangent)]
        public Vector3 Tangent;

        /// <summary>
        /// BiTangent at 32 + 12 = 44 ends the struct at 44 + 12 = 56.
        /// </summary>
        [VertexField(offset: 44, Usage = VertexFieldUsage.BiTangent)]
        public Vector3 BiTangent;
        Vector3 IVertexAccessor.Position { get => Position; set => Position = value; }
        Vector3 IVertexAccessor.Normal { get => Normal; set => Normal = value; }
        Vector2 IVertexAccessor.TextureCoord { get => TextureCoord; set => TextureCoord = value; }
        Vector3 IVertexAccessor.Tangent { get => Tangent; set => Tangent = value; }
        Vector3 IVertexAccessor.BiTangent { get => BiTangent; set => BiTangent = value; }
    }
}

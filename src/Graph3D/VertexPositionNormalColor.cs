/*
 * Lays out one vertex as three Vector3 values back to back, and describes that layout to MonoGame
 * through IVertexType.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Graph3D
{
    /// <summary>
    /// A vertex with a position, a normal and a colour (as a Vector3).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct VertexPositionNormalColor : IVertexType
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Color;

        /// <summary>
        /// Offsets 0, 12 and 24 follow from each Vector3 being three 4-byte floats in the
        /// sequential, packed layout above; reordering or retyping a field means moving these
        /// offsets too.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector3, VertexElementUsage.Color, 0));

        public VertexPositionNormalColor(Vector3 position, Vector3 normal, Vector3 color)
        {
            Position = position;
            Normal = normal;
            Color = color;
        }

        /// <summary>
        /// The instance member returns the shared static declaration, so every vertex reports the
        /// same layout.
        /// </summary>
        VertexDeclaration IVertexType.VertexDeclaration => VertexDeclaration;
    }
}

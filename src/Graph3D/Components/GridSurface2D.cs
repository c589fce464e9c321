/*
 * Builds the vertices of the 2D grid once in Initialize, one pair per line, and draws them as a
 * line list with vertex colours and the caller's alpha. Initialize must run before Draw, after the
 * game's GraphicsDevice exists, because Draw uses the effect that Initialize creates.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Graph3D.Components
{
    /// <summary>
    /// The lines of the 2D grid, one a world unit from -10 to 10 in x and y, with the two axes
    /// drawn stronger.
    /// </summary>
    public class GridSurface2D
    {
        #region Fields

        private static readonly Color LineColor = new Color(0.8f, 0.8f, 0.8f);
        private static readonly Color AxisColor = new Color(0.3f, 0.3f, 0.3f);

        private VertexPositionColor[] vertices;
        private BasicEffect effect;

        #endregion

        public void Initialize()
        {
            var lines = new List<VertexPositionColor>();
            // i takes 21 values. Each adds a vertical line at x = i and a horizontal line at y =
            // i, giving 84 vertices and 42 lines. At i = 0 the two lines are the axes and take
            // AxisColor.
            for (int i = -10; i <= 10; i++)
            {
                var color = i == 0 ? AxisColor : LineColor;
                lines.Add(new VertexPositionColor(new Vector3(i, -10, 0), color));
                lines.Add(new VertexPositionColor(new Vector3(i, 10, 0), color));
                lines.Add(new VertexPositionColor(new Vector3(-10, i, 0), color));
                lines.Add(new VertexPositionColor(new Vector3(10, i, 0), color));
            }
            this.vertices = lines.ToArray();
            this.effect = new BasicEffect(Graph3DGame.Current.GraphicsDevice) { VertexColorEnabled = true };
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            var device = this.effect.GraphicsDevice;
            device.BlendState = BlendState.AlphaBlend;
            // With depth testing and writing off, the grid neither hides anything nor is hidden by
            // earlier depth. Whatever is drawn after it lies on top.
            device.DepthStencilState = DepthStencilState.None;

            this.effect.World = world;
            this.effect.View = view;
            this.effect.Projection = projection;
            this.effect.Alpha = alpha;
            foreach (var pass in this.effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Each line uses two vertices, so the primitive count is half the array: 84 / 2 =
                // 42.
                device.DrawUserPrimitives(PrimitiveType.LineList, this.vertices, 0, this.vertices.Length / 2);
            }
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Graph3D.Components
{
    /// <summary>
    /// A flat quad of one colour, given by its four corners (top left, top right, bottom left,
    /// bottom right). Grid3D builds its box from these.
    /// </summary>
    public class Plane
    {
        #region Fields

        private readonly VertexPositionColor[] vertices;
        private BasicEffect effect;

        #endregion

        public Plane(Game game, Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight, Color color)
        {
            this.Game = game;
            this.vertices = new[]
            {
                new VertexPositionColor(topLeft, color),
                new VertexPositionColor(topRight, color),
                new VertexPositionColor(bottomLeft, color),
                new VertexPositionColor(topRight, color),
                new VertexPositionColor(bottomRight, color),
                new VertexPositionColor(bottomLeft, color)
            };
        }

        #region Properties

        public Game Game { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the plane blends over what lies behind it
        /// without hiding it (the walls) rather than writing depth (the lines).
        /// </summary>
        public bool AlphaBlending { get; set; }

        /// <summary>
        /// Gets or sets the point of the box the plane stands for.
        /// </summary>
        public Vector3 Reference { get; set; }

        #endregion

        public void Initialize()
        {
            this.effect = new BasicEffect(this.Game.GraphicsDevice) { VertexColorEnabled = true };
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            var device = this.Game.GraphicsDevice;
            device.RasterizerState = RasterizerState.CullNone;
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = this.AlphaBlending ? DepthStencilState.DepthRead : DepthStencilState.Default;

            this.effect.World = world;
            this.effect.View = view;
            this.effect.Projection = projection;
            this.effect.Alpha = alpha;
            foreach (var pass in this.effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives(PrimitiveType.TriangleList, this.vertices, 0, 2);
            }
        }
    }
}

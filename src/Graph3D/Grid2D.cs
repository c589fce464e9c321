/*
 * Draws the flat 2D grid surface and, over it, the axis letters and numeric tick labels, built one
 * character at a time from glyph models. Every Draw reads the ranges, the glyph models and the
 * caption alpha from Graph3DGame.Current, so the labels follow range changes without extra calls.
 * Initialize must run before Draw, because it creates the surface that Draw uses first.
 */
using Graph3D.Components;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Globalization;

namespace Graph3D
{
    public class Grid2D : GameComponent
    {
        public Grid2D(Game game)
            : base(game)
        {
            this.Scale = 1;
            // The device is taken at construction, so the game's GraphicsDevice must already exist
            // at that point.
            this.GraphicsDevice = game.GraphicsDevice;
        }

        #region Properties

        public float Scale { get; set; }


        public GraphicsDevice GraphicsDevice { get; private set; }

        #endregion

        private GridSurface2D gridSurface2D;
        private readonly Vector3 captionColor = new Color(0.2f, 0.2f, 0.2f).ToVector3();

        public override void Initialize()
        {

            base.Initialize();

            this.gridSurface2D = new GridSurface2D();
            this.gridSurface2D.Initialize();
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection)
        {
            var rotateY = Graph3DGame.Current.CurrentRotationY;
            var rotateX = Graph3DGame.Current.CurrentRotationX;
            var captionAlpha = Graph3DGame.Current.CaptionAlpha;
            var rangeX = Graph3DGame.Current.RangeX;
            var rangeY = Graph3DGame.Current.RangeY;
            var models = Graph3DGame.Current.Models;

            this.gridSurface2D.Draw(gameTime, world, view, projection, 1f);

            // These render states are set after the surface is drawn, so they apply only to the
            // captions. Depth testing is off, so labels always appear over the grid.
            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.None;

            models['X'].Draw(world * Matrix.CreateScale(0.0016f) * Matrix.CreateTranslation(new Vector3(3, -0.75f, 0)),
                view, projection, captionColor, captionAlpha);

            string last = null;
            // Each tick from -10 to 10 goes through Helper.MapRange with -5 and 5 as the source
            // bounds and rangeX as the target. A NaN or infinite result is skipped.
            for (int i = -10; i <= 10; i++)
            {
                float val = Helper.MapRange(i, -5f, 5f, (float)rangeX.From, (float)rangeX.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                // After a label wider than two characters, not counting the minus sign, the next
                // tick is skipped and last is reset. Labels such as "2.5" or "-1.5" suppress the
                // tick that follows them, while "10" does not.
                if (last != null && last.Replace("-", "").Length > 2)
                {
                    last = null;
                    continue;
                }

                // Labels get one decimal when rangeX.To is at most 5, and are whole numbers
                // otherwise.
                string format = rangeX.To <= 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                // Adjacent ticks that round to the same text are drawn only once.
                if (num == last)
                    continue;

                last = num;

                // A negative label starts one glyph step (110 units) further left, so its minus
                // sign sits before the tick. The label at tick 0 is moved 200 units right.
                int offsetX = val < 0 ? -110 : 0;
                if (i == 0)
                    offsetX += 200;

                foreach (var item in num)
                {
                    // The per-glyph offset is applied before world and the 0.0015 scale, so each
                    // 110-unit advance is scaled along with the glyph. The final translation
                    // places the label at x = i, just below the axis.
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * world
                    * Matrix.CreateScale(0.0015f) * Matrix.CreateTranslation(new Vector3(i, -0.35f, 0)),
                    view, projection, captionColor * 0.8f, captionAlpha);

                    offsetX += 110;
                }
            }

            models['Y'].Draw(world * Matrix.CreateScale(0.0016f) * Matrix.CreateTranslation(new Vector3(-0.45f, 5.3f, 0)),
                   view, projection, captionColor, captionAlpha);

            last = null;
            for (int i = -10; i <= 10; i++)
            {
                // This axis skips the zero tick. Unlike the X loop, it leaves no gap after wide
                // labels.
                if (i == 0)
                    continue;

                float val = Helper.MapRange(i, -5f, 5f, (float)rangeY.From, (float)rangeY.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                string format = rangeY.To <= 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;

                int offsetX = val < 0 ? -110 : 0;

                foreach (var item in num)
                {
                    // Y labels sit at x = 0.3, slightly below height i.
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * world
                    * Matrix.CreateScale(0.0015f) * Matrix.CreateTranslation(new Vector3(0.3f, i - 0.1f, 0)),
                    view, projection, captionColor * 0.8f, captionAlpha);

                    offsetX += 110;
                }
            }
        }
    }
}

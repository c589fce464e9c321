/*
 * Builds and draws a translucent 3D box around the graph out of Plane strips and walls, then draws
 * axis letters and numeric tick labels around it from per-character glyph models. Initialize fills
 * Components once. Draw draws the planes in list order and then the captions, reading the ranges,
 * rotation values, caption alpha and glyph models from Graph3DGame.Current on each call. The code
 * places graph X ticks along world x, graph Y ticks along world z, and graph Z ticks up the
 * vertical world y axis.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using System.Globalization;
using Graph3D.Components;
using xFunc.Maths;
using Plane = Graph3D.Components.Plane;

namespace Graph3D
{
    public class Grid3D : DrawableGameComponent
    {
        #region Fields

        /// <summary>
        /// Captions here are drawn in full white, without the 0.8 dimming used in Grid2D.
        /// </summary>
        Vector3 captionColor = Color.White.ToVector3();

        #endregion

        public Grid3D(Game game)
            : base(game)
        {
            // The list stays empty until Initialize, so a Draw before Initialize draws only the
            // captions.
            this.Components = new List<Plane>();
        }

        #region Properties

        public bool AutoRange { get; set; }

        public int UpperValue { get; set; }

        public int LowerValue { get; set; }

        public List<Plane> Components { get; private set; }

        #endregion

        public override void Initialize()
        {
            base.Initialize();
            // depth and width are reused: depth is first the strip thickness and width the strip
            // length, and the last block swaps these roles.
            float depth = 0.04f;
            float width = 11.0f;
            var gridGray = new Color(new Vector4(1f, 1f, 1f, 0.2f));
            // At y = -10, 0 and 10, adds a 0.04-high strip along each of the four box sides at x
            // or z = ±5, giving square outlines at the bottom, middle and top (12 planes). Only
            // the loop ends ±5 add planes.
            for (int y = -10; y <= 10; y += 10)
            {
                for (int x = -5; x <= 5; x++)
                {
                    if (x == -5 || x == 5)
                    {
                        // width becomes 10 before its first use, so the strips run from -5 to 5.
                        // The z loop below uses this value too.
                        width = 10f;
                        // The loop variable x is used as the z coordinate here, so these strips
                        // run along world x at z = ±5.
                        Components.Add(new Plane(Game,
                        new Vector3(-width / 2, depth / 2 + y, x),
                        new Vector3(width / 2, depth / 2 + y, x),
                        new Vector3(-width / 2, -depth / 2 + y, x),
                        new Vector3(width / 2, -depth / 2 + y, x),
                        gridGray));
                    }
                }
                for (int z = -5; z <= 5; z++)
                {
                    if (z == -5 || z == 5)
                    {
                        // Here the loop variable is the x coordinate, and the strip runs along
                        // world z from -5 to 5.
                        Components.Add(new Plane(Game,
                        new Vector3(z, depth / 2 + y, -width / 2),
                        new Vector3(z, depth / 2 + y, width / 2),
                        new Vector3(z, -depth / 2 + y, -width / 2),
                        new Vector3(z, -depth / 2 + y, width / 2),
                        gridGray));
                    }
                }

            }

            // The wall colour alternates with each unit of height, which gives striped walls.
            bool gray = false;
            var coloredGray = new Color(40, 40, 40, 120);
            var coloredBlack = new Color(60, 60, 60, 120);

            // For each height y from -10 to 9, adds a band from y+0.02 to y+0.98 on each of the
            // four sides (80 planes). This leaves a 0.04 gap between neighbouring bands.
            for (int y = -10; y < 10; y++)
            {
                for (int x = -5; x <= 5; x++)
                {
                    if (x == -5 || x == 5)
                    {
                        width = 10f;
                        // Unlike the outline strips, the wall bands set AlphaBlending. Reference
                        // is set to (0, y, x), the band's level and side.
                        Components.Add(new Plane(Game,
                        new Vector3(-width / 2, depth / 2 + y, x),
                        new Vector3(width / 2, depth / 2 + y, x),
                        new Vector3(-width / 2, -depth / 2 + y + 1, x),
                        new Vector3(width / 2, -depth / 2 + y + 1, x),
                        gray ? coloredGray : coloredBlack)
                        { AlphaBlending = true, Reference = new Vector3(0, y, x) });
                    }
                }
                for (int z = -5; z <= 5; z++)
                {
                    if (z == -5 || z == 5)
                    {
                        Components.Add(new Plane(Game,
                        new Vector3(z, depth / 2 + y, -width / 2),
                        new Vector3(z, depth / 2 + y, width / 2),
                        new Vector3(z, -depth / 2 + y + 1, -width / 2),
                        new Vector3(z, -depth / 2 + y + 1, width / 2),
                        gray ? coloredGray : coloredBlack)
                        { AlphaBlending = true, Reference = new Vector3(z, y, 0) });
                    }
                }
                // gray is toggled only after all four sides of a level are added, so the walls at
                // the same height share one colour.
                gray = !gray;
            }

            // From here width is the 0.04 thickness and depth the 10 length. The four vertical
            // strips run from y = 10 down to y = -10 at x = -5 ± 0.02 or, with the +10, x = 5 ±
            // 0.02, and at z = ±5, forming the box's corner edges.
            width = 0.04f;
            depth = 10.0f;
            Components.Add(new Plane(Game,
            new Vector3((-depth / 2 - width / 2), depth / 2 + 5, -5),
            new Vector3((-depth / 2 + width / 2), depth / 2 + 5, -5),
            new Vector3((-depth / 2 - width / 2), -depth / 2 - 5, -5),
            new Vector3((-depth / 2 + width / 2), -depth / 2 - 5, -5),
            gridGray));

            Components.Add(new Plane(Game,
            new Vector3((-depth / 2 - width / 2), depth / 2 + 5, 5),
            new Vector3((-depth / 2 + width / 2), depth / 2 + 5, 5),
            new Vector3((-depth / 2 - width / 2), -depth / 2 - 5, 5),
            new Vector3((-depth / 2 + width / 2), -depth / 2 - 5, 5),
            gridGray));

            Components.Add(new Plane(Game,
            new Vector3((-depth / 2 - width / 2 + 10), depth / 2 + 5, -5),
            new Vector3((-depth / 2 + width / 2 + 10), depth / 2 + 5, -5),
            new Vector3((-depth / 2 - width / 2 + 10), -depth / 2 - 5, -5),
            new Vector3((-depth / 2 + width / 2 + 10), -depth / 2 - 5, -5),
            gridGray));

            Components.Add(new Plane(Game,
            new Vector3((-depth / 2 - width / 2 + 10), depth / 2 + 5, 5),
            new Vector3((-depth / 2 + width / 2 + 10), depth / 2 + 5, 5),
            new Vector3((-depth / 2 - width / 2 + 10), -depth / 2 - 5, 5),
            new Vector3((-depth / 2 + width / 2 + 10), -depth / 2 - 5, 5),
            gridGray));

            // Each plane is initialized only after all of them have been created. There are 96
            // planes in total: 12 outline strips, 80 wall bands and 4 corner edges.
            foreach (var item in Components)
            {
                item.Initialize();
            }
        }

        public void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection)
        {
            var rotateY = Graph3DGame.Current.CurrentRotationY;
            var rotateX = Graph3DGame.Current.CurrentRotationX;
            var captionAlpha = Graph3DGame.Current.CaptionAlpha;
            var rangeX = Graph3DGame.Current.RangeX;
            var rangeY = Graph3DGame.Current.RangeY;
            var rangeZ = Graph3DGame.Current.RangeZ;
            var models = Graph3DGame.Current.Models;

            // Planes are drawn in insertion order: outlines first, then wall bands, then corner
            // edges.
            foreach (var item in Components)
            {
                item.Draw(gameTime, world, view, projection, 1f);
            }

            GraphicsDevice.RasterizerState = RasterizerState.CullNone;
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            // Unlike Grid2D, depth testing stays on, so captions are tested against the depth
            // buffer that the planes have just filled.
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            // Each caption gets an X rotation of rotateY/100 and a Y rotation of rotateX in its
            // own model space before world. Scaling and the final translation come after, so
            // letters turn with the game's current rotation values while staying at fixed places
            // around the box.
            models['Y'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(7, 0, 0)),
                view, projection, captionColor, captionAlpha);

            string last = null;

            // last is null at the start, so the first valid tick is never treated as a duplicate
            // or as following a wide label.
            for (int i = -5; i <= 5; i++)
            {
                // Here the source bounds are passed as 5, -5, the reverse of the order used in the
                // X loops. The resulting Y tick labels are placed along world z at position i.
                float val = Helper.MapRange(i, 5f, -5f, (float)rangeY.From, (float)rangeY.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                // This is the same wide-label gap as in Grid2D: after a label such as "2.5", three
                // characters without the minus, the next tick is skipped.
                if (last != null && last.Replace("-", "").Length > 2)
                {
                    last = null;
                    continue;
                }

                // The threshold is strictly below 5 here, so rangeY.To = 5 gives whole-number
                // labels, whereas Grid2D uses "at most 5".
                string format = rangeY.To < 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;

                // A negative label starts 110 units further left so its minus sign comes first.
                // Each glyph then advances 110 units, scaled by 0.0025 along with it.
                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    // The label sits at (5.8, 0, i), just outside the +x side of the box at height
                    // 0.
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(5.8f, 0, i)),
                        view, projection, captionColor, captionAlpha);
                    offsetX += 110;
                }

            }

            // The Y letter and its ticks are drawn again on the -x side, at x = -7 and -5.8.
            models['Y'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
               * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(-7, 0, 0)),
               view, projection, captionColor, captionAlpha);

            // last is reset so the duplicate and gap checks do not carry over from the previous
            // label row.
            last = null;
            for (int i = -5; i <= 5; i++)
            {
                float val = Helper.MapRange(i, 5f, -5f, (float)rangeY.From, (float)rangeY.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                if (last != null && last.Replace("-", "").Length > 2)
                {
                    last = null;
                    continue;
                }

                string format = rangeY.To < 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;

                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(-5.8f, 0, i)),
                        view, projection, captionColor, captionAlpha);
                    offsetX += 110;
                }

            }

            // The X letter goes at z = 7, and its ticks at (i, 0, 5.8) along the +z side. A second
            // copy follows on the -z side.
            models['X'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(0, 0, 7)),
                        view, projection, captionColor, captionAlpha);

            last = null;
            for (int i = -5; i <= 5; i++)
            {
                // X ticks pass the source bounds in the order -5, 5, with rangeX as the target.
                float val = Helper.MapRange(i, -5f, 5f, (float)rangeX.From, (float)rangeX.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                if (last != null && last.Replace("-", "").Length > 2)
                {
                    last = null;
                    continue;
                }

                // Labels get one decimal only when rangeX.To is below 5.
                string format = rangeX.To < 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;

                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(i, 0, 5.8f)),
                        view, projection, captionColor, captionAlpha);
                    offsetX += 110;
                }

            }

            models['X'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(0, 0, -7)),
                        view, projection, captionColor, captionAlpha);

            last = null;
            for (int i = -5; i <= 5; i++)
            {
                // This loop repeats the +z side X ticks exactly, but places them at z = -5.8.
                float val = Helper.MapRange(i, -5f, 5f, (float)rangeX.From, (float)rangeX.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                if (last != null && last.Replace("-", "").Length > 2)
                {
                    last = null;
                    continue;
                }

                string format = rangeX.To < 5 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;
                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(i, 0, -5.8f)),
                        view, projection, captionColor, captionAlpha);

                    offsetX += 110;
                }

            }

            // The Z letter goes at (-8, 0, -6), outside one corner of the box. Its ticks stack
            // vertically at (-6.8, i, -6).
            models['Z'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(-8, 0, -6)),
                        view, projection, captionColor, captionAlpha);

            last = null;
            // Twenty-one ticks from -10 to 10 go through MapRange with -10 and 10 as source bounds
            // and rangeZ as the target, one per whole world height. These loops check only for
            // duplicates and have no wide-label gap.
            for (int i = -10; i <= 10; i++)
            {
                float val = Helper.MapRange(i, -10f, 10f, (float)rangeZ.From, (float)rangeZ.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                // Decimals are used when rangeZ.To is below 10, rather than below 5 as for X and
                // Y.
                string format = rangeZ.To < 10 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;
                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(-6.8f, i, -6f)),
                        view, projection, captionColor, captionAlpha);

                    offsetX += 110;
                }

            }

            // A second Z column stands at the opposite corner, with the letter at (8, 0, 6) and
            // ticks at (6.8, i, 6).
            models['Z'].Draw(Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.004f) * Matrix.CreateTranslation(new Vector3(8, 0, 6)),
                        view, projection, captionColor, captionAlpha);

            last = null;
            for (int i = -10; i <= 10; i++)
            {
                float val = Helper.MapRange(i, -10f, 10f, (float)rangeZ.From, (float)rangeZ.To);
                if (float.IsNaN(val) || float.IsInfinity(val))
                    continue;

                string format = rangeZ.To < 10 ? "0.0" : "0";
                var num = Math.Round(val, 1).ToString(format, CultureInfo.InvariantCulture);
                if (num == last)
                    continue;

                last = num;
                int offsetX = val < 0 ? -110 : 0;
                foreach (var item in num)
                {
                    models[item].Draw(Matrix.CreateTranslation(offsetX, 0, 0) * Matrix.CreateRotationX(rotateY / 100) * Matrix.CreateRotationY(rotateX) * world
                        * Matrix.CreateScale(0.0025f) * Matrix.CreateTranslation(new Vector3(6.8f, i, 6f)),
                        view, projection, captionColor, captionAlpha);

                    offsetX += 110;
                }

            }
        }
    }
}

/*
 * Plots a function of x and time t as a 2D curve, with an optional second curve for the imaginary
 * part of complex results, shaded strips and textured intersection markers. Create holds a lock
 * while it resets the shared write indices, samples the expression across the x range and appends
 * each sample as a line segment into CPU vertex arrays, tracking fMin and fMax as it goes.
 * Initialize must run before Create, because it allocates those arrays, their matching GPU buffers
 * and the effect. Each Draw uploads every array again through Refresh, then draws the surface, the
 * real curve, the imaginary curve and the markers in that order, and each of these sets up the
 * shared BasicEffect for itself.
 */
using System;
using System.Numerics;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Collections;
using xFunc.Maths.Extensions;
using Graph3D.Graphs.Abstracts;
using Math = System.Math;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Vector3 = Microsoft.Xna.Framework.Vector3;

namespace Graph3D.Graphs
{
    public class Cart2DGraph : BaseGraph
    {
        #region Variables

        /// <summary>
        /// Number of marker quads added by AddIntersectionPoint; each one is two triangles, so
        /// drawing uses twice this value as the primitive count.
        /// </summary>
        private int intersectionLength;
        /// <summary>
        /// Triangle count for the surface, raised twice per quad, and passed straight to
        /// DrawPrimitives as the primitive count.
        /// </summary>
        private int surfaceLength;
        /// <summary>
        /// Becomes true only when a Create loop finishes; Draw does nothing until then, so a
        /// cancelled first Create leaves nothing on screen.
        /// </summary>
        private bool created;

        /// <summary>
        /// The same Parameter objects are registered in Parameters, so CalculateComplex only
        /// changes their values in place before each evaluation.
        /// </summary>
        private Parameter parameterX;
        private Parameter parameterTime;
        private IExpression exp;

        private VertexPositionNormalColor[] linesVertices;
        private VertexPositionNormalColor[] linesImagVertices;

        /// <summary>
        /// Six vertices per marker: two triangles that share the top-right and bottom-left corners.
        /// </summary>
        private VertexPositionColorTexture[] intersectionVertices;
        private VertexPositionNormalColor[] surfaceVertices;

        private DynamicVertexBuffer vertexFXBuffer;
        private DynamicVertexBuffer vertexImagFXBuffer;
        private DynamicVertexBuffer vertexIntersectionBuffer;
        private DynamicVertexBuffer vertexSurfaceBuffer;

        private BasicEffect effect;

        /// <summary>
        /// Fully transparent placeholder that Reset writes over every marker slot.
        /// </summary>
        private static readonly VertexPositionColorTexture EmptyTextureVertex = new VertexPositionColorTexture(Vector3.Zero, Color.Transparent, Vector2.Zero);

        /// <summary>
        /// Culling is off because the two triangles of a surface quad wind in opposite directions.
        /// With TL(0,1), BL(0,0), BR(1,0) the first triangle is counter-clockwise, while TR(1,1),
        /// BR(1,0), BL(0,0) is clockwise, so any culling mode would hide one half.
        /// </summary>
        private static readonly RasterizerState rasterizerState = new RasterizerState
        {
            MultiSampleAntiAlias = true,
            FillMode = FillMode.Solid,
            CullMode = CullMode.None
        };

        private Vector2? lastPosition;
        private Vector2? lastImaginaryPosition;

        /// <summary>
        /// One fixed up-facing normal is shared by every line and surface vertex; Draw turns
        /// lighting off, so it does not shade anything.
        /// </summary>
        private static readonly Vector3 NORMAL = new Vector3(0, 1, 0);

        /// <summary>
        /// Sixteen small view-space offsets: the origin, then five steps each along negative Y,
        /// negative X and positive X. DrawGraph draws the whole line list once per offset, which
        /// smears the thin lines into a thicker stroke.
        /// </summary>
        private static readonly Vector3[] FX_BLUR =
        {
            new Vector3(0, 0, 0),

            // Negative Y
            new Vector3(0, -0.0005f, 0),
            new Vector3(0, -0.001f, 0),
            new Vector3(0, -0.0015f, 0),
            new Vector3(0, -0.002f, 0),
            new Vector3(0, -0.0025f, 0),

            // Negative X
            new Vector3(-0.0005f, 0, 0),
            new Vector3(-0.001f, 0, 0),
            new Vector3(-0.0015f, 0, 0),
            new Vector3(-0.002f, 0, 0),
            new Vector3(-0.0025f, 0, 0),

            // Positive X
            new Vector3(0.0005f, 0, 0),
            new Vector3(0.001f, 0, 0),
            new Vector3(0.0015f, 0, 0),
            new Vector3(0.002f, 0, 0),
            new Vector3(0.0025f, 0, 0)
        };

        /// <summary>
        /// Write cursors and drawn counts for the line arrays. Each index advances by two vertices
        /// per segment, and each length is a segment count.
        /// </summary>
        private int lineIndex;
        private int lineImagIndex;
        private int lineLength;
        private int lineImagLength;
        private int intersectionPointIndex;
        /// <summary>
        /// Left end of the next surface strip. It starts at the origin and carries over between
        /// AddSurfacePoint calls.
        /// </summary>
        private Vector2 lastSurfacePoint = Vector2.Zero;
        private int vertexSurfaceIndex;

        /// <summary>
        /// Set when any sample in complex mode has a non-zero, non-NaN imaginary part; without it
        /// the imaginary curve is not drawn.
        /// </summary>
        private bool containsComplex;
        #endregion

        #region Properties

        public bool IntersectionEnabled { get; set; } = true;
        public bool SurfaceEnabled { get; set; } = true;

        public double Scale { get; set; }
        public Color Color { get; set; }

        #endregion

        #region Constructors

        public Cart2DGraph(Game game, IExpression exp, AngleMeasurement measurement)
            : base(game, measurement)
        {
            this.exp = exp;
            this.Scale = 1;
            this.Color = Color.Red;
            this.IsLoaded = false;

            Parameter x = new Parameter("x", 0);
            Parameter time = new Parameter("t", 0);
            this.AddParameter(x);
            this.AddParameter(time);

            // The x entry drives both Create and GetAbsoluteMaximum.
            this.Ranges["x"] = new Range(-10, 10, 2000);
            this.Ranges["y"] = new Range(-10, 10, 100);

            this.parameterX = x;
            this.parameterTime = time;
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            base.Initialize();

            // Each CPU array has the same length as its GPU buffer because Refresh uploads the
            // whole array every frame. Five thousand line vertices hold at most 2500 segments,
            // which is 2501 samples.
            linesVertices = new VertexPositionNormalColor[5000];
            vertexFXBuffer = new DynamicVertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalColor), 5000, BufferUsage.WriteOnly);

            linesImagVertices = new VertexPositionNormalColor[5000];
            vertexImagFXBuffer = new DynamicVertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalColor), 5000, BufferUsage.WriteOnly);

            // Fifty thousand surface vertices allow 8333 quads at six vertices each.
            surfaceVertices = new VertexPositionNormalColor[50000];
            vertexSurfaceBuffer = new DynamicVertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalColor), 50000, BufferUsage.WriteOnly);

            // Five thousand marker vertices allow 833 markers.
            intersectionVertices = new VertexPositionColorTexture[5000];
            vertexIntersectionBuffer = new DynamicVertexBuffer(Game.GraphicsDevice, typeof(VertexPositionColorTexture), 5000, BufferUsage.WriteOnly);

            this.effect = new BasicEffect(Game.GraphicsDevice);
            this.effect.EnableDefaultLighting();
        }

        /// <summary>
        /// Returns the real part, except that a purely imaginary result becomes NaN and so leaves a
        /// gap in the curve. For example, 0+2i gives NaN, while 3+2i gives 3 and the imaginary part
        /// is dropped.
        /// </summary>
        protected double Calculate(double x, double t)
        {
            Complex result = CalculateComplex(x, t);

            if (result.Real == 0 && result.Imaginary != 0)
                return double.NaN;
            return result.Real;
        }

        private static bool AreEqual(double x, double y, double epsilon = 1e-13)
        {
            return Math.Abs(x - y) <= epsilon;
        }

        /// <summary>
        /// Writes x and t into the shared parameters and then evaluates the expression. A double
        /// result is widened to a complex number with zero imaginary part. Any exception, and any
        /// result that is neither double nor Complex, gives NaN for both parts.
        /// </summary>
        protected Complex CalculateComplex(double x, double t)
        {
            try
            {
                this.parameterX.Value = x;
                this.parameterTime.Value = t;

                object result = exp.Execute(this.Parameters);

                if (result is double value)
                    return new Complex(value, 0);
                else if (result is Complex complex)
                    return complex;
            }
            catch
            {
                // ignored
            }
            return new Complex(double.NaN, double.NaN);
        }

        public void ClearIntersections()
        {
        }

        /// <summary>
        /// Clears the cursors and bounds before each Create. lineLength and lineImagLength are left
        /// as they are until Create sets them at its end. The line arrays are zeroed only when
        /// IsInvalid is set; otherwise, stale vertices beyond the new cursor stay in the arrays.
        /// </summary>
        public override void Reset()
        {
            this.lastPosition = null;
            this.lineIndex = 0;

            this.lastImaginaryPosition = null;
            this.lineImagIndex = 0;

            this.fMin = double.NaN;
            this.fMax = double.NaN;
            this.intersectionLength = 0;
            this.intersectionPointIndex = 0;
            this.vertexSurfaceIndex = 0;
            this.surfaceLength = 0;

            // Blanking the markers together with zeroing intersectionLength stops old markers from
            // being drawn after a rebuild.
            if (this.intersectionVertices != null)
            {
                for (int i = 0; i < this.intersectionVertices.Length; i++)
                {
                    this.intersectionVertices[i] = EmptyTextureVertex;
                }
            }

            if (this.IsInvalid)
            {
                if (this.linesVertices != null)
                {
                    // Multiplying by zero gives an all-zero colour vector for the cleared
                    // vertices.
                    VertexPositionNormalColor vertex = new VertexPositionNormalColor
                    {
                        Color = (Color.Transparent * 0).ToVector3()
                    };

                    for (int i = 0; i < this.linesVertices.Length; i++)
                    {
                        this.linesVertices[i] = vertex;
                        // linesImagVertices is allocated in Initialize next to linesVertices, so
                        // checking only the first array for null covers both.
                        this.linesImagVertices[i] = vertex;
                    }
                }
            }
        }

        /// <summary>
        /// The first call after a reset only records the point. Each later call writes two
        /// vertices, from the previous point to this one, so N samples produce N-1 segments for a
        /// LineList.
        /// </summary>
        private void AddLineTo(Vector2 position, Vector3 color)
        {
            if (this.lastPosition != null)
            {
                this.linesVertices[this.lineIndex++] = new VertexPositionNormalColor(new Vector3(lastPosition.Value.X, lastPosition.Value.Y, 0), NORMAL, color);
                this.linesVertices[this.lineIndex++] = new VertexPositionNormalColor(new Vector3(position.X, position.Y, 0), NORMAL, color);
            }

            this.lastPosition = position;
        }

        private void AddImaginaryLineTo(Vector2 position, Vector3 color)
        {
            if (this.lastImaginaryPosition != null)
            {
                this.linesImagVertices[this.lineImagIndex++] = new VertexPositionNormalColor(new Vector3(lastImaginaryPosition.Value.X, lastImaginaryPosition.Value.Y, 0), NORMAL, color);
                this.linesImagVertices[this.lineImagIndex++] = new VertexPositionNormalColor(new Vector3(position.X, position.Y, 0), NORMAL, color);
            }

            this.lastImaginaryPosition = position;
        }

        /// <summary>
        /// Centres a 0.1-wide square on the mapped point by moving its corner back by half the size
        /// in both directions. The texture coordinates cover the whole ring texture from 0 to 1.
        /// </summary>
        public void AddIntersectionPoint(Vector2 position)
        {
            position = this.MapRange(position);

            float size = 0.1f;
            position -= new Vector2(size / 2, size / 2);

            Color outlineColor = BlendColor(this.Color, Color.Black, 0.2f);

            VertexPositionColorTexture topLeft = new VertexPositionColorTexture(new Vector3(position.X, position.Y, 0), outlineColor, new Vector2(0f, 0f));
            VertexPositionColorTexture topRight = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y, 0), outlineColor, new Vector2(1f, 0f));
            VertexPositionColorTexture bottomLeft = new VertexPositionColorTexture(new Vector3(position.X, position.Y + size, 0), outlineColor, new Vector2(0f, 1f));
            VertexPositionColorTexture bottomRight = new VertexPositionColorTexture(new Vector3(position.X + size, position.Y + size, 0), outlineColor, new Vector2(1f, 1f));

            this.intersectionVertices[this.intersectionPointIndex++] = topLeft;
            this.intersectionVertices[this.intersectionPointIndex++] = topRight;
            this.intersectionVertices[this.intersectionPointIndex++] = bottomLeft;

            this.intersectionVertices[this.intersectionPointIndex++] = topRight;
            this.intersectionVertices[this.intersectionPointIndex++] = bottomRight;
            this.intersectionVertices[this.intersectionPointIndex++] = bottomLeft;

            this.intersectionLength++;
        }

        /// <summary>
        /// Splits the quad into two triangles and counts both, so surfaceLength ends up at twice
        /// the number of quads.
        /// </summary>
        private void AddSurfacePoint(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight, Color fillColor)
        {
            Vector3 color = fillColor.ToVector3();

            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(topLeft, NORMAL, color);
            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(bottomLeft, NORMAL, color);
            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(bottomRight, NORMAL, color);

            this.surfaceLength++;

            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(topRight, NORMAL, color);
            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(bottomRight, NORMAL, color);
            this.surfaceVertices[this.vertexSurfaceIndex++] = new VertexPositionNormalColor(bottomLeft, NORMAL, color);

            this.surfaceLength++;
        }

        /// <summary>
        /// Builds a strip from the previous point down to y = 0 and across to v, which fills the
        /// area between the curve and the axis. It then makes v the left edge of the next strip.
        /// </summary>
        private void AddSurfacePoint(Vector2 v, Color fillColor)
        {
            Vector3 topLeft = new Vector3(lastSurfacePoint.X, lastSurfacePoint.Y, 0);
            Vector3 topRight = new Vector3(v.X, v.Y, 0);
            Vector3 bottomLeft = new Vector3(lastSurfacePoint.X, 0, 0);
            Vector3 bottomRight = new Vector3(v.X, 0, 0);

            AddSurfacePoint(topLeft, topRight, bottomLeft, bottomRight, fillColor);

            lastSurfacePoint = v;
        }

        /// <summary>
        /// The cancellation check before the lock skips work that is already cancelled. The one
        /// inside the loop throws and releases the lock, which leaves the arrays half written and
        /// created unchanged.
        /// </summary>
        protected override void Create(CancellationToken token)
        {
            if (token.IsCancellationRequested) return;
            lock (this)
            {
                this.Reset();

                int sampleCount = 0;
                Vector3 color = this.Color.ToVector3();

                Vector3 invertedColor = InvertColor(this.Color).ToVector3();

                containsComplex = false;

                Range xrange = this.Ranges["x"].Value;
                // Samples twice the configured span with twice the step, so the number of samples
                // matches the plain range. For example, From -10, To 10 and Step 0.01 run x from
                // -20 to 20 by 0.02, about 2001 samples. Because the double steps add up, the last
                // sample can be dropped.
                for (double x = xrange.From * 2; x <= xrange.To * 2; x += xrange.Step * 2)
                {
                    token.ThrowIfCancellationRequested();

                    double y = double.NaN;

                    if (this.Complex)
                    {
                        Complex z = this.CalculateComplex(x, this.Time);
                        // In complex mode the raw real part is used, so a purely imaginary result
                        // is plotted at real part 0 instead of leaving a NaN gap.
                        y = z.Real;

                        y = this.CutOff(y, _minY * 2, _maxY * 2);
                        Vector2 p = this.MapRange(new Vector2((float)x, (float)y));
                        this.AddLineTo(p, color);

                        // The imaginary curve uses the same x and y bounds and is drawn in the
                        // inverted colour.
                        p = this.MapRange(new Vector2((float)x, (float)this.CutOff(z.Imaginary, _minY * 2, _maxY * 2)));
                        this.AddImaginaryLineTo(p, invertedColor);

                        if (z.Imaginary != 0 && !double.IsNaN(z.Imaginary))
                            this.containsComplex = true;
                    }
                    else
                    {
                        y = this.Calculate(x, this.Time);

                        y = this.CutOff(y, _minY * 2, _maxY * 2);
                        Vector2 p = this.MapRange(new Vector2((float)x, (float)y));
                        this.AddLineTo(p, color);
                    }

                    // NaN fails every comparison, so NaN samples never change the bounds, and the
                    // first non-NaN sample seeds them. The sequence 3, NaN, 1 gives fMin 1 and
                    // fMax 3. These are values after CutOff.
                    if (double.IsNaN(fMin) && !double.IsNaN(y))
                        fMin = y;
                    else if (y < fMin)
                        fMin = y;

                    if (double.IsNaN(fMax) && !double.IsNaN(y))
                        fMax = y;
                    else if (y > fMax)
                        fMax = y;

                    sampleCount++;
                }
                // This is the segment count for both line lists. It is set even when only the real
                // curve was built, because the imaginary draw is gated separately.
                this.lineLength = sampleCount - 1;
                this.lineImagLength = sampleCount - 1;
                this.created = true;
            }
        }

        /// <summary>
        /// Scans the plain range, not the doubled one, and starts from 0. NaN samples never win the
        /// comparison, so an empty or all-NaN range returns 0.
        /// </summary>
        public override double GetAbsoluteMaximum()
        {
            double maximum = 0;
            Range r = this.Ranges["x"].Value;

            for (double x = r.From; x <= r.To; x += r.Step)
            {
                double y = Math.Abs(this.Calculate(x, this.Time));

                if (y > maximum)
                    maximum = y;
            }
            return maximum;
        }

        /// <summary>
        /// Uploads every full array each frame, so the GPU buffers always match whatever Create or
        /// Reset last wrote.
        /// </summary>
        protected void Refresh()
        {
            this.vertexFXBuffer.SetData(linesVertices);
            this.vertexImagFXBuffer.SetData(linesImagVertices);
            this.vertexIntersectionBuffer.SetData(intersectionVertices);
            this.vertexSurfaceBuffer.SetData(surfaceVertices);
        }

        /// <summary>
        /// The draw order puts the surface under the curves and the markers on top. Each helper
        /// sets its own alpha and texture flags, and the settings here reset whatever the previous
        /// frame's markers left behind.
        /// </summary>
        public override void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            if (!created) return;

            this.Game.GraphicsDevice.RasterizerState = rasterizerState;
            this.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            this.Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            effect.World = world;
            effect.View = view;
            effect.Projection = projection;
            effect.LightingEnabled = false;
            effect.TextureEnabled = false;
            effect.VertexColorEnabled = true;
            effect.Alpha = alpha;

            Refresh();

            if (this.SurfaceEnabled)
            {
                this.DrawSurface();
            }

            this.DrawGraph(effect);
            this.DrawImaginaryGraph(effect);

            if (this.IntersectionEnabled)
            {
                this.DrawIntersectionPoints();
            }

        }

        /// <summary>
        /// Draws lineLength segments once per FX_BLUR offset at WireAlpha, so 16 overlapping copies
        /// are blended together.
        /// </summary>
        protected void DrawGraph(BasicEffect effect)
        {
            if (this.lineLength > 0)
            {
                effect.Alpha = WireAlpha;
                Matrix view = effect.View;

                foreach (Vector3 fx in Cart2DGraph.FX_BLUR)
                {
                    // Each offset of FX_BLUR is applied alone to the view, which is put back
                    // afterwards for the imaginary curve and the markers.
                    effect.View = view * Matrix.CreateTranslation(fx);

                    effect.GraphicsDevice.SetVertexBuffer(this.vertexFXBuffer);
                    foreach (var pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        effect.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, this.lineLength);
                    }
                }
                effect.View = view;
            }
        }

        protected void DrawImaginaryGraph(BasicEffect effect)
        {
            // Runs only when complex mode is on and Create actually found a non-zero imaginary
            // part.
            if (this.lineImagLength > 0 && this.containsComplex && this.Complex)
            {
                effect.Alpha = WireAlpha;
                Matrix view = effect.View;

                foreach (Vector3 fx in Cart2DGraph.FX_BLUR)
                {
                    effect.View = view * Matrix.CreateTranslation(fx);

                    effect.GraphicsDevice.SetVertexBuffer(this.vertexImagFXBuffer);
                    foreach (var pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        effect.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, this.lineImagLength);
                    }
                }
                effect.View = view;
            }
        }

        /// <summary>
        /// DrawUserPrimitives reads intersectionVertices directly. Two triangles are drawn per
        /// marker, textured with the ring at full opacity.
        /// </summary>
        private void DrawIntersectionPoints()
        {
            if (this.intersectionLength < 1)
                return;

            effect.LightingEnabled = false;
            effect.TextureEnabled = true;
            effect.Texture = Textures.Ring;
            effect.Alpha = 1;

            effect.GraphicsDevice.SetVertexBuffer(this.vertexIntersectionBuffer);
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                effect.GraphicsDevice.DrawUserPrimitives<VertexPositionColorTexture>(PrimitiveType.TriangleList, this.intersectionVertices, 0, this.intersectionLength * 2);
            }
        }

        private void DrawSurface()
        {
            // Fewer than two triangles means not even one whole quad, so nothing is drawn.
            if (this.surfaceLength < 2)
                return;

            effect.LightingEnabled = false;
            effect.TextureEnabled = false;
            effect.Alpha = SurfaceAlpha;

            effect.GraphicsDevice.SetVertexBuffer(this.vertexSurfaceBuffer);
            foreach (var pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                effect.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, this.surfaceLength);
            }
        }

        #endregion
    }
}

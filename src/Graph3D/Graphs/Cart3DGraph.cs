using Graph3D.Graphs.Abstracts;
using Graph3D.ViewModels;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using System.Threading;
using Color = Microsoft.Xna.Framework.Color;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Collections;

namespace Graph3D.Graphs
{
    /// <summary>
    /// Represents a cartesian graph.
    /// </summary>
    public class Cart3DGraph : BaseGraph
    {
        #region Fields

        private static readonly VertexPositionNormalColor EMPTY_VERTEX;
        /// <summary>
        /// The type of rasterizer state is used by graph.
        /// </summary>
        private static readonly RasterizerState rasterizerState = new RasterizerState()
        {
            MultiSampleAntiAlias = true,
            FillMode = FillMode.Solid,
            CullMode = CullMode.None
        };
        private static readonly Color lineColor = Color.White;
        private static readonly Vector3 WIRE = Color.White.ToVector3();

        private static readonly Vector3 NORMAL = new Vector3(0, 1, 0);
        private static readonly Vector3 Vector_NaN = new Vector3(float.NaN, float.NaN, float.NaN);

        private Vector3[,] results;
        private Parameter parameterX, parameterY, parameterT;
        private int vertexIndex, lineIndex;
        private bool autoRange;
        private bool initialized;
        private int linesLength, verticesLength;
        private VertexPositionNormalColor[] linesFXY, verticesFXY;
        private DynamicVertexBuffer vertexFXYLineBuffer, vertexFXYBuffer;
        private Function function;
        private BasicEffect eff;
        private bool contourEnabled, coloredWire, updateZRange;

        private static readonly Vector3[] FX_BLUR =
        {
            new Vector3(),
            new Vector3(0, -0.0005f, 0),
            new Vector3(0, -0.001f, 0),
            new Vector3(0, -0.0015f, 0),
            new Vector3(0, -0.002f, 0),
            new Vector3(0, -0.0025f, 0),
            new Vector3(-0.0005f, 0, 0),
            new Vector3(-0.001f, 0, 0),
            new Vector3(-0.0015f, 0, 0),
            new Vector3(-0.002f, 0f, 0),
            new Vector3(-0.0025f, 0, 0),
            new Vector3(0.0005f, 0, 0),
            new Vector3(0.001f, 0, 0),
            new Vector3(0.0015f, 0f, 0),
            new Vector3(0.002f, 0, 0),
            new Vector3(0.0025f, 0, 0)
        };

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Graph3D.Graphs.Cart3DGraph"/> class 
        /// with the specified game, the specified expression, the specified measurement of angles
        /// and the colors for min and max values of the x-axis.
        /// </summary>
        /// <param name="game">A game for graphics device.</param>
        /// <param name="exp">The expression.</param>
        /// <param name="measurement">The measurement of angles (in radians or degrees).</param>
        /// <param name="min">The color for min value of the x-axis.</param>
        /// <param name="max">The color for max value of the x-axis.</param>
        public Cart3DGraph(Game game, IExpression exp, AngleMeasurement measurement, Color min, Color max)
            : this(game, exp, measurement, new[] { min, new Color(250, 250, 160), max }) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Graph3D.Graphs.Cart3DGraph"/> class 
        /// with the specified game, the specified expression, the specified measurement of angles
        /// and the array of colors for min and max values and middle of the x-axis.
        /// </summary>
        /// <param name="game">A game for graphics device.</param>
        /// <param name="exp">The expression.</param>
        /// <param name="measurement">The measurement of angles (in radians or degrees).</param>
        /// <param name="colors">The array of colors which specify min and max values
        /// and middle of the x-axis respectively.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="game"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="exp"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="colors"/> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException"><paramref name="colors"/> does not have items.</exception>
        public Cart3DGraph(Game game, IExpression exp, AngleMeasurement measurement, Color[] colors)
            : base(game, measurement)
        {
            if (game == null)
                throw new ArgumentNullException(nameof(game));
            // Colors must hold at least one entry for the height blend to have something to pick.
            Colors = colors ?? throw new ArgumentNullException(nameof(colors));
            if (colors.Length == 0)
                throw new ArgumentOutOfRangeException(nameof(colors));
            Expression = exp ?? throw new ArgumentNullException(nameof(exp));

            IsLoaded = false;
            IsVisible = true;
            Opacity = 1f;

            // The expression is evaluated with x, y and t bound through these parameters.
            // Calculate overwrites their values for every sample.
            var parX = new Parameter("x", 0);
            var parY = new Parameter("y", 0);
            var parT = new Parameter("t", 0);
            AddParameter(parX);
            AddParameter(parY);
            AddParameter(parT);
            parameterX = parX;
            parameterY = parY;
            parameterT = parT;

            // The initial ranges are copied from the running game instance, so Graph3DGame.Current
            // must already exist when a graph is constructed.
            Ranges["x"] = Graph3DGame.Current.RangeX;
            Ranges["y"] = Graph3DGame.Current.RangeY;
            Ranges["z"] = Graph3DGame.Current.RangeZ;
            SurfaceAlpha = 0.12f;
            WireAlpha = 0.5f;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the expression.
        /// </summary>
        public IExpression Expression { get; private set; }
        /// <summary>
        /// Gets or sets a value indicating the current opacity of all surface, includes wire.
        /// </summary>
        public float Opacity { get; set; }
        /// <summary>
        /// Gets a value indicating whether the graph is visible.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Gets the <see cref="Microsoft.Xna.Framework.Graphics.GraphicsDevice"/>.
        /// </summary>
        public GraphicsDevice GraphicsDevice => Game.GraphicsDevice;
        /// <summary>
        /// Gets or sets a value indicating whether the contour graph is enabled.
        /// </summary>
        public bool IsContourEnabled
        {
            get { return contourEnabled; }
            set
            {
                if (contourEnabled == value)
                    return;
                contourEnabled = value;

                // A rebuild is started only when there is something visible to rebuild. IsLoaded
                // is cleared first so the graph reads as not loaded until the build finishes.
                if (IsVisible && function != null && !function.IsEmpty())
                {
                    IsLoaded = false;
                    CreateAsync();
                }
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether to colored the wire.
        /// </summary>
        public bool ColoredWire
        {
            get { return coloredWire; }
            set
            {
                if (coloredWire == value)
                    return;
                coloredWire = value;

                // This follows the same rule as IsContourEnabled: rebuild only when visible and
                // the function is non-empty.
                if (IsVisible && function != null && !function.IsEmpty())
                {
                    IsLoaded = false;
                    CreateAsync();
                }
            }
        }
        /// <summary>
        /// Gets the array of colors are used to coloring surface.
        /// </summary>
        public Color[] Colors { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the graph.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // The array sizes must match the buffer capacities, because UpdateVertexBuffer uploads
            // up to whole arrays into them.
            verticesFXY = new VertexPositionNormalColor[65536];
            vertexFXYBuffer = new DynamicVertexBuffer(GraphicsDevice, typeof(VertexPositionNormalColor), 65536, BufferUsage.WriteOnly);

            linesFXY = new VertexPositionNormalColor[65536];
            vertexFXYLineBuffer = new DynamicVertexBuffer(GraphicsDevice, typeof(VertexPositionNormalColor), 65536, BufferUsage.WriteOnly);

            eff = new BasicEffect(GraphicsDevice);

            // The flag is set before the first build so that Draw can start using the buffers
            // right away.
            initialized = true;
            CreateAsync();
        }
        /// <summary>
        /// Draws the graph.
        /// </summary>
        /// <param name="gameTime">The current time.</param>
        /// <param name="world">The world matrix.</param>
        /// <param name="view">The view matrix.</param>
        /// <param name="projection">The projection matrix.</param>
        /// <param name="alpha">The value to be multiplied by opacity of the surface.</param>
        public override void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha)
        {
            // Nothing is drawn until Initialize has created the buffers and the effect.
            if (initialized && IsVisible)
            {
                Game.GraphicsDevice.RasterizerState = rasterizerState;
                Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                // Draw surface
                Game.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                eff.World = world;
                eff.View = view;
                eff.Projection = projection;
                eff.LightingEnabled = false;
                eff.TextureEnabled = false;
                eff.VertexColorEnabled = true;
                eff.Alpha = alpha;
                UpdateVertexBuffer();
                DrawSurface(eff);
                // In contour mode the wire is left out entirely.
                if (!IsContourEnabled)
                {
                    GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                    GraphicsDevice.BlendState = BlendState.Additive;
                    eff.Alpha = alpha;
                    DrawWire(eff);
                }
            }
        }
        /// <summary>
        /// The surface is drawn with depth testing off and alpha blending, so overlapping
        /// translucent triangles blend regardless of their order. Vertex count / 3 gives whole
        /// triangles, and any leftover vertices are ignored. The effect comes with Draw's alpha,
        /// which the surface's own alpha multiplies.
        /// </summary>
        private void DrawSurface(BasicEffect effect)
        {
            if (verticesLength > 2)
            {
                effect.GraphicsDevice.SetVertexBuffer(vertexFXYBuffer);
                effect.Alpha *= SurfaceAlpha * Opacity;
                GraphicsDevice.DepthStencilState = DepthStencilState.None;
                GraphicsDevice.BlendState = BlendState.AlphaBlend;

                effect.LightingEnabled = false;
                if (effect.CurrentTechnique.Passes.Count > 0)
                {
                    var pass = effect.CurrentTechnique.Passes[0];
                    pass.Apply();
                    var primitiveCount = verticesLength / 3;
                    GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, primitiveCount);
                }
            }
        }
        /// <summary>
        /// Wire lines use additive blending over the surface, with the depth test on. Each pair of
        /// vertices makes one line. As for the surface, the wire's alpha multiplies Draw's.
        /// </summary>
        private void DrawWire(BasicEffect effect)
        {
            if (linesLength > 1)
            {
                effect.Alpha *= WireAlpha * Opacity;
                effect.VertexColorEnabled = true;
                effect.EmissiveColor = lineColor.ToVector3();
                effect.LightingEnabled = false;

                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                GraphicsDevice.BlendState = BlendState.Additive;
                effect.GraphicsDevice.SetVertexBuffer(vertexFXYLineBuffer);
                foreach (var pass in effect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    var primitiveCount = linesLength / 2;
                    effect.GraphicsDevice.DrawPrimitives(PrimitiveType.LineList, 0, primitiveCount);
                }
            }
        }

        /// <summary>
        /// Maps z linearly from [fMin, fMax] to [0, 1] across Colors. For example, with fMin -2 and
        /// fMax 2, a z of 0 gives 0.5, which is the middle colour.
        /// </summary>
        private Vector3 GetZColor(float z)
        {
            var fraction = MapRange(z, (float)fMin, (float)fMax, 0f, 1f);
            return BlendColor(Colors, fraction).ToVector3();
        }

        /// <summary>
        /// This snaps v toward zero onto a multiple of mod. For example, 0.47 becomes 0.4. The C#
        /// remainder keeps the sign of v, so -0.47 becomes -0.4.
        /// </summary>
        protected double GetContourValue(double v, double mod = 0.2)
        {
            return v - (v % mod);
        }
        protected float GetContourValue(float v, float mod = 0.2f)
        {
            return v - (v % mod);
        }
        protected Vector3 CalculateVector(double x, double y, double t)
        {
            return new Vector3((float)x, (float)y, (float)Calculate(x, y, t));
        }
        /// <summary>
        /// Any failure is turned into NaN: an exception, a result that is neither double nor
        /// Complex, or a purely imaginary value. NaN points are later skipped, which leaves holes
        /// in the surface. For a complex value with a nonzero real part, only the real part is
        /// used.
        /// </summary>
        protected double Calculate(double x, double y, double t)
        {
            try
            {
                parameterX.Value = x;
                parameterY.Value = y;
                parameterT.Value = t;
                var result = Expression.Execute(Parameters);
                if (result is double value)
                    return value;
                if (result is System.Numerics.Complex complex)
                {
                    if (complex.Real == 0 && complex.Imaginary != 0)
                        return double.NaN;
                    return complex.Real;
                }
            }
            catch { }
            return double.NaN;
        }

        /// <summary>
        /// As in AddTriangle, the cap of 65534 leaves room for both vertices in the 65536-slot array.
        /// </summary>
        private void AddLine(Vector3 p1, Vector3 p2, float alpha)
        {
            if (lineIndex >= 65534 || ContainsNaN(p1, p2))
                return;

            p1 = MapRange(p1);
            p2 = MapRange(p2);

            linesFXY[lineIndex++] = new VertexPositionNormalColor(p1, NORMAL, (lineColor * alpha).ToVector3());
            linesFXY[lineIndex++] = new VertexPositionNormalColor(p2, NORMAL, (lineColor * alpha).ToVector3());
        }
        
        private void AddTriangle(Vector3 p1, Vector3 p2, Vector3 p3)
        {
            // The cap of 65532 leaves room for all three vertices in the 65536-slot array. For
            // example, an index of 65531 writes slots 65531 to 65533. The colours are taken before
            // MapRange changes the coordinates.
            if (vertexIndex >= 65532 || ContainsNaN(p1, p2, p3))
                return;

            var col1 = GetZColor(p1.Y);
            var col2 = GetZColor(p2.Y);
            var col3 = GetZColor(p3.Y);
            
            p1 = MapRange(p1);
            p2 = MapRange(p2);
            p3 = MapRange(p3);

            verticesFXY[vertexIndex++] = new VertexPositionNormalColor(p1, NORMAL, col1);
            verticesFXY[vertexIndex++] = new VertexPositionNormalColor(p2, NORMAL, col2);
            verticesFXY[vertexIndex++] = new VertexPositionNormalColor(p3, NORMAL, col3);
        }

        /// <summary>
        /// Rebuilds the surface and wire arrays from scratch for the current ranges and Time. The
        /// work runs under a lock on this instance so that two rebuilds never interleave their
        /// writes to the shared arrays and indices, and Draw uploads none half written. A rebuild
        /// that is cancelled before the lock is taken does nothing.
        /// </summary>
        protected override void Create(CancellationToken token)
        {
            if (token.IsCancellationRequested)
                return;

            lock (this)
            {
                Reset();

                vertexIndex = 0;
                lineIndex = 0;
                fMin = double.NaN;
                fMax = double.NaN;

                var rangeX = Ranges["x"].Value;
                var rangeY = Ranges["y"].Value;
                var t = Time;

                // The sample grid is allocated on the first build, and again whenever the range
                // counts no longer match its size.
                int countX = rangeX.Count(), countY = rangeY.Count();
                if (results == null || results.GetLength(0) != countX || results.GetLength(1) != countY)
                    results = new Vector3[countX, countY];
                // These track the minimum and maximum of x, y and z over the points inside the
                // ranges. NaN means nothing has been seen yet. Only the z pair feeds the colour scale.
                float minX = float.NaN;
                float minY = float.NaN;
                float minZ = float.NaN;
                float maxX = float.NaN;
                float maxY = float.NaN;
                float maxZ = float.NaN;
                int xIndex = 0, yIndex = 0;
                for (var x = rangeX.From; x <= rangeX.To; x += rangeX.Step)
                {
                    // Cancellation is checked once per column, so a cancelled build stops within
                    // one column of samples.
                    if (token.IsCancellationRequested)
                        return;

                    yIndex = 0;
                    for (var y = rangeY.From; y <= rangeY.To; y += rangeY.Step)
                    {
                        var v = CalculateVector(x, y, t);
                        results[xIndex, yIndex] = v;
                        if (IsInsideRange(v))
                        {
                            if (float.IsNaN(minX) || minX > v.X)
                                minX = v.X;
                            if (float.IsNaN(minY) || minY > v.Y)
                                minY = v.Y;
                            if (float.IsNaN(minZ) || minZ > v.Z)
                                minZ = v.Z;
                            if (float.IsNaN(maxX) || maxX < v.X)
                                maxX = v.X;
                            if (float.IsNaN(maxY) || maxY < v.Y)
                                maxY = v.Y;
                            if (float.IsNaN(maxZ) || maxZ < v.Z)
                                maxZ = v.Z;
                        }
                        yIndex++;
                    }
                    xIndex++;
                }

                // If no point falls inside the ranges, fMin and fMax stay NaN.
                fMin = minZ;
                fMax = maxZ;
                // xIndex and yIndex now hold the number of samples on each axis, so the limits are
                // the number of cells. For example, 51 samples per axis give 50 by 50 cells and 2
                // triangles per cell.
                int limX = xIndex - 1;
                int limY = yIndex - 1;

                for (xIndex = 0; xIndex < limX; xIndex++)
                {
                    for (yIndex = 0; yIndex < limY; yIndex++)
                    {
                        // Triangle 1
                        var triangle1_p1 = results[xIndex, yIndex];
                        var triangle1_p2 = results[xIndex + 1, yIndex];
                        var triangle1_p3 = results[xIndex + 1, yIndex + 1];

                        // CutOff runs before SwapYZ, so it sees the function value still in Z.
                        // After the swap the height lies in Y, and that is why AddTriangle colours
                        // each vertex by p.Y.
                        triangle1_p1 = CutOff(triangle1_p1);
                        triangle1_p2 = CutOff(triangle1_p2);
                        triangle1_p3 = CutOff(triangle1_p3);

                        triangle1_p1 = SwapYZ(triangle1_p1);
                        triangle1_p2 = SwapYZ(triangle1_p2);
                        triangle1_p3 = SwapYZ(triangle1_p3);

                        // Triangle 2
                        var triangle2_p1 = results[xIndex, yIndex];
                        var triangle2_p2 = results[xIndex, yIndex + 1];
                        var triangle2_p3 = results[xIndex + 1, yIndex + 1];

                        triangle2_p1 = CutOff(triangle2_p1);
                        triangle2_p2 = CutOff(triangle2_p2);
                        triangle2_p3 = CutOff(triangle2_p3);

                        triangle2_p1 = SwapYZ(triangle2_p1);
                        triangle2_p2 = SwapYZ(triangle2_p2);
                        triangle2_p3 = SwapYZ(triangle2_p3);

                        // A cell is dropped whole when any of its six corners is NaN. Both its
                        // triangles and its wire lines are left out, so no cell is ever drawn half
                        // filled.
                        if (ContainsNaN(triangle1_p1, triangle1_p2, triangle1_p3, triangle2_p1, triangle2_p2, triangle2_p3))
                            continue;
                        AddTriangle(triangle1_p1, triangle1_p2, triangle1_p3);
                        AddTriangle(triangle2_p1, triangle2_p2, triangle2_p3);

                        // Wire lines are added only along the first edge of each triangle. Every
                        // second row gets a faint line at 0.3 of WireAlpha, and every tenth row
                        // gets a bright one. Rows divisible by 10 also pass the even test, so they
                        // receive both lines. The same rule applies to columns.
                        if (yIndex % 10 == 0)
                            AddLine(triangle1_p1, triangle1_p2, WireAlpha);
                        if (yIndex % 2 == 0)
                            AddLine(triangle1_p1, triangle1_p2, WireAlpha * 0.3f);

                        if (xIndex % 10 == 0)
                            AddLine(triangle2_p1, triangle2_p2, WireAlpha);
                        if (xIndex % 2 == 0)
                            AddLine(triangle2_p1, triangle2_p2, WireAlpha * 0.3f);
                    }
                }
            }
        }
        /// <summary>
        /// This runs on every draw. It uploads only the slots that the last build wrote, and the
        /// counts are theirs. While a build holds the lock, the buffers keep the last upload.
        /// </summary>
        private void UpdateVertexBuffer()
        {
            if (!Monitor.TryEnter(this))
                return;
            try
            {
                if (vertexIndex > 2)
                {
                    vertexFXYBuffer.SetData(verticesFXY, 0, vertexIndex);
                    verticesLength = vertexIndex;
                }
                else verticesLength = 0;
                if (lineIndex > 1)
                {
                    vertexFXYLineBuffer.SetData(linesFXY, 0, lineIndex);
                    linesLength = lineIndex;
                }
                else linesLength = 0;
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Disposes the resources used by the graph.
        /// </summary>
        public void Dispose()
        {
            // The GPU resources are released before the base class is disposed. The null checks
            // cover a graph that was never initialized.
            vertexFXYBuffer?.Dispose();
            vertexFXYLineBuffer?.Dispose();
            eff?.Dispose();
            base.Dispose();
        }

        private void OnDrawModeChanged()
        {
            // A rebuild is requested only when a non-empty function exists.
            if (function != null && !function.IsEmpty())
                CreateAsync();
        }

        /// <summary>
        /// The arrays are wiped back to empty vertices only when IsInvalid is set. Otherwise only
        /// the indices and the z range are cleared.
        /// </summary>
        public override void Reset()
        {
            lineIndex = 0;
            vertexIndex = 0;
            fMin = double.NaN;
            fMax = double.NaN;

            if (this.IsInvalid)
            {
                for (int i = 0; i < verticesFXY.Length; i++)
                    verticesFXY[i] = EMPTY_VERTEX;

                for (int i = 0; i < linesFXY.Length; i++)
                    linesFXY[i] = EMPTY_VERTEX;
            }
        }

        #endregion
    }
}

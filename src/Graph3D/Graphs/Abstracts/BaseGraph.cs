using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Collections;

namespace Graph3D.Graphs.Abstracts
{
    /// <summary>
    /// The base of the graphs: the parameters the formula is evaluated with, the ranges it is
    /// sampled over, the mapping of function coordinates onto the grids' world, and the build that
    /// runs on a task.
    /// </summary>
    public abstract class BaseGraph : DrawableGameComponent
    {
        #region Fields

        protected double fMin = double.NaN;
        protected double fMax = double.NaN;
        protected double _minY;
        protected double _maxY;

        private CancellationTokenSource cancellation;

        #endregion

        #region Constructors

        protected BaseGraph(Game game, AngleMeasurement measurement)
            : base(game)
        {
            this.Parameters = new ExpressionParameters(measurement);
            this.Ranges = new Dictionary<string, Range?>
            {
                ["x"] = Graph3DGame.Current?.RangeX,
                ["y"] = Graph3DGame.Current?.RangeY,
                ["z"] = Graph3DGame.Current?.RangeZ
            };
        }

        #endregion

        #region Properties

        public ExpressionParameters Parameters { get; private set; }

        public Dictionary<string, Range?> Ranges { get; private set; }

        public double Time { get; set; }

        public bool Complex { get; set; }

        public bool IsLoaded { get; set; }

        public bool IsInvalid { get; set; }

        public float WireAlpha { get; set; } = 1f;

        public float SurfaceAlpha { get; set; } = 0.3f;

        #endregion

        #region Methods

        public void AddParameter(Parameter parameter)
        {
            this.Parameters.Variables.Add(parameter);
        }

        protected abstract void Create(CancellationToken token);

        public abstract void Reset();

        public abstract void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha);

        public virtual double GetAbsoluteMaximum()
        {
            return double.NaN;
        }

        /// <summary>
        /// Cancels a running build and starts a new one on a task. The graph reads as invalid while
        /// it builds, so that Reset wipes the vertices of the last build, and as loaded once done.
        /// </summary>
        public Task CreateAsync()
        {
            this.cancellation?.Cancel();
            var source = new CancellationTokenSource();
            this.cancellation = source;

            this.IsInvalid = true;
            this._minY = this.Ranges["y"]?.From ?? double.NaN;
            this._maxY = this.Ranges["y"]?.To ?? double.NaN;

            return Task.Run(() =>
            {
                this.Create(source.Token);
                if (!source.IsCancellationRequested)
                {
                    this.IsInvalid = false;
                    this.IsLoaded = true;
                }
            });
        }

        /// <summary>
        /// Clamps value into [min, max]; NaN stays NaN.
        /// </summary>
        protected double CutOff(double value, double min, double max)
        {
            if (value < min)
                return min;
            if (value > max)
                return max;
            return value;
        }

        /// <summary>
        /// Clamps the function value, still held in Z, into the z range.
        /// </summary>
        protected Vector3 CutOff(Vector3 v)
        {
            var z = this.Ranges["z"].Value;
            return new Vector3(v.X, v.Y, (float)CutOff(v.Z, z.From, z.To));
        }

        /// <summary>
        /// 2D: the x and y ranges onto -5..5, as Grid2D labels them.
        /// </summary>
        protected Vector2 MapRange(Vector2 v)
        {
            var x = this.Ranges["x"].Value;
            var y = this.Ranges["y"].Value;
            return new Vector2(
                MapRange(v.X, (float)x.From, (float)x.To, -5f, 5f),
                MapRange(v.Y, (float)y.From, (float)y.To, -5f, 5f));
        }

        /// <summary>
        /// 3D, after SwapYZ: x onto -5..5, the function value (in Y) from the z range onto -10..10,
        /// and y (in Z) onto 5..-5, as Grid3D labels them.
        /// </summary>
        protected Vector3 MapRange(Vector3 v)
        {
            var x = this.Ranges["x"].Value;
            var y = this.Ranges["y"].Value;
            var z = this.Ranges["z"].Value;
            return new Vector3(
                MapRange(v.X, (float)x.From, (float)x.To, -5f, 5f),
                MapRange(v.Y, (float)z.From, (float)z.To, -10f, 10f),
                MapRange(v.Z, (float)y.From, (float)y.To, 5f, -5f));
        }

        protected float MapRange(float value, float fromMin, float fromMax, float toMin, float toMax)
        {
            return Helper.MapRange(value, fromMin, fromMax, toMin, toMax);
        }

        protected Vector3 SwapYZ(Vector3 v)
        {
            return new Vector3(v.X, v.Z, v.Y);
        }

        protected bool ContainsNaN(params Vector3[] points)
        {
            return points.Any(p => float.IsNaN(p.X) || float.IsNaN(p.Y) || float.IsNaN(p.Z));
        }

        /// <summary>
        /// Whether a sample (x, y, function value) lies inside the x, y and z ranges.
        /// </summary>
        protected bool IsInsideRange(Vector3 v)
        {
            return IsInside(v.X, this.Ranges["x"]) && IsInside(v.Y, this.Ranges["y"]) && IsInside(v.Z, this.Ranges["z"]);
        }

        private static bool IsInside(float value, Range? range)
        {
            return range == null || (value >= range.Value.From && value <= range.Value.To);
        }

        protected Color InvertColor(Color color)
        {
            return new Color(255 - color.R, 255 - color.G, 255 - color.B, color.A);
        }

        protected Color BlendColor(Color from, Color to, float fraction)
        {
            return Color.Lerp(from, to, fraction);
        }

        /// <summary>
        /// Blends along the colours: 0 gives the first, 1 the last, and a fraction between two
        /// neighbours blends them. A fraction that is not a number counts as 0.
        /// </summary>
        protected Color BlendColor(Color[] colors, float fraction)
        {
            if (!(fraction > 0))
                fraction = 0;
            if (fraction > 1)
                fraction = 1;
            if (colors.Length == 1)
                return colors[0];

            float position = fraction * (colors.Length - 1);
            int index = Math.Min((int)position, colors.Length - 2);
            return BlendColor(colors[index], colors[index + 1], position - index);
        }

        #endregion
    }
}

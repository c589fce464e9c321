using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using GalaSoft.MvvmLight;
using Graph3D.Graphs;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Collections;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Graph3D.ViewModels
{
    /// <summary>
    /// Where the current f(x) crosses the x axis, one row each (x₁≈…, x₂≈…), computed when it is
    /// made.
    /// </summary>
    public class ResultsTableViewModel : ViewModelBase
    {
        #region Fields

        private readonly IExpression exp;
        private readonly Parameter parameterX = new Parameter("x", 0);
        private readonly ExpressionParameters parameters;

        #endregion

        #region Constructors

        /// <summary>
        /// Searches the x range that the graph on screen samples: Cart2DGraph keeps its own
        /// Ranges["x"]; without one, the game's RangeX. A sign change between two samples one step
        /// apart is refined by bisection, and each crossing is also ringed on the graph.
        /// </summary>
        public ResultsTableViewModel()
        {
            var game = Graph3DGame.Current;
            var graph = game.Graph as Cart2DGraph;
            Range range = graph != null ? graph.Ranges["x"].Value : game.RangeX;
            this.RangeText = string.Format(CultureInfo.InvariantCulture, "x ∈ [{0}, {1}]", range.From, range.To);

            this.exp = new Parser().Parse(game.Root.ToString());
            this.parameters = new ExpressionParameters(game.Measurement);
            this.parameters.Variables.Add(this.parameterX);

            var zeros = new List<double>();
            double a = double.NaN, fa = double.NaN;
            foreach (var b in range)
            {
                double fb = this.Calculate(b);
                if ((fa < 0 && fb >= 0) || (fa > 0 && fb <= 0))
                {
                    zeros.Add(this.Refine(a, b, fa));
                }

                a = b;
                fa = fb;
            }

            var items = new List<string>();
            for (int i = 0; i < zeros.Count; i++)
            {
                items.Add(FormatHelper.GetFormattedValue(zeros[i], "x" + FormatHelper.GetSubscriptString((i + 1).ToString()), true));
            }

            this.ItemsSource = items;

            if (graph != null)
            {
                game.Invoke(() =>
                {
                    foreach (var x in zeros)
                    {
                        graph.AddIntersectionPoint(new Vector2((float)x, 0));
                    }
                });
            }
        }

        #endregion

        #region Properties

        public string RangeText { get; private set; }

        public IEnumerable<string> ItemsSource { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The real value of f at x; NaN where it has none (a throw, a complex or other value).
        /// </summary>
        private double Calculate(double x)
        {
            try
            {
                this.parameterX.Value = x;
                object result = this.exp.Execute(this.parameters);
                if (result is double)
                    return (double)result;
                if (result is Complex && ((Complex)result).Imaginary == 0)
                    return ((Complex)result).Real;
            }
            catch
            {
                // ignored: no value here
            }

            return double.NaN;
        }

        /// <summary>
        /// Halves [a, b] around the sign change until the double precision is used up.
        /// </summary>
        private double Refine(double a, double b, double fa)
        {
            for (int i = 0; i < 60; i++)
            {
                double m = (a + b) / 2;
                double fm = this.Calculate(m);
                if (fa < 0 ? fm < 0 : fm > 0)
                {
                    a = m;
                }
                else
                {
                    b = m;
                }
            }

            return (a + b) / 2;
        }

        #endregion
    }
}

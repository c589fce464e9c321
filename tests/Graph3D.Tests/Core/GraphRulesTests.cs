using System.Linq;
using System.Threading;
using Graph3D.Graphs.Abstracts;
using Microsoft.Xna.Framework;
using Xunit;
using xFunc.Maths.Expressions;

namespace Graph3D.Tests.Core
{
    public class GraphRulesTests
    {
        /// <summary>
        /// Opens the base graph's rules to the tests.
        /// </summary>
        private class Rules : BaseGraph
        {
            public Rules()
                : base(null, AngleMeasurement.Radian)
            {
                Ranges["x"] = new Range(-10, 10, 20);
                Ranges["y"] = new Range(0, 4, 4);
                Ranges["z"] = new Range(-1, 1, 2);
            }

            public Vector2 Map(Vector2 v) => MapRange(v);
            public Vector3 Map(Vector3 v) => MapRange(SwapYZ(v));
            public Vector3 Cut(Vector3 v) => CutOff(v);
            public Color Blend(Color[] colors, float f) => BlendColor(colors, f);
            public bool HasNaN(params Vector3[] points) => ContainsNaN(points);
            public bool Inside(Vector3 v) => IsInsideRange(v);
            protected override void Create(CancellationToken token) { }
            public override void Reset() { }
            public override void Draw(GameTime gameTime, Matrix world, Matrix view, Matrix projection, float alpha) { }
        }

        [Fact]
        public void RangeVisitsFromToByStep()
        {
            var range = new Range(0, 1, 4);

            Assert.Equal(0.25, range.Step);
            Assert.Equal(new[] { 0, 0.25, 0.5, 0.75, 1 }, range.ToArray());
        }

        [Fact]
        public void WorldMappingMatchesTheGridCaptions()
        {
            var rules = new Rules();

            // 2D: the x and y ranges onto -5..5, as Grid2D labels them.
            Assert.Equal(new Vector2(-5, 5), rules.Map(new Vector2(-10, 4)));
            // 3D: x onto -5..5, the value from the z range onto -10..10, y onto 5..-5 (Grid3D's
            // y labels run from +5 to -5).
            Assert.Equal(new Vector3(5, -10, 5), rules.Map(new Vector3(10, 0, -1)));
            Assert.Equal(new Vector3(0, 10, -5), rules.Map(new Vector3(0, 4, 1)));
        }

        [Fact]
        public void ValuesAreCutOffAtTheZRangeAndNaNIsKept()
        {
            var rules = new Rules();

            Assert.Equal(1f, rules.Cut(new Vector3(0, 0, 7)).Z);
            Assert.Equal(-1f, rules.Cut(new Vector3(0, 0, -7)).Z);
            Assert.True(rules.HasNaN(Vector3.Zero, rules.Cut(new Vector3(0, 0, float.NaN))));
            Assert.False(rules.HasNaN(Vector3.Zero, Vector3.One));
            Assert.True(rules.Inside(new Vector3(10, 4, 1)));
            Assert.False(rules.Inside(new Vector3(10, 4.5f, 1)));
        }

        [Fact]
        public void ColoursBlendAlongTheArray()
        {
            var rules = new Rules();
            var colors = new[] { Color.Black, Color.White, Color.Red };

            Assert.Equal(Color.Black, rules.Blend(colors, 0));
            Assert.Equal(Color.White, rules.Blend(colors, 0.5f));
            Assert.Equal(Color.Red, rules.Blend(colors, 1));
            Assert.Equal(new Color(127, 127, 127), rules.Blend(colors, 0.25f));
            // A flat function gives 0/0 as its fraction: the first colour, not a crash.
            Assert.Equal(Color.Black, rules.Blend(colors, float.NaN));
        }
    }
}

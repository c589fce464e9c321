using System;
using System.Linq;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Collections;
using xFunc.Maths.Expressions.Matrices;
using xFunc.Maths.Extensions;
using Xunit;

namespace Graph3D.Tests.XFunc
{
    /// <summary>
    /// The formula editor's jobs through the app's TextExpression, InputExtensions and Parser, as the
    /// game and the graphs use them. They run with the app, once it has loaded its fonts: MathExtensions,
    /// where validation records its state, keeps the font it finds when it is first used.
    /// </summary>
    [Collection("App")]
    public class FormulaTests
    {
        private readonly Parser parser = new Parser();

        private static TextExpression Focused => (TextExpression)InputExtensions.GetFocusedExpression();

        private object Run(string formula, double x)
        {
            var parameters = new ExpressionParameters(AngleMeasurement.Radian);
            parameters.Variables.Add(new Parameter("x", x));
            return parser.Parse(formula).Execute(parameters);
        }

        /// <summary>
        /// Types into the focused text; '→' is the Right key.
        /// </summary>
        private static void Type(string keys)
        {
            foreach (char c in keys)
            {
                if (c == '→')
                    InputExtensions.CursorRight();
                else
                    Focused.Insert(c);
            }
        }

        [Theory]
        [InlineData("x^2-1", true)]
        [InlineData("sin(", false)]
        [InlineData("", false)]
        public void ValidateMarksGoodAndBadText(string text, bool valid)
        {
            Assert.Equal(valid, new TextExpression(text).Validate());
        }

        [Fact]
        public void TypedFormulaEvaluates()
        {
            IExpression focused = InputExtensions.GetFocusedExpression();
            try
            {
                var root = new TextExpression();
                root.Focus();
                Type("2");
                Focused.InsertDiv();
                Type("x→4→+");
                Focused.InsertSqrt();
                Type("9→+");
                Focused.InsertPow();
                Type("x→3→-");
                Focused.InsertDeterminant();
                Focused.InsertMatrix(2, 2);
                Type("1→2→3→4→→+");
                Focused.InsertIntegral(new Variable("x"));
                Type("0→1→x");

                Assert.Equal("2$+$+$-$+$", root.Text);
                Assert.True(root.Validate());
                // 2·(2/4) + √9 + 2³ − det{{1,2},{3,4}} + ∫₀¹ x dx
                Assert.Equal(1 + 3 + 8 + 2 + 0.5, (double)Run(root.ToString(), 2), 6);
            }
            finally
            {
                focused?.Focus();
            }
        }

        [Fact]
        public void BackspaceAtACellStartStepsBackThroughTheMatrix()
        {
            IExpression focused = InputExtensions.GetFocusedExpression();
            try
            {
                // Three columns, two rows, then a root after it.
                var root = new TextExpression();
                root.Focus();
                root.InsertMatrix(3, 2);
                var matrix = (Matrix)root.GetExpression(0);
                InputExtensions.Focus(root);
                InputExtensions.SetCursorIndex(root, 1);
                root.InsertSqrt();

                // Left along the row, to the last column of the row above, into the last cell.
                foreach (var (from, to) in new[] { (matrix[0][2], matrix[0][1]), (matrix[1][0], matrix[0][2]) })
                {
                    InputExtensions.Focus(from);
                    Focused.Remove(false);
                    Assert.Same(to, Focused);
                }
                InputExtensions.Focus(root);
                InputExtensions.SetCursorIndex(root, 1);
                root.Remove(false);
                Assert.Same(matrix[1][2], Focused);

                // At the first cell the matrix goes; the root after it keeps its structure.
                InputExtensions.Focus(matrix[0][0]);
                Focused.Remove(false);
                Assert.Equal("$", root.Text);
                Assert.IsType<Sqrt>(root.GetExpression(0));

                // A matrix inside an inverse goes with it.
                root = new TextExpression();
                root.Focus();
                root.InsertInverse(3, 2);
                Focused.Remove(false);
                Assert.Equal(string.Empty, root.Text);
            }
            finally
            {
                focused?.Focus();
            }
        }

        [Fact]
        public void ExponentOfANumberKeepsTheStructuresAfterIt()
        {
            IExpression focused = InputExtensions.GetFocusedExpression();
            try
            {
                var root = new TextExpression();
                root.Focus();
                foreach (var c in "xyz")
                {
                    Focused.InsertSqrt();
                    Type(c + "→");
                }
                InputExtensions.SetCursorIndex(root, 0);
                Type("12");
                root.InsertExponent("2");

                Assert.Equal("$$$$", root.Text);
                Assert.IsType<Pow>(root.GetExpression(0));
                Assert.Equal(new[] { "x", "y", "z" }, Enumerable.Range(1, 3).Select(i => ((TextExpression)((Sqrt)root.GetExpression(i)).Argument).Text));
            }
            finally
            {
                focused?.Focus();
            }
        }

        [Fact]
        public void ParsedFormulaRebuildsEditableStructures()
        {
            var text = new TextExpression(parser.Parse("x^2/2+sqrt(x)-det({{1,2},{3,x}})-(x-1)"));

            // An add or sub on the right of a sub keeps its brackets.
            Assert.Equal("$+$-$-(x-1)", text.Text);
            var div = Assert.IsType<Div>(text.GetExpression(0));
            Assert.IsType<Pow>(((TextExpression)div.Left).GetExpression(0));
            Assert.IsType<Sqrt>(text.GetExpression(2));
            var det = Assert.IsType<Determinant>(text.GetExpression(4));
            Assert.IsType<Matrix>(((TextExpression)det.Argument).GetExpression(0));
            Assert.True(text.Validate());
            Assert.Equal(2 + Math.Sqrt(2) + 4 - 1, (double)Run(text.ToString(), 2), 9);
        }
    }
}

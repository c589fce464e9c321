using System;
using System.Numerics;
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

        private object Run(string formula, double x, AngleMeasurement measurement = AngleMeasurement.Radian)
        {
            var parameters = new ExpressionParameters(measurement);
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
        [InlineData("2x+3(x+1)", true)]
        [InlineData("sin(x)*cos(y)", true)]
        [InlineData("sin(", false)]
        [InlineData("2+", false)]
        [InlineData("x**2", false)]
        [InlineData("2w", false)]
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
        public void ParsedFormulaRebuildsEditableStructures()
        {
            var text = new TextExpression(parser.Parse("x^2/2+sqrt(x)-det({{1,2},{3,x}})"));

            Assert.Equal("$+$-$", text.Text);
            var div = Assert.IsType<Div>(text.GetExpression(0));
            Assert.IsType<Pow>(((TextExpression)div.Left).GetExpression(0));
            Assert.IsType<Sqrt>(text.GetExpression(2));
            var det = Assert.IsType<Determinant>(text.GetExpression(4));
            Assert.IsType<Matrix>(((TextExpression)det.Argument).GetExpression(0));
            Assert.True(text.Validate());
            Assert.Equal(2 + Math.Sqrt(2) + 4, (double)Run(text.ToString(), 2), 9);
        }

        [Theory]
        [InlineData("2-(x-1)", "2-(x-1)")]
        [InlineData("((x+1))*2", "(x+1)*2")]
        [InlineData("1/(x/2)", "1/(x/2)")]
        [InlineData("-(x+1)^2", "-(x+1)^2")]
        [InlineData("(2^x)^2", "(2^x)^2")]
        [InlineData("2^(x^2)", "2^x^2")]
        [InlineData("x^(-1)", "x^-1")]
        [InlineData("(x<1)|(x>2&x≠3)", "x<1|x>2&x≠3")]
        public void WrittenFormulaKeepsPrecedence(string formula, string written)
        {
            IExpression exp = parser.Parse(formula);

            Assert.Equal(written, exp.ToString());
            Assert.Equal(written, parser.Parse(written).ToString());
            Assert.Equal(Run(formula, 3), Run(written, 3));
        }

        [Theory]
        [InlineData("2x", "2*x")]
        [InlineData("3(x+1)", "3*(x+1)")]
        [InlineData("xx", "x*x")]
        [InlineData("2πsin(x)", "2*π*sin(x)")]
        public void ImpliedMultiplication(string formula, string written)
        {
            Assert.Equal(written, parser.Parse(formula).ToString());
            Assert.Equal(Run(written, 1.5), Run(formula, 1.5));
        }

        [Theory]
        [InlineData("sin(90)", AngleMeasurement.Degree, 1)]
        [InlineData("sin(100)", AngleMeasurement.Gradian, 1)]
        [InlineData("sin(π/2)", AngleMeasurement.Radian, 1)]
        [InlineData("asin(1)", AngleMeasurement.Degree, 90)]
        public void TrigonometryHonoursAngleMeasurement(string formula, AngleMeasurement measurement, double expected)
        {
            Assert.Equal(expected, (double)Run(formula, 0, measurement), 12);
        }

        [Fact]
        public void NegativeRootsAndPowersAreComplex()
        {
            Assert.Equal(new Complex(0, 2), Run("sqrt(-4)", 0));
            Assert.Equal(-1, ((Complex)Run("i^2", 0)).Real, 12);
            Assert.IsType<Complex>(Run("(-8)^(1/3)", 0));
        }

        [Fact]
        public void UnknownVariableOrBadOperandThrows()
        {
            Assert.ThrowsAny<Exception>(() => Run("x+z", 1));
            Assert.ThrowsAny<Exception>(() => Run("(x<1)+1", 1));
        }
    }
}

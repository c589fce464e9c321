using System;
using System.Threading;
using Graph3D.Graphs;
using Xunit;
using xFunc.Maths;
using xFunc.Maths.Extensions;

namespace Graph3D.Tests.Core
{
    [Collection("App")]
    public class GameTests
    {
        private readonly AppFixture app;

        public GameTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Types the formula into a new root as the keyboard does: characters into the focused
        /// text, '^' as a power whose exponent is the next character.
        /// </summary>
        private void Type(FunctionType mode, string formula)
        {
            app.OnGame(() =>
            {
                app.Game.Mode = mode;
                app.Game.Root = new TextExpression();
                for (int i = 0; i < formula.Length; i++)
                {
                    var text = (TextExpression)InputExtensions.GetFocusedExpression();
                    if (formula[i] == '^')
                        text.InsertExponent(formula[++i].ToString());
                    else
                        text.Insert(formula[i]);
                }
            });
            // The game plots in the Update after the text changed.
            app.OnGame(() => { });
        }

        private static void WaitLoaded(Graph3DGame game)
        {
            for (int i = 0; i < 200 && !(game.Graph?.IsLoaded ?? false); i++)
                Thread.Sleep(50);
            Assert.True(game.Graph.IsLoaded);
        }

        [Fact]
        public void TypedFormulaOfXPlotsOverTheGrid()
        {
            Type(FunctionType.FuncFX, "x^2-1");

            Assert.True(app.Game.IsValid);
            Assert.IsType<Cart2DGraph>(app.Game.Graph);
            WaitLoaded(app.Game);
        }

        [Fact]
        public void TypedFormulaOfXAndYPlotsInTheBox()
        {
            Type(FunctionType.FuncFXY, "sin(x)*cos(y)");

            Assert.True(app.Game.IsValid);
            Assert.IsType<Cart3DGraph>(app.Game.Graph);
            WaitLoaded(app.Game);
        }

        [Fact]
        public void InvalidTextKeepsTheLastGraphAndShowsRed()
        {
            Type(FunctionType.FuncFXY, "x*y");
            var last = app.Game.Graph;

            Type(FunctionType.FuncFXY, "sin(");

            Assert.False(app.Game.IsValid);
            Assert.False(app.Game.Root.IsValid());
            Assert.Same(last, app.Game.Graph);
        }
    }
}

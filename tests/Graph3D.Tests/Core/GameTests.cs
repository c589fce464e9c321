/*
 * The tests drive the one shared game through AppFixture. Every change to mode, root or ranges
 * runs on the game's thread through OnGame, and WaitFor then polls until the graph shown differs
 * from the one before and has loaded. Type builds a new root key by key and hands back the graph
 * shown before it, so a test can tell the replot from the old graph. Because the game is shared,
 * each test sets its own mode and root, and the range test puts the old ranges back in finally.
 */
using System.Threading.Tasks;
using Graph3D.Graphs;
using Graph3D.Graphs.Abstracts;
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
        /// text, '^' as a power whose exponent is the next character, '←' as Left and '⌫' as Back.
        /// Gives the graph shown before.
        /// </summary>
        private BaseGraph Type(FunctionType mode, string formula)
        {
            BaseGraph before = null;
            app.OnGame(() =>
            {
                before = app.Game.Graph;
                app.Game.Mode = mode;
                app.Game.Root = new TextExpression();
                for (int i = 0; i < formula.Length; i++)
                {
                    // The focused text is read again for each key, since an exponent or a Left can
                    // move focus into another expression.
                    var text = (TextExpression)InputExtensions.GetFocusedExpression();
                    if (formula[i] == '^')
                        text.InsertExponent(formula[++i].ToString());
                    else if (formula[i] == '←')
                        InputExtensions.CursorLeft();
                    else if (formula[i] == '⌫')
                        text.Remove(false);
                    else
                        text.Insert(formula[i]);
                }
            });
            return before;
        }

        [Fact]
        public void TypedFormulaOfXPlotsOverTheGrid()
        {
            var before = Type(FunctionType.FuncFX, "x^2-1");

            // A new graph object shows a replot happened; IsLoaded waits for its build to finish.
            app.WaitFor(g => g.Graph != before && (g.Graph?.IsLoaded ?? false));
            Assert.True(app.Game.IsValid);
            Assert.IsType<Cart2DGraph>(app.Game.Graph);
        }

        [Fact]
        public void TypedFormulaOfXAndYPlotsInTheBox()
        {
            // Trace: after "cos(xy)" the cursor is past ")"; one Left puts it before ")", a second
            // between x and y, and Back removes x, giving cos(y).
            var before = Type(FunctionType.FuncFXY, "sin(x)*cos(xy)←←⌫");

            Assert.Equal("sin(x)*cos(y)", app.Game.Root.ToString());
            app.WaitFor(g => g.Graph != before && (g.Graph?.IsLoaded ?? false));
            Assert.True(app.Game.IsValid);
            Assert.IsType<Cart3DGraph>(app.Game.Graph);
        }

        [Fact]
        public async Task SurfaceRebuildsOverFinerRanges()
        {
            var ranges = (app.Game.RangeX, app.Game.RangeY);
            try
            {
                // A fine grid has more wire lines than the buffer holds; then a rebuild samples more still.
                app.OnGame(() =>
                {
                    app.Game.RangeX = app.Game.RangeY = new Range(-10, 10, 200);
                    app.Game.Mode = FunctionType.FuncFXY;
                    app.Game.Root = new TextExpression("x*y");
                    app.Game.Plot();
                });
                var graph = app.Game.Graph;
                // Only the x range of the same graph changes and CreateAsync is awaited directly,
                // so each build is checked on this graph object; 250 samples more than 200.
                foreach (var count in new[] { 200, 250 })
                {
                    Task build = null;
                    app.OnGame(() =>
                    {
                        graph.Ranges["x"] = new Range(-10, 10, count);
                        // The build starts on the game's thread, but its task is awaited here
                        // under the fixture's timeout.
                        build = graph.CreateAsync();
                    });
                    await build.WaitAsync(AppFixture.Timeout);
                    Assert.True(graph.IsLoaded);
                }
            }
            finally
            {
                // Restores the saved ranges so later tests on the shared game start from them.
                app.OnGame(() => (app.Game.RangeX, app.Game.RangeY) = ranges);
            }
        }

        [Fact]
        public void InvalidTextKeepsTheLastGraphAndShowsRed()
        {
            var before = Type(FunctionType.FuncFXY, "x*y");
            // Waits for a valid replot first, so last is the graph of "x*y" and not one left by an
            // earlier test.
            app.WaitFor(g => g.Graph != before && g.IsValid);
            var last = app.Game.Graph;

            Type(FunctionType.FuncFXY, "sin(");

            // "sin(" leaves a bracket open, so the game turns invalid; Same then shows no new
            // graph replaced the last one.
            app.WaitFor(g => !g.IsValid);
            Assert.False(app.Game.Root.IsValid());
            Assert.Same(last, app.Game.Graph);
        }
    }
}

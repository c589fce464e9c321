using System;
using System.Linq;
using System.Threading;
using Graph3D.Graphs;
using Graph3D.ViewModels;
using Microsoft.Xna.Framework;
using Xunit;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Extensions;

namespace Graph3D.Tests.ViewModels
{
    [Collection("App")]
    public class ViewModelTests
    {
        private readonly AppFixture app;

        public ViewModelTests(AppFixture app)
        {
            this.app = app;
        }

        private void Show(string formula)
        {
            app.OnGame(() =>
            {
                app.Game.Mode = FunctionType.FuncFX;
                app.Game.Root = new TextExpression(new Parser().Parse(formula));
                app.Game.Plot();
            });
            for (int i = 0; i < 200 && !(app.Game.Graph?.IsLoaded ?? false); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void OpenPutsTheStoredGraphIntoTheGame()
        {
            var vm = ViewModelLocator.SharedLocator.Open;
            var item = vm.StoreItems.First(s => s.Name == "Saddle");
            vm.SelectedIndex = vm.StoreItems.ToList().IndexOf(item);
            vm.Open.Execute(null);
            app.OnGame(() => { });

            Assert.Equal(FunctionType.FuncFXY, app.Game.Mode);
            Assert.Equal(new Parser().Parse(item.ExpressionF.Text).ToString(), new Parser().Parse(app.Game.Root.ToString()).ToString());
            Assert.NotEmpty(app.Game.Root.InnerExpressions);
            Assert.IsType<Cart3DGraph>(app.Game.Graph);
        }

        [Fact]
        public void StoredFormulaThatCannotBeReadChangesNothing()
        {
            var vm = new OpenViewModel();
            vm.StoreItems = new[] { new StoreItem("Bad", new Function("sin("), null, null, FunctionType.FuncFX, AngleMeasurement.Degree) };
            vm.SelectedIndex = 0;
            var root = app.Game.Root;
            vm.Open.Execute(null);
            app.OnGame(() => { });

            Assert.Same(root, app.Game.Root);
            Assert.NotEqual(AngleMeasurement.Degree, app.Game.Measurement);
        }

        [Fact]
        public void RangeChangeMovesTheGameRangeAndDefaultPutsItBack()
        {
            var vm = ViewModelLocator.SharedLocator.Range;
            var before = app.Game.RangeX;
            vm.MaxX = 5;
            app.OnGame(() => { });

            Assert.Equal(5, app.Game.RangeX.To);
            Assert.Equal(-10, app.Game.RangeX.From);
            Assert.Equal((before.To - before.From) / before.Step, 15 / app.Game.RangeX.Step, 6);

            vm.Default.Execute(null);
            app.OnGame(() => { });
            Assert.Equal(10, vm.MaxX);
            Assert.Equal(10, app.Game.RangeX.To);
        }

        [Fact]
        public void LowerBoundNotBelowTheUpperIsRefused()
        {
            var vm = new RangeViewModel();
            string changed = null;
            vm.PropertyChanged += (s, e) => changed = e.PropertyName;
            vm.MinX = 10;
            app.OnGame(() => { });

            Assert.Equal(-10, vm.MinX);
            Assert.Equal(nameof(vm.MinX), changed);
            Assert.Equal(10, app.Game.RangeX.To);
        }

        [Fact]
        public void ColorChangeReplotsAndDefaultPutsItBack()
        {
            Show("x^2-1");
            var vm = ViewModelLocator.SharedLocator.Colors;
            vm.LineColorIndex = Array.IndexOf(vm.ColorNames, "Green");
            app.OnGame(() => { });

            Assert.Equal(Color.Green, app.Game.LineColor);
            Assert.Equal(Color.Green, ((Cart2DGraph)app.Game.Graph).Color);

            vm.Default.Execute(null);
            app.OnGame(() => { });
            Assert.Equal(Color.Red, app.Game.LineColor);
            Assert.Equal(Color.Blue, app.Game.LowColor);
            Assert.Equal(Color.Red, app.Game.HighColor);
        }

        [Fact]
        public void ResultsListTheZerosOfTheFunction()
        {
            Show("x^2-1");
            var vm = new ResultsTableViewModel();
            app.OnGame(() => { });

            Assert.Equal(new[] { "x₁≈-1", "x₂≈1" }, vm.ItemsSource);
            Assert.Equal("x ∈ [-10, 10]", vm.RangeText);
        }

        [Fact]
        public void ResultsOfAFunctionWithNoCrossingAreEmpty()
        {
            Show("x^2+1");

            Assert.Empty(new ResultsTableViewModel().ItemsSource);
        }
    }
}

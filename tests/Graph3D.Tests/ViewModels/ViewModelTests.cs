/*
 * The tests set view model properties and run their commands, then check the effect on the shared
 * game. After each change they run an empty action on the game's thread through OnGame before
 * reading the game's state.
 */
using System;
using Graph3D.Graphs;
using Graph3D.ViewModels;
using Microsoft.Xna.Framework;
using Xunit;
using xFunc.Maths.Expressions;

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

        [Fact]
        public void StoredFormulaThatCannotBeReadChangesNothing()
        {
            var vm = new OpenViewModel();
            // "sin(" cannot be parsed; the item also carries Degree, so a game not in Degree
            // afterwards shows Open applied none of the item.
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
            // The number of steps is kept: with From −10 and To 10 and a step of 0.1 there are
            // 200, so over the new width of 15 the step becomes 0.075, compared to six places.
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
            // 10 is not below MaxX 10, so MinX stays −10, yet PropertyChanged is still raised for
            // MinX.
            vm.MinX = 10;
            app.OnGame(() => { });

            Assert.Equal(-10, vm.MinX);
            Assert.Equal(nameof(vm.MinX), changed);
            Assert.Equal(10, app.Game.RangeX.To);
        }

        [Fact]
        public void ColorChangeReplotsAndDefaultPutsItBack()
        {
            // Plots first, so Graph is a Cart2DGraph whose Color can be read.
            app.Plot(FunctionType.FuncFX, "x^2-1");
            app.WaitFor(g => g.Graph.IsLoaded);
            var vm = ViewModelLocator.SharedLocator.Colors;
            vm.LineColorIndex = Array.IndexOf(vm.ColorNames, "Green");
            app.OnGame(() => { });

            Assert.Equal(Color.Green, app.Game.LineColor);
            Assert.Equal(Color.Green, ((Cart2DGraph)app.Game.Graph).Color);

            vm.Default.Execute(null);
            app.OnGame(() => { });
            // Default puts the line back to red and the surface colors to blue and red.
            Assert.Equal(Color.Red, app.Game.LineColor);
            Assert.Equal(Color.Blue, app.Game.LowColor);
            Assert.Equal(Color.Red, app.Game.HighColor);
        }
    }
}

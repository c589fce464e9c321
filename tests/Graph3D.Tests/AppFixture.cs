using System;
using System.Diagnostics;
using System.Threading;
using AndroidHost;
using Graph3D.Android;
using Graph3D.Graphs.Abstracts;
using xFunc.Maths;
using xFunc.Maths.Extensions;
using Xunit;

namespace Graph3D.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// Starts the app as the launcher does, on a thread of its own (OnCreate runs the game there until it exits),
    /// and waits until the game has initialized and MainFragment is laid over it. One app per test run: a second
    /// game in one process cannot draw.
    /// </summary>
    public class AppFixture : IDisposable
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        private readonly Thread thread;
        private Exception failure;

        public AppFixture()
        {
            MainActivity activity = null;
            thread = new Thread(() =>
            {
                try
                {
                    Launcher.Launch(false, a => activity = (MainActivity)a);
                }
                catch (Exception e)
                {
                    failure = e;
                }
            });
            thread.Start();

            var watch = Stopwatch.StartNew();
            // MainFragment is laid in the game's Initialized handler.
            while (activity?.FindViewById(Resource.Id.mode) == null)
            {
                if (!thread.IsAlive || watch.Elapsed > Timeout)
                    throw new InvalidOperationException("The app did not start.", failure);
                Thread.Sleep(50);
            }
            Activity = activity;
            OnGame(() => Start = (Game.Graph, Game.IsValid, Game.Root.ToString(), Game.Root.IsValid()));
        }

        public MainActivity Activity { get; }

        /// <summary>
        /// What the game showed when it had started, before any test ran.
        /// </summary>
        public (BaseGraph Graph, bool IsValid, string Formula, bool FormulaIsValid) Start { get; private set; }

        public Graph3DGame Game => Graph3DGame.Current;

        public void OnGame(Action action)
        {
            Assert.True(Game.Invoke(action).Wait(Timeout), "The game did not run the action in time. " + failure);
        }

        /// <summary>
        /// Puts the formula into the game as Open does: its structures rebuilt from the parsed text.
        /// </summary>
        public void Plot(FunctionType mode, string formula)
        {
            OnGame(() =>
            {
                Game.Mode = mode;
                Game.Root = new TextExpression(new Parser().Parse(formula));
                Game.Plot();
            });
        }

        /// <summary>
        /// Waits until the game shows what a test checks, reading it on the game's thread.
        /// </summary>
        public void WaitFor(Func<Graph3DGame, bool> shown)
        {
            var watch = Stopwatch.StartNew();
            bool done = false;
            while (!done)
            {
                Assert.True(watch.Elapsed < Timeout, "The game did not show it in time. " + failure);
                OnGame(() => done = shown(Game));
                if (!done)
                    Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            Game.Invoke(Game.Exit).Wait(Timeout);
            thread.Join(Timeout);
        }
    }
}

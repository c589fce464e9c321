using System;
using System.Diagnostics;
using System.Threading;
using AndroidHost;
using Graph3D.Android;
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
        }

        public MainActivity Activity { get; }

        public Graph3DGame Game => Graph3DGame.Current;

        public void OnGame(Action action)
        {
            Assert.True(Game.Invoke(action).Wait(Timeout), "The game did not run the action in time. " + failure);
        }

        public void Dispose()
        {
            Game.Invoke(Game.Exit).Wait(Timeout);
            thread.Join(Timeout);
        }
    }
}

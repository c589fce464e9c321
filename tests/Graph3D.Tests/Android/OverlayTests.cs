/*
 * Drives the Android overlay the way a user would: it finds views in the fixture's activity by id,
 * clicks buttons, picks list and spinner items, and reads the game's state through app.OnGame.
 * Each test instance subscribes to Device.Shown in its constructor and unsubscribes in Dispose, so
 * whatever the app shows (intents, dialogs, interstitial ads) lands in a list the test can check.
 * The "App" collection shares one AppFixture and runs its tests one after another. Open fragments,
 * settings, the game's formula and static flags carry over between tests, so tests close what they
 * open and put changed settings back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Ads;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Messaging;
using Graph3D.Android;
using Graph3D.Android.Fragments;
using Graph3D.ViewModels;
using Plugin.InAppBilling;
using Xunit;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Expressions.Trigonometric;
using xFunc.Maths.Extensions;
using Device = Android.Device;

namespace Graph3D.Tests.Android
{
    /// <summary>
    /// The overlay on the device stand-in, used as a user would: clicks, choices, typed text.
    /// </summary>
    [Collection("App")]
    public class OverlayTests : IDisposable
    {
        private readonly AppFixture app;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts with an empty list that
        /// holds only what was shown during that test.
        /// </summary>
        private readonly List<object> shown = new List<object>();

        public OverlayTests(AppFixture app)
        {
            this.app = app;
            // Handlers made from the same method group on the same list compare equal, which is
            // why the unsubscription in Dispose removes this handler.
            Device.Shown += shown.Add;
        }

        public void Dispose()
        {
            Device.Shown -= shown.Add;
        }

        /// <summary>
        /// Tests read a null result as "this view is not on screen now", for example to check that
        /// a fragment has closed.
        /// </summary>
        private T Find<T>(int id) where T : View
        {
            return app.Activity.FindViewById<T>(id);
        }

        private void Click(int id)
        {
            Find<Button>(id).PerformClick();
        }

        /// <summary>
        /// The closure writes into value. The returned value is the one read only if app.OnGame has
        /// run the action by the time it returns; otherwise it is default(T).
        /// </summary>
        private T OnGame<T>(Func<Graph3DGame, T> read)
        {
            T value = default(T);
            app.OnGame(() => value = read(app.Game));
            return value;
        }

        [Fact]
        public void StartedAppLaysTheOverlayOverAnEmptyFormula()
        {
            // The container laid over the game view holds MainFragment's views.
            Assert.NotNull(Find<ViewGroup>(1001).FindViewById<Spinner>(Resource.Id.mode));
            // The empty formula shows no graph and is no error.
            Assert.Equal(string.Empty, app.Start.Formula);
            Assert.Null(app.Start.Graph);
            Assert.True(app.Start.IsValid);
            Assert.True(app.Start.FormulaIsValid);
        }

        [Fact]
        public void EachButtonOpensItsFragmentAndItsButtonTakesItAway()
        {
            // A valid f(x) is plotted first, because the Results button shows nothing without one
            // (see ResultsAreForAValidFxOnly).
            app.Plot(FunctionType.FuncFX, "x");
            // Each tuple holds the button that opens a fragment, a view only that fragment has,
            // and the button that closes it. About is closed by clicking its own button again.
            var jobs = new[]
            {
                (Open: Resource.Id.cmdSettings, Shows: Resource.Id.viewpager, Close: Resource.Id.ok),
                (Open: Resource.Id.cmdOpen, Shows: Resource.Id.storeItems, Close: Resource.Id.cancel),
                (Open: Resource.Id.cmdResults, Shows: Resource.Id.details, Close: Resource.Id.ok),
                (Open: Resource.Id.cmdAbout, Shows: Resource.Id.cmdDonate, Close: Resource.Id.cmdAbout),
            };
            foreach (var job in jobs)
            {
                Click(job.Open);
                Assert.NotNull(Find<View>(job.Shows));
                Click(job.Close);
                // The marker view must be gone after each close, so the next job starts with no
                // fragment open.
                Assert.Null(Find<View>(job.Shows));
            }
        }

        [Fact]
        public void ResultsAreForAValidFxOnly()
        {
            app.Plot(FunctionType.FuncFXY, "x");
            Click(Resource.Id.cmdResults);
            Assert.Null(Find<View>(Resource.Id.details));

            // An f(x) that no longer reads keeps its last graph, but has no results.
            app.Plot(FunctionType.FuncFX, "x");
            // "sin(" does not parse. Plotting it on the game side leaves the earlier graph of "x"
            // but a formula that is no longer valid.
            app.OnGame(() =>
            {
                app.Game.Root = new TextExpression("sin(");
                app.Game.Plot();
            });
            Click(Resource.Id.cmdResults);
            Assert.Null(Find<View>(Resource.Id.details));
        }

        [Fact]
        public void TheSpinnerSwitchesTheGraphType()
        {
            var mode = Find<Spinner>(Resource.Id.mode);
            int start = mode.SelectedItemPosition;
            // 1 - start is the other of the two rows (0 gives 1, 1 gives 0). The spinner then goes
            // back to start, so the test leaves the mode as it found it. Row 0 is f(x) and row 1
            // is f(x,y).
            foreach (var position in new[] { 1 - start, start })
            {
                mode.SetSelection(position);
                Assert.Equal(position == 0 ? FunctionType.FuncFX : FunctionType.FuncFXY, OnGame(g => g.Mode));
            }
        }

        [Fact]
        public void ModeRowZeroHasTitleOnly()
        {
            var adapter = Find<Spinner>(Resource.Id.mode).Adapter;
            // With no view to reuse and no parent, GetView builds new rows. Only the f(x,y) row
            // has a description view.
            var first = adapter.GetView(0, null, null);
            var second = adapter.GetView(1, null, null);

            Assert.Equal("f(x)", first.FindViewById<TextView>(Resource.Id.lblTitle).Text);
            Assert.Null(first.FindViewById(Resource.Id.lblDescription));
            Assert.Equal("f(x,y)", second.FindViewById<TextView>(Resource.Id.lblTitle).Text);
            Assert.Equal(new StoreItem { Type = FunctionType.FuncFXY }.Description, second.FindViewById<TextView>(Resource.Id.lblDescription).Text);
        }

        [Fact]
        public void KeysInsertTheirStructuresWhereTheCursorIs()
        {
            // The empty root gives the first key a known place. keySqrt puts sqrt into the root,
            // and the list click then fills the argument that now has the cursor.
            app.OnGame(() => app.Game.Root = new TextExpression());
            Click(Resource.Id.keySqrt);
            // sin is the first named function; it goes into the root's argument, which has the cursor now.
            Find<ListView>(Resource.Id.functions).PerformItemClick(null, 0, 0);

            // Single() also checks the count: the root holds exactly one expression, the sqrt, and
            // its argument exactly one, the sin.
            var sqrt = Assert.IsType<Sqrt>(OnGame(g => g.Root.InnerExpressions.Values.Single()));
            Assert.IsType<Sin>(((TextExpression)sqrt.Argument).InnerExpressions.Values.Single());
        }

        [Fact]
        public void DefaultResetsTheTabInView()
        {
            var colors = ViewModelLocator.SharedLocator.Colors;
            var range = ViewModelLocator.SharedLocator.Range;
            // Colors are reset first, so line is a known starting index whatever earlier tests
            // left behind.
            colors.Default.Execute(null);
            int line = colors.LineColorIndex;
            Click(Resource.Id.cmdSettings);
            var lineColor = Find<Spinner>(Resource.Id.lineColor);
            var minX = Find<EditText>(Resource.Id.minX);

            // The next color with wrap-around, so it always differs from line; with 8 names, index
            // 7 gives 0.
            lineColor.SetSelection((line + 1) % colors.ColorNames.Length);
            minX.Text = "-3";
            Assert.Equal(-3, range.MinX);
            // On the Colors page, Default resets the color but leaves MinX at -3. Default acts
            // only on the page in view.
            Click(Resource.Id.cmdDefault);
            Assert.Equal(line, colors.LineColorIndex);
            Assert.Equal(line, lineColor.SelectedItemPosition);
            Assert.Equal(-3, range.MinX);

            // A swipe to the Ranges page.
            Find<ViewPager>(Resource.Id.viewpager).CurrentItem = 1;
            lineColor.SetSelection((line + 1) % colors.ColorNames.Length);
            Click(Resource.Id.cmdDefault);
            // On the Ranges page, Default puts MinX back to -10 and updates the text field too,
            // while the changed color stays.
            Assert.Equal(-10, range.MinX);
            Assert.Equal("-10", minX.Text);
            Assert.NotEqual(line, colors.LineColorIndex);

            // Colors are reset and Settings is closed, so this shared state does not leak into
            // later tests.
            colors.Default.Execute(null);
            Click(Resource.Id.ok);
        }

        [Fact]
        public void OpenIsEnabledAfterAChoiceAndOpensTheChosenGraph()
        {
            var mode = OnGame(g => g.Mode);
            var items = ViewModelLocator.SharedLocator.Open.StoreItems.ToList();
            // The first store item of a different mode is chosen, so opening it visibly changes
            // the game's mode.
            int index = items.FindIndex(i => i.Type != mode);
            Click(Resource.Id.cmdOpen);
            var open = Find<Button>(Resource.Id.open);
            // Open stays disabled until an item is chosen in the list.
            Assert.False(open.Enabled);

            Find<ListView>(Resource.Id.storeItems).PerformItemClick(null, index, index);
            Assert.True(open.Enabled);
            open.PerformClick();

            Assert.Null(Find<View>(Resource.Id.storeItems));
            Assert.Equal(items[index].Type, OnGame(g => g.Mode));
            var parser = new Parser();
            // Both sides are parsed and printed again, so only the expression is compared and not
            // how its text was spaced or written.
            Assert.Equal(parser.Parse(items[index].ExpressionF.Text).ToString(), parser.Parse(OnGame(g => g.Root.ToString())).ToString());
        }

        [Fact]
        public void ResultsListTheCrossings()
        {
            // x^2-1 crosses zero at -1 and 1, both inside the default range [-10, 10] that
            // lblRange shows.
            app.Plot(FunctionType.FuncFX, "x^2-1");
            Click(Resource.Id.cmdResults);

            var details = Find<ListView>(Resource.Id.details);
            // Each row is built through the adapter with the list as its parent, and its lblResult
            // text is read.
            var rows = Enumerable.Range(0, details.Adapter.Count)
                .Select(i => details.Adapter.GetView(i, null, details).FindViewById<TextView>(Resource.Id.lblResult).Text);
            Assert.Equal(new[] { "x₁≈-1", "x₂≈1" }, rows);
            Assert.Equal("x ∈ [-10, 10]", Find<TextView>(Resource.Id.lblRange).Text);
            Click(Resource.Id.ok);

            // Android makes the fragment again without arguments after a rotation.
            var restored = (ResultsFragment)Activator.CreateInstance(typeof(ResultsFragment));
            Assert.Equal(new[] { "x₁≈-1", "x₂≈1" }, restored.ViewModel.ItemsSource);
        }

        [Fact]
        public void FeedbackAndReviewStartMailAndStore()
        {
            Click(Resource.Id.cmdAbout);
            Click(Resource.Id.cmdFeedback);
            Click(Resource.Id.cmdReview);
            // The second click on About closes the fragment opened by the first.
            Click(Resource.Id.cmdAbout);

            var intents = shown.OfType<Intent>().ToList();
            // Only the mail and store intents are expected, in click order: feedback first, then
            // review.
            Assert.Equal(2, intents.Count);
            Assert.Equal(Intent.ActionSendto, intents[0].Action);
            Assert.StartsWith("mailto:", intents[0].Data.ToString());
            Assert.NotEmpty(intents[0].GetStringExtra(Intent.ExtraSubject));
            Assert.Equal(Intent.ActionView, intents[1].Action);
            Assert.StartsWith("market://details?id=", intents[1].Data.ToString());
        }

        /// <summary>
        /// Donate opens an AlertDialog, and the chosen button of that dialog is clicked. Single()
        /// requires exactly one dialog in shown, so callers clear the list between calls.
        /// </summary>
        private List<Intent> Donate(DialogButtonType button)
        {
            Click(Resource.Id.cmdAbout);
            Click(Resource.Id.cmdDonate);
            Click(Resource.Id.cmdAbout);
            shown.OfType<AlertDialog>().Single().GetButton((int)button).PerformClick();
            return shown.OfType<Intent>().ToList();
        }

        [Fact]
        public void DonateButtonsStartAPurchaseAnsweredUnpaid()
        {
            // Positive asks for the cappuccino product, Neutral for the coffee product, and
            // Negative starts no purchase.
            var purchase = Assert.Single(Donate(DialogButtonType.Positive));
            Assert.EndsWith(".cappuccino", purchase.GetStringExtra("productId"));
            shown.Clear();
            purchase = Assert.Single(Donate(DialogButtonType.Neutral));
            Assert.EndsWith(".coffee", purchase.GetStringExtra("productId"));
            shown.Clear();
            Assert.Empty(Donate(DialogButtonType.Negative));
        }

        [Fact]
        public void DonateWithoutBillingStartsNoPurchase()
        {
            // IsSupported is a static flag shared by the whole collection, so the finally block
            // restores it even if the assertion fails.
            CrossInAppBilling.IsSupported = false;
            try
            {
                Assert.Empty(Donate(DialogButtonType.Positive));
            }
            finally
            {
                CrossInAppBilling.IsSupported = true;
            }
        }

        [Fact]
        public void EveryFifthRequestShowsTheInterstitialFirst()
        {
            // About is opened and closed five times; in that time exactly one interstitial must be
            // shown.
            for (int i = 0; i < 5; i++)
            {
                Click(Resource.Id.cmdAbout);
                Assert.NotNull(Find<View>(Resource.Id.cmdDonate));
                Click(Resource.Id.cmdAbout);
            }
            Assert.Single(shown.OfType<InterstitialAd>());
        }

        [Fact]
        public void AnAdNotLoadedIsSkipped()
        {
            int runs = 0;
            // After Dispose, the shared manager has no loaded ad. Each of the five requests must
            // still run its callback, and nothing must be shown.
            AdManager.SharedManager.Dispose();
            for (int i = 0; i < 5; i++)
                AdManager.SharedManager.ShowInterstitial(() => runs++);
            // A new interstitial is created and requested after the loop; the empty list checks
            // that this request shows nothing either.
            AdManager.SharedManager.CreateAndRequestInterstitial();

            Assert.Equal(5, runs);
            Assert.Empty(shown);
        }

        [Fact]
        public void AnEditTextTakingFocusShowsTheKeyboard()
        {
            var messages = new List<string>();
            // Keyboard changes arrive as string messages on the default Messenger. The test
            // unregisters before asserting, so the handler does not outlive the test.
            Messenger.Default.Register<string>(this, messages.Add);
            Click(Resource.Id.cmdSettings);
            Find<EditText>(Resource.Id.minX).RequestFocus();
            Assert.True(app.Activity.IsKeyboardVisible);
            // The field leaves the window with Settings, and the keyboard goes.
            Click(Resource.Id.ok);
            Messenger.Default.Unregister(this);

            Assert.False(app.Activity.IsKeyboardVisible);
            // One message when the keyboard opens for minX and one when it goes with the Settings
            // fragment.
            Assert.Equal(new[] { "KeyboardChanged", "KeyboardChanged" }, messages);
        }
    }
}

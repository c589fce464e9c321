/*
 * Builds the overlay over the game. A spinner switches the game between f(x) and f(x,y) and
 * replots. Buttons put the settings, open, results or about fragment into the overlay frame after
 * the interstitial step. A keypad and a function list insert structures into the focused formula.
 * Show and Close keep track of the one fragment in the frame through the field shown. Every change
 * to the game goes through the game's Invoke, so it runs in the game's next Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Graph3D.Graphs;
using Graph3D.ViewModels;
using xFunc.Maths;
using xFunc.Maths.Expressions;
using xFunc.Maths.Extensions;

namespace Graph3D.Android.Fragments
{
    /// <summary>
    /// The overlay over the game: the graph type, the buttons that open the other fragments (one at a time, in
    /// the overlay frame) and the keypad that inserts structures into the focused text.
    /// </summary>
    public class MainFragment : Fragment
    {
        /// <summary>
        /// Spinner positions index this array: 0 is f(x), 1 is f(x,y).
        /// </summary>
        static readonly FunctionType[] Modes = { FunctionType.FuncFX, FunctionType.FuncFXY };

        /// <summary>
        /// The function list shows these names in this order, and a clicked row's position picks
        /// the same entry here. For example, row 3 inserts cot.
        /// </summary>
        static readonly (string Name, Action<TextExpression> Insert)[] Functions =
        {
            ("sin", t => t.InsertSin()), ("cos", t => t.InsertCos()), ("tan", t => t.InsertTan()),
            ("cot", t => t.InsertCot()), ("sec", t => t.InsertSec()), ("csc", t => t.InsertCsc()),
            ("arcsin", t => t.InsertASin()), ("arccos", t => t.InsertACos()), ("arctan", t => t.InsertATan()),
            ("arccot", t => t.InsertACot()), ("arcsec", t => t.InsertASec()), ("arccsc", t => t.InsertACsc()),
            ("sinh", t => t.InsertSinh()), ("cosh", t => t.InsertCosh()), ("tanh", t => t.InsertTanh()),
            ("coth", t => t.InsertCoth()), ("sech", t => t.InsertSech()), ("csch", t => t.InsertCsch()),
            ("arsinh", t => t.InsertASinh()), ("arcosh", t => t.InsertACosh()), ("artanh", t => t.InsertATanh()),
            ("arcoth", t => t.InsertACoth()), ("arsech", t => t.InsertASech()), ("arcsch", t => t.InsertASch()),
            ("exp", t => t.InsertExp()), ("ln", t => t.InsertLn()), ("lg", t => t.InsertLg()),
        };

        /// <summary>
        /// The three fragments are made once with this fragment and reused each time they are
        /// shown.
        /// </summary>
        readonly SettingsFragment settings = new SettingsFragment();
        readonly OpenFragment open = new OpenFragment();
        readonly AboutFragment about = new AboutFragment();
        /// <summary>
        /// The fragment now in the overlay frame, or null when none is. Show replaces it and Close
        /// removes it.
        /// </summary>
        Fragment shown;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Main, container, false);

            // graph type
            var mode = view.FindViewById<Spinner>(Resource.Id.mode);
            mode.Adapter = new ModeAdapter(Activity, Modes.Select(m => new SpinnerItem
            {
                Title = m == FunctionType.FuncFX ? "f(x)" : "f(x,y)",
                Description = new StoreItem { Type = m }.Description
            }).ToArray());
            // The spinner starts on the row whose place in Modes matches the game's current mode.
            mode.SetSelection(Array.IndexOf(Modes, Graph3DGame.Current.Mode));
            mode.ItemSelected += (s, e) =>
            {
                var game = Graph3DGame.Current;
                // The chosen type is read here, on the UI thread. Only the assignment and the
                // replot are queued to run in the game's Update.
                var type = Modes[e.Position];
                game.Invoke(() =>
                {
                    game.Mode = type;
                    game.Plot();
                });
            };

            // fragments
            settings.Hide += (s, e) => Close();
            open.Canceled += (s, e) => Close();
            open.Opened += (s, e) => Close();
            // Each fragment is shown from the callback passed to ShowInterstitial, not directly
            // from the click.
            view.FindViewById<Button>(Resource.Id.cmdSettings).Click += (s, e) => AdManager.SharedManager.ShowInterstitial(() => Show(settings));
            view.FindViewById<Button>(Resource.Id.cmdOpen).Click += (s, e) => AdManager.SharedManager.ShowInterstitial(() => Show(open));
            view.FindViewById<Button>(Resource.Id.cmdResults).Click += (s, e) =>
            {
                // Results are the zeros of a plotted, valid f(x); an f(x,y) surface or an empty formula has none.
                if (!(Graph3DGame.Current.Graph is Cart2DGraph) || !Graph3DGame.Current.IsValid)
                    return;
                AdManager.SharedManager.ShowInterstitial(() =>
                {
                    // A new results fragment and view model are made on each press, each with its
                    // own Hide handler. The three fragments above are reused instead.
                    var results = new ResultsFragment(new ResultsTableViewModel());
                    results.Hide += (a, b) => Close();
                    Show(results);
                });
            };
            // About has no button of its own to close it: its button here takes it away again.
            view.FindViewById<Button>(Resource.Id.cmdAbout).Click += (s, e) =>
            {
                if (shown == about)
                    Close();
                else
                    AdManager.SharedManager.ShowInterstitial(() => Show(about));
            };

            // keypad
            var keys = new Dictionary<int, Action<TextExpression>>
            {
                { Resource.Id.keyFraction, t => t.InsertDiv() },
                { Resource.Id.keyPower, t => t.InsertPow() },
                { Resource.Id.keyExponent, t => t.InsertExponent("2") },
                { Resource.Id.keyRoot, t => t.InsertRoot() },
                { Resource.Id.keySqrt, t => t.InsertSqrt() },
                { Resource.Id.keyLog, t => t.InsertLog() },
                { Resource.Id.keyAbs, t => t.InsertAbs() },
                { Resource.Id.keyFloor, t => t.InsertFloor() },
                { Resource.Id.keyCeil, t => t.InsertCeil() },
                { Resource.Id.keyRound, t => t.InsertRound() },
                { Resource.Id.keyMatrix, t => t.InsertMatrix(2, 2) },
                { Resource.Id.keyVector, t => t.InsertVector(2) },
                { Resource.Id.keyDeterminant, t => t.InsertDeterminant() },
                { Resource.Id.keyInverse, t => t.InsertInverse() },
                { Resource.Id.keyTranspose, t => t.InsertTranspose() },
                { Resource.Id.keySum, t => t.InsertSum(new Variable("k")) },
                { Resource.Id.keyProduct, t => t.InsertProduct(new Variable("k")) },
                { Resource.Id.keyIntegral, t => t.InsertIntegral(new Variable("x")) },
                { Resource.Id.keyDerivative, t => t.InsertDerivative(new Variable("x")) },
                { Resource.Id.keyNDerivative, t => t.InsertNDerivative(new Variable("x"), new Number(2)) },
                { Resource.Id.keyConditions, t => t.InsertMultiCondition() },
            };
            // Each keypad button passes its own entry's insertion to Insert.
            foreach (var key in keys)
            {
                var insert = key.Value;
                view.FindViewById<Button>(key.Key).Click += (s, e) => Insert(insert);
            }

            var functions = view.FindViewById<ListView>(Resource.Id.functions);
            functions.Adapter = new ArrayAdapter<string>(Activity, global::Android.Resource.Layout.SimpleListItem1, Functions.Select(f => f.Name).ToArray());
            functions.ItemClick += (s, e) => Insert(Functions[e.Position].Insert);

            return view;
        }

        /// <summary>
        /// The text belongs to the game: the structure goes in on the game's thread, where the cursor is.
        /// </summary>
        static void Insert(Action<TextExpression> insert)
        {
            Graph3DGame.Current.Invoke(() =>
            {
                // The focused expression is looked up when the queued action runs, not when the
                // key is pressed. If it is not a TextExpression, the key does nothing.
                if (InputExtensions.GetFocusedExpression() is TextExpression text)
                    insert(text);
            });
        }

        void Show(Fragment fragment)
        {
            // The old fragment is removed and the new one added in one transaction, so the frame
            // holds one fragment at a time.
            var transaction = ChildFragmentManager.BeginTransaction();
            if (shown != null)
                transaction.Remove(shown);
            transaction.Add(Resource.Id.overlay, fragment, null);
            transaction.Commit();
            shown = fragment;
        }

        void Close()
        {
            // Clearing shown lets the next Show add its fragment without removing anything first.
            ChildFragmentManager.BeginTransaction().Remove(shown).Commit();
            shown = null;
        }
    }
}

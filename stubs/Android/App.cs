// Stands in for Android.App (activities, fragments, dialogs) and MonoGame's AndroidGameActivity. A fragment
// transaction runs at once: the fragment's callbacks run and its view goes into its container.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public bool NoHistory { get; set; }

        public bool AlwaysRetainTaskState { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }

    public enum Result
    {
        Canceled = 0
    }

    public class Activity : Context
    {
        public Activity()
        {
            Window = new Window(this);
            FragmentManager = new FragmentManager(this, null);
        }

        public Window Window { get; }

        public FragmentManager FragmentManager { get; }

        public ActionBar ActionBar { get; } = new ActionBar();

        public string Title { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        /// <summary>
        /// The launcher's entry: the activity comes to the front and is created.
        /// </summary>
        public void PerformCreate(Bundle savedInstanceState)
        {
            Device.Activity = this;
            OnCreate(savedInstanceState);
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        /// <summary>
        /// The game's view is MonoGame's own window here, and the game gives no View: the content then stays empty.
        /// </summary>
        public void SetContentView(View view)
        {
            if (view != null)
                Window.Content.AddView(view);
            Window.Layout();
        }

        /// <summary>
        /// The layout params are ignored, unlike Android, which sizes the view by them; nothing is
        /// laid out here anyway.
        /// </summary>
        public void AddContentView(View view, ViewGroup.LayoutParams @params)
        {
            Window.Content.AddView(view);
            Window.Layout();
        }

        public View FindViewById(int id)
        {
            return Window.DecorView.FindViewById(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById<T>(id);
        }

        /// <summary>
        /// The started screen is left at once with no answer, as a user backing out of it would.
        /// </summary>
        public void StartActivityForResult(Intent intent, int requestCode)
        {
            StartActivity(intent);
            // OnActivityResult runs before this method returns, while Android calls it only later,
            // when this activity comes back to the front.
            OnActivityResult(requestCode, Result.Canceled, null);
        }
    }

    public class ActionBar
    {
        /// <summary>
        /// Nothing is drawn, so there is nothing to take off the screen.
        /// </summary>
        public void Hide()
        {
        }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class AlertDialog
    {
        readonly string title;
        readonly string message;
        readonly Dictionary<int, Button> buttons = new Dictionary<int, Button>();

        AlertDialog(string title, string message)
        {
            this.title = title;
            this.message = message;
        }

        public Button GetButton(int whichButton)
        {
            return buttons.TryGetValue(whichButton, out var button) ? button : null;
        }

        public void Show()
        {
            Device.Show(this);
        }

        public override string ToString()
        {
            return $"AlertDialog {{ {title}: {message} [{string.Join(", ", buttons.Values.Select(b => b.Text))}] }}";
        }

        public class Builder
        {
            readonly Context context;
            readonly List<(DialogButtonType Which, string Text, EventHandler<DialogClickEventArgs> Handler)> buttons =
                new List<(DialogButtonType, string, EventHandler<DialogClickEventArgs>)>();
            string title;
            string message;

            public Builder(Context context)
            {
                this.context = context;
            }

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((DialogButtonType.Positive, text, handler));
                return this;
            }

            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((DialogButtonType.Neutral, text, handler));
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                buttons.Add((DialogButtonType.Negative, text, handler));
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(title, message);
                foreach (var (which, text, handler) in buttons)
                {
                    var button = new Button(context) { Text = text };
                    // A click calls the handler but leaves the dialog as it was, while Android
                    // dismisses it; a null handler, which Android accepts, throws here on click.
                    button.Click += (s, e) => handler(dialog, new DialogClickEventArgs());
                    dialog.buttons[(int)which] = button;
                }
                return dialog;
            }
        }
    }

    public class Fragment : Java.Lang.Object
    {
        FragmentManager childFragmentManager;

        public Activity Activity { get; internal set; }

        public FragmentManager ChildFragmentManager => childFragmentManager ??= new FragmentManager(Activity, this);

        internal View View { get; set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return null;
        }

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }
    }

    public class FragmentManager
    {
        readonly Activity activity;
        readonly Fragment parent;

        internal FragmentManager(Activity activity, Fragment parent)
        {
            this.activity = activity;
            this.parent = parent;
        }

        public FragmentTransaction BeginTransaction()
        {
            return new FragmentTransaction(this);
        }

        internal View Root => parent == null ? activity.Window.DecorView : parent.View;

        internal void Attach(ViewGroup container, Fragment fragment)
        {
            fragment.Activity = activity;
            fragment.OnCreate(null);
            // Android adds nothing when OnCreateView gives null, as for a fragment with no UI;
            // here null goes into the container as a child.
            fragment.View = fragment.OnCreateView(LayoutInflater.From(activity), container, null);
            container.AddView(fragment.View);
            fragment.OnActivityCreated(null);
        }

        internal void Layout()
        {
            activity.Window.Layout();
        }
    }

    public class FragmentTransaction
    {
        readonly FragmentManager manager;
        readonly List<Action> operations = new List<Action>();

        internal FragmentTransaction(FragmentManager manager)
        {
            this.manager = manager;
        }

        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag)
        {
            operations.Add(() =>
            {
                var container = manager.Root.FindViewById(containerViewId) as ViewGroup
                    ?? throw new ArgumentException($"No view found for id 0x{containerViewId:x} for fragment {fragment.GetType().Name}");
                manager.Attach(container, fragment);
            });
            return this;
        }

        /// <summary>
        /// A pager adds its pages into itself.
        /// </summary>
        internal FragmentTransaction Add(ViewGroup container, Fragment fragment)
        {
            operations.Add(() => manager.Attach(container, fragment));
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            // Only the view is taken out: none of the fragment's teardown callbacks run, unlike
            // Android, which destroys a removed fragment not kept on the back stack.
            operations.Add(() => fragment.View.Parent.RemoveView(fragment.View));
            return this;
        }

        /// <summary>
        /// Runs at once; no back stack, so the answer is negative.
        /// </summary>
        public int Commit()
        {
            // Android's commit only schedules the operations for the main thread; here they run in
            // order now, so the fragments' views are in place when Commit returns.
            foreach (var operation in operations)
                operation();
            manager.Layout();
            return -1;
        }
    }
}

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// MonoGame's Android activity base; the game here runs in MonoGame's own desktop window.
    /// </summary>
    public class AndroidGameActivity : Android.App.Activity
    {
    }
}

// Stands in for Android.Views: views as plain objects (nothing is laid out or drawn: each view covers the
// display), the window with its soft keyboard, and LayoutInflater building views from the app's layout XML.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
    public class View
    {
        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        public Context Context { get; }

        public int Id { get; set; } = -1;

        public bool Enabled { get; set; } = true;

        public Resources Resources => Context.Resources;

        public int Bottom => Resources.DisplayMetrics.HeightPixels;

        public ViewTreeObserver ViewTreeObserver => Window.ViewTreeObserver;

        internal ViewGroup Parent { get; set; }

        internal View Root => Parent?.Root ?? this;

        Window Window => ((Activity)Context).Window;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        public bool RequestFocus()
        {
            Window.Focus(this);
            return true;
        }

        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Bottom = Window.VisibleBottom;
        }

        public View FindViewById(int id)
        {
            return FindView(id);
        }

        public T FindViewById<T>(int id) where T : View
        {
            return (T)FindView(id);
        }

        internal virtual View FindView(int id)
        {
            return Id == id ? this : null;
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public void AddView(View child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public void RemoveView(View view)
        {
            children.Remove(view);
            view.Parent = null;
        }

        internal override View FindView(int id)
        {
            return base.FindView(id) ?? children.Select(c => c.FindView(id)).FirstOrDefault(v => v != null);
        }

        public class LayoutParams
        {
            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class ViewTreeObserver
    {
        public event EventHandler GlobalLayout;

        internal void DispatchOnGlobalLayout()
        {
            GlobalLayout?.Invoke(this, EventArgs.Empty);
        }
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 3,
        AdjustPan = 32
    }

    /// <summary>
    /// The activity's window: the decor view holding the content frame, the focused view and the soft keyboard,
    /// which shows while an EditText has the focus and covers the lower part of the display.
    /// </summary>
    public class Window
    {
        readonly ViewGroup decorView;
        View focused;

        internal Window(Activity activity)
        {
            decorView = new FrameLayout(activity);
            Content = new FrameLayout(activity) { Id = global::Android.Resource.Id.Content };
            decorView.AddView(Content);
        }

        public View DecorView => decorView;

        internal ViewGroup Content { get; }

        internal ViewTreeObserver ViewTreeObserver { get; } = new ViewTreeObserver();

        internal int VisibleBottom
        {
            get
            {
                int height = Device.Display.HeightPixels;
                return focused is EditText ? height - height * 2 / 5 : height;
            }
        }

        /// <summary>
        /// The mode only tells when the keyboard shows on its own; here it shows only for an EditText taking focus.
        /// </summary>
        public void SetSoftInputMode(SoftInput mode)
        {
        }

        internal void Focus(View view)
        {
            focused = view;
            Layout();
        }

        /// <summary>
        /// A layout pass after the content changed: a focused view taken out of the window loses the focus (and
        /// the keyboard goes), then GlobalLayout is raised.
        /// </summary>
        internal void Layout()
        {
            if (focused != null && focused.Root != decorView)
                focused = null;
            ViewTreeObserver.DispatchOnGlobalLayout();
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML: each element becomes the view class of its name, @+id/name becomes
    /// Resource.Id.name, android:text is kept.
    /// </summary>
    public class LayoutInflater
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            return Inflate(resource, root, root != null);
        }

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Create(XElement.Load(AppResources.File("layout", resource, ".xml")));
            if (!attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        View Create(XElement element)
        {
            var name = element.Name.LocalName;
            // android.support.v4.view.ViewPager -> Android.Support.V4.View.ViewPager; Button -> Android.Widget.Button
            var names = name.Contains('.')
                ? new[] { string.Join(".", name.Split('.').Select(p => char.ToUpperInvariant(p[0]) + p.Substring(1))) }
                : new[] { "Android.Widget." + name, "Android.Views." + name };
            var type = names.Select(n => typeof(View).Assembly.GetType(n)).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException($"Binary XML: Error inflating class {name}");
            var view = (View)Activator.CreateInstance(type, context);

            var id = (string)element.Attribute(AndroidNs + "id");
            if (id != null)
                view.Id = AppResources.Id(id.Substring(id.IndexOf('/') + 1));
            var text = (string)element.Attribute(AndroidNs + "text");
            if (text != null)
                ((TextView)view).Text = text;

            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(child));
            return view;
        }
    }
}

// Stands in for the support libraries' TabLayout (Android.Support.Design.Widget), ViewPager and PagerAdapter
// (Android.Support.V4.View) and FragmentPagerAdapter (Android.Support.V13.App). A pager makes all its pages
// through its adapter when it gets one.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Views;

namespace Android.Support.Design.Widget
{
    public class TabLayout : ViewGroup
    {
        public const int GravityFill = 0;

        readonly List<Tab> tabs = new List<Tab>();

        public TabLayout(Context context) : base(context)
        {
        }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public int TabGravity { get; set; }

        public int TabCount => tabs.Count;

        public int SelectedTabPosition { get; private set; } = -1;

        public Tab NewTab()
        {
            return new Tab();
        }

        /// <summary>
        /// The first tab added is selected.
        /// </summary>
        public void AddTab(Tab tab)
        {
            tab.Position = tabs.Count;
            tabs.Add(tab);
            if (SelectedTabPosition < 0)
                Select(tab);
        }

        void Select(Tab tab)
        {
            if (tab.Position == SelectedTabPosition)
                return;
            SelectedTabPosition = tab.Position;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        public class Tab
        {
            public int Position { get; internal set; }

            /// <summary>
            /// Nothing is drawn: the text and icon are not shown anywhere.
            /// </summary>
            public Tab SetText(string text)
            {
                return this;
            }

            public Tab SetIcon(Drawable icon)
            {
                return this;
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }

        /// <summary>
        /// Selects the tab of the page the pager moved to.
        /// </summary>
        public class TabLayoutOnPageChangeListener : ViewPager.IOnPageChangeListener
        {
            readonly TabLayout tabLayout;

            public TabLayoutOnPageChangeListener(TabLayout tabLayout)
            {
                this.tabLayout = tabLayout;
            }

            public void OnPageSelected(int position)
            {
                tabLayout.Select(tabLayout.tabs[position]);
            }
        }
    }
}

namespace Android.Support.V4.View
{
    public class ViewPager : ViewGroup
    {
        readonly List<IOnPageChangeListener> listeners = new List<IOnPageChangeListener>();
        PagerAdapter adapter;
        int currentItem;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get { return adapter; }
            set
            {
                adapter = value;
                // Every page is made at once, while Android's ViewPager makes only the current
                // page and its neighbours; a null adapter, which Android accepts, throws here.
                for (int i = 0; i < adapter.Count; i++)
                    adapter.InstantiateItem(this, i);
            }
        }

        /// <summary>
        /// The page in view; a swipe sets it.
        /// </summary>
        public int CurrentItem
        {
            get { return currentItem; }
            set
            {
                // Android clamps the item to the adapter's pages; here any value is taken and
                // passed on, so a TabLayoutOnPageChangeListener given a position past its tabs
                // throws.
                if (value == currentItem)
                    return;
                currentItem = value;
                foreach (var listener in listeners)
                    listener.OnPageSelected(value);
            }
        }

        public void AddOnPageChangeListener(IOnPageChangeListener listener)
        {
            listeners.Add(listener);
        }

        public interface IOnPageChangeListener
        {
            void OnPageSelected(int position);
        }
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract Java.Lang.Object InstantiateItem(ViewGroup container, int position);
    }
}

namespace Android.Support.V13.App
{
    public abstract class FragmentPagerAdapter : PagerAdapter
    {
        readonly FragmentManager fragmentManager;

        protected FragmentPagerAdapter(FragmentManager fm)
        {
            fragmentManager = fm;
        }

        public abstract Fragment GetItem(int position);

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var fragment = GetItem(position);
            fragmentManager.BeginTransaction().Add(container, fragment).Commit();
            return fragment;
        }
    }
}

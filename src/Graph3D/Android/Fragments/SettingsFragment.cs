/*
 * Builds the settings screen with Colors and Ranges tabs over a view pager, plus Done and Default
 * buttons. Tabs and pages are kept in step both ways: the page-change listener moves the tab, and
 * TabSelected moves the page. Default resets only the view model behind the selected tab, and Done
 * raises Hide.
 */
using Android.App;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Graph3D.Android.Adapters;
using Graph3D.ViewModels;
using System;

namespace Graph3D.Android.Fragments
{
    public class SettingsFragment : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Settings, container, false);

            // find tabs
            var tabLayout = view.FindViewById(Resource.Id.tabs) as TabLayout;
            TabLayout.Tab tab;
            // Fill gravity spreads the two tabs across the full width.
            tabLayout.TabGravity = TabLayout.GravityFill;

            tab = tabLayout.NewTab();
            tab.SetText("Colors");
            tab.SetIcon(Activity.Resources.GetDrawable(Resource.Drawable.ic_action_color));
            tabLayout.AddTab(tab);

            tab = tabLayout.NewTab();
            tab.SetText("Ranges");
            tab.SetIcon(Activity.Resources.GetDrawable(Resource.Drawable.ic_action_range));
            tabLayout.AddTab(tab);

            var viewPager = view.FindViewById(Resource.Id.viewpager) as ViewPager;
            // The pager gets the tab count, here two, so its pages line up with the tabs added
            // above.
            viewPager.Adapter = new SettingsPagerAdapter(ChildFragmentManager, tabLayout.TabCount);
            viewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(tabLayout));
            tabLayout.TabSelected += (s, e) =>
            {
                viewPager.CurrentItem = e.Tab.Position;
            };

            // done
            var cmdDone = view.FindViewById<Button>(Resource.Id.ok);
            cmdDone.Click += (a, b) =>
            {
                Hide?.Invoke(this, EventArgs.Empty);
            };

            // default
            var cmdDefault = view.FindViewById<Button>(Resource.Id.cmdDefault);
            cmdDefault.Click += (a, b) => 
            {
                // Position 0 resets colors and position 1 resets ranges; any other position does
                // nothing.
                if (tabLayout.SelectedTabPosition == 0)
                    ViewModelLocator.SharedLocator.Colors.Default.Execute(null);
                else if (tabLayout.SelectedTabPosition == 1)
                    ViewModelLocator.SharedLocator.Range.Default.Execute(null); 
            };

            return view;
        }

        public event EventHandler Hide;
    }
}

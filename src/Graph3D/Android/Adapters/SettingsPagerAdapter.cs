/*
 * Hands the settings pager a new fragment for each page it asks for: Colors at position 0 and
 * Ranges at every other position. The number of pages is the count the caller passes in.
 */
using Android.App;
using Android.Support.V13.App;
using Graph3D.Android.Fragments;

namespace Graph3D.Android.Adapters
{
    /// <summary>
    /// The settings pages in tab order: 0 Colors, 1 Ranges.
    /// </summary>
    public class SettingsPagerAdapter : FragmentPagerAdapter
    {
        readonly int count;

        public SettingsPagerAdapter(FragmentManager fragmentManager, int count) : base(fragmentManager)
        {
            this.count = count;
        }

        public override int Count => count;

        public override Fragment GetItem(int position)
        {
            if (position == 0)
                return new ColorsFragment();
            return new RangesFragment();
        }
    }
}

/*
 * Supplies spinner rows from an array of SpinnerItem values. The first item is laid out as a
 * title-only header row, and every other item shows a title and a description.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace Graph3D.Android
{
    class ModeAdapter : BaseAdapter
    {
        LayoutInflater layoutInflator;

        public ModeAdapter(Context ctx, SpinnerItem[] items)
        {
            Items = items;
            Context = ctx;

            layoutInflator = LayoutInflater.From(ctx);
        }

        public override int Count => Items.Count();

        public SpinnerItem[] Items { get; private set; }
        public Context Context { get; private set; }

        /// <summary>
        /// Items can be returned as Java.Lang.Object because SpinnerItem derives from it.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            return Items[position];
        }

        public override long GetItemId(int position)
        {
            // The position doubles as the row id, so ids stay stable only while the array stays
            // the same.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View row;

            // Position 0 uses a separate root layout, which has no description field to fill.
            if (position == 0)
            {
                row = layoutInflator.Inflate(Resource.Layout.SelectorItemRoot, null);
                var item = Items[0];
                row.FindViewById<TextView>(Resource.Id.lblTitle).Text = item.Title;
            }
            else
            {
                row = layoutInflator.Inflate(Resource.Layout.SelectorItem, null);
                var item = Items[position];
                row.FindViewById<TextView>(Resource.Id.lblTitle).Text = item.Title;
                row.FindViewById<TextView>(Resource.Id.lblDescription).Text = item.Description;

            }

            return row;
        }
    }

    public class SpinnerItem : Java.Lang.Object
    {
        public string Title { get; set; }

        public string Description { get; set; }
    }
}

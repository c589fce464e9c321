/*
 * Shows each string of a list as one ResultItem row, reusing a recycled row when the list view
 * offers one and setting its only label to the string at that position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Graph3D.Android.Adapters
{
    /// <summary>
    /// A row per result line.
    /// </summary>
    public class ResultsAdapter : BaseAdapter
    {
        readonly LayoutInflater inflater;
        readonly List<string> items;

        /// <summary>
        /// The activity argument is not stored. The list is kept by reference, so Count and GetView
        /// read its contents at the time of the call.
        /// </summary>
        public ResultsAdapter(Activity activity, LayoutInflater inflater, List<string> items)
        {
            this.inflater = inflater;
            this.items = items;
        }

        public override int Count => items.Count;

        public override object GetItem(int position)
        {
            return items[position];
        }

        public override long GetItemId(int position)
        {
            // The position is the id. Ids therefore follow the list's order, not the strings.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var row = convertView ?? inflater.Inflate(Resource.Layout.ResultItem, parent, false);
            row.FindViewById<TextView>(Resource.Id.lblResult).Text = items[position];
            return row;
        }
    }
}

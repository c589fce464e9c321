/*
 * Feeds a list view one row per StoreItem, inflating the DocumentItem layout only when the list
 * view offers no recycled row, then filling the title and description labels from the item at that
 * position.
 */
using System.Collections.Generic;
using Android.App;
using Android.Views;
using Android.Widget;

namespace Graph3D.Android.Adapters
{
    /// <summary>
    /// A row per stored graph: its name and its description.
    /// </summary>
    public class DocumentsAdapter : BaseAdapter
    {
        readonly LayoutInflater inflater;
        readonly List<StoreItem> items;

        /// <summary>
        /// The activity argument is not stored. The list is kept by reference, so the adapter reads
        /// whatever the caller's list holds when asked.
        /// </summary>
        public DocumentsAdapter(Activity activity, LayoutInflater inflater, List<StoreItem> items)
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
            // The position is the id, so an id stays tied to an item only while the list keeps its
            // order.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row already has both labels, so only their text is overwritten.
            var row = convertView ?? inflater.Inflate(Resource.Layout.DocumentItem, parent, false);
            row.FindViewById<TextView>(Resource.Id.lblTitle).Text = items[position].Name;
            row.FindViewById<TextView>(Resource.Id.lblDescription).Text = items[position].Description;
            return row;
        }
    }
}

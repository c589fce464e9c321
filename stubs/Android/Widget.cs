// Stands in for Android.Widget: text views, buttons, layouts, lists and spinners with their adapters. A list
// makes no rows of its own (nothing is drawn); the user's choices come through PerformItemClick and SetSelection.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        string text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler TextChanged;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context)
        {
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public BaseAdapter Adapter { get; set; }

        public int SelectedItemPosition { get; private set; }

        /// <summary>
        /// The view and id arguments are ignored: the event arguments carry only the position,
        /// whereas Android's ItemClickEventArgs also give the parent, the clicked view and the id.
        /// </summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            return ItemClick != null;
        }

        /// <summary>
        /// Only a change of the selection is reported.
        /// </summary>
        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public abstract object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);
    }

    /// <summary>
    /// A row per item, each a TextView showing the item, as the platform's one-text row layouts do.
    /// </summary>
    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly IList<T> objects;

        /// <summary>
        /// textViewResourceId is ignored in this stub; Android's ArrayAdapter inflates that layout
        /// for each row.
        /// </summary>
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects)
        {
            this.context = context;
            this.objects = objects;
        }

        public override int Count => objects.Count;

        public override object GetItem(int position)
        {
            return objects[position];
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        /// <summary>
        /// convertView is never reused in this stub and a new TextView is made on every call,
        /// unlike Android's ArrayAdapter, which binds the item into a given convertView.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            return new TextView(context) { Text = objects[position].ToString() };
        }
    }
}

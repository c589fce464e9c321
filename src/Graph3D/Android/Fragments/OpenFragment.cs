/*
 * Shows the stored documents from the shared Open view model in a list. It raises Opened or
 * Canceled when the user picks a document or backs out. The view is built once and cached, so its
 * event handlers are attached only on the first OnCreateView.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Graph3D.Android.Adapters;
using Graph3D.ViewModels;

namespace Graph3D.Android.Fragments
{
    public class OpenFragment : Fragment
    {
        ListView listView;
        View rootView;

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (rootView != null)
            {
                return rootView;
            }

            var vm = ViewModelLocator.SharedLocator.Open;
            // Rebuilds the adapter whenever StoreItems changes, so the list follows the view model
            // without a manual refresh.
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(vm.StoreItems))
                {
                    listView.Adapter = new DocumentsAdapter(this.Activity, inflater, vm.StoreItems.ToList());
                }
            };


            var view = inflater.Inflate(Resource.Layout.Open, container, false);

            var cmdCancel = view.FindViewById<Button>(Resource.Id.cancel);
            cmdCancel.Click += (a, b) =>
            {
                Canceled?.Invoke(this, EventArgs.Empty);
            };

            var cmdOpen = view.FindViewById<Button>(Resource.Id.open);
            // Stays disabled until an item is clicked, so Open can't run before a selection.
            cmdOpen.Enabled = false;
            cmdOpen.Click += (a, b) =>
            {
                vm.Open?.Execute(null);
                Opened?.Invoke(this, EventArgs.Empty);
            };

            listView = view.FindViewById<ListView>(Resource.Id.storeItems);
            listView.ItemClick += (s, e) =>
            {
                // Sets the button state and SelectedIndex from the same position, so they stay in
                // agreement.
                cmdOpen.Enabled = e.Position >= 0;
                vm.SelectedIndex = e.Position < 0 ? null : (int?)e.Position;
            };

            listView.Adapter = new DocumentsAdapter(this.Activity, inflater, vm.StoreItems.ToList());

            rootView = view;

            return view;
        }

        public event EventHandler Canceled;

        public event EventHandler Opened;
    }
}

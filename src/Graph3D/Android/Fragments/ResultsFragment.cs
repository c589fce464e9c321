using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Graph3D.Android.Adapters;
using Graph3D.ViewModels;

namespace Graph3D.Android.Fragments
{
    public class ResultsFragment : Fragment
    {
        /// <summary>
        /// Android creates the fragment again with this one after a rotation or a restore; the results
        /// are then worked out again for the graph on screen.
        /// </summary>
        public ResultsFragment()
            : this(new ResultsTableViewModel())
        {
        }

        public ResultsFragment(ResultsTableViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public ResultsTableViewModel ViewModel { get; private set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Results, container, false);
            var lblRange = view.FindViewById<TextView>(Resource.Id.lblRange);
            lblRange.Text = ViewModel.RangeText ?? string.Empty;

            // details
            var detailsListView = view.FindViewById<ListView>(Resource.Id.details);
            // ItemsSource is copied into a list here, so later changes do not reach the list until
            // the view is created again.
            detailsListView.Adapter = new ResultsAdapter(this.Activity, inflater, ViewModel.ItemsSource.ToList());

            // done
            var cmdDone = view.FindViewById<Button>(Resource.Id.ok);
            cmdDone.Click += (s, e) =>
            {
                // The fragment does not remove itself; whoever listens to Hide must take it away.
                Hide?.Invoke(this, EventArgs.Empty);
            };

            return view;
        }

        public event EventHandler Hide;
    }
}

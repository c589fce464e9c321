/*
 * Inflates the Colors page and ties three spinners to the shared colours view model. Each spinner
 * lists the palette's names and keeps its selection and one index property in step in both
 * directions.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Graph3D.ViewModels;

namespace Graph3D.Android.Fragments
{
    /// <summary>
    /// The Colors page of the settings: the f(x) line and the low and high colours of the f(x,y) surface, each
    /// chosen from the palette.
    /// </summary>
    public class ColorsFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Colors, container, false);
            var vm = ViewModelLocator.SharedLocator.Colors;

            Bind(view.FindViewById<Spinner>(Resource.Id.lineColor), vm, nameof(vm.LineColorIndex), () => vm.LineColorIndex, i => vm.LineColorIndex = i);
            Bind(view.FindViewById<Spinner>(Resource.Id.lowColor), vm, nameof(vm.LowColorIndex), () => vm.LowColorIndex, i => vm.LowColorIndex = i);
            Bind(view.FindViewById<Spinner>(Resource.Id.highColor), vm, nameof(vm.HighColorIndex), () => vm.HighColorIndex, i => vm.HighColorIndex = i);

            return view;
        }

        /// <summary>
        /// The spinner's position is the palette index. Choosing a row writes e.Position through
        /// set. A PropertyChanged naming this property moves the selection back to get(), and
        /// changes to any other property leave this spinner alone.
        /// </summary>
        void Bind(Spinner spinner, ColorsViewModel vm, string property, Func<int> get, Action<int> set)
        {
            spinner.Adapter = new ArrayAdapter<string>(Activity, global::Android.Resource.Layout.SimpleSpinnerItem, vm.ColorNames);
            // The spinner starts on the view model's current index, so that index must be a valid
            // position in ColorNames.
            spinner.SetSelection(get());
            spinner.ItemSelected += (s, e) => set(e.Position);
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == property)
                    spinner.SetSelection(get());
            };
        }
    }
}

using System;
using System.Globalization;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Graph3D.ViewModels;

namespace Graph3D.Android.Fragments
{
    /// <summary>
    /// The Ranges page of the settings: the bounds of x, y and z, one field each.
    /// </summary>
    public class RangesFragment : Fragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.Ranges, container, false);
            var vm = ViewModelLocator.SharedLocator.Range;

            Bind(view.FindViewById<EditText>(Resource.Id.minX), vm, nameof(vm.MinX), () => vm.MinX, v => vm.MinX = v);
            Bind(view.FindViewById<EditText>(Resource.Id.maxX), vm, nameof(vm.MaxX), () => vm.MaxX, v => vm.MaxX = v);
            Bind(view.FindViewById<EditText>(Resource.Id.minY), vm, nameof(vm.MinY), () => vm.MinY, v => vm.MinY = v);
            Bind(view.FindViewById<EditText>(Resource.Id.maxY), vm, nameof(vm.MaxY), () => vm.MaxY, v => vm.MaxY = v);
            Bind(view.FindViewById<EditText>(Resource.Id.minZ), vm, nameof(vm.MinZ), () => vm.MinZ, v => vm.MinZ = v);
            Bind(view.FindViewById<EditText>(Resource.Id.maxZ), vm, nameof(vm.MaxZ), () => vm.MaxZ, v => vm.MaxZ = v);

            return view;
        }

        /// <summary>
        /// A number typed is given to the view model; the field shows the view model's value back when it
        /// changes or refuses a value.
        /// </summary>
        void Bind(EditText edit, RangeViewModel vm, string property, Func<double> get, Action<double> set)
        {
            edit.Text = get().ToString(CultureInfo.InvariantCulture);
            edit.TextChanged += (s, e) =>
            {
                if (double.TryParse(edit.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    set(value);
            };
            vm.PropertyChanged += (s, e) =>
            {
                var text = get().ToString(CultureInfo.InvariantCulture);
                if (e.PropertyName == property && edit.Text != text)
                    edit.Text = text;
            };
        }
    }
}

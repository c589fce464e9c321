/*
 * Starts the app as a game activity. It forces landscape on tablets, registers the feedback
 * service, tracks the soft keyboard, prepares ads and then runs the 3D graph game. Once the game
 * reports Initialized, a full-screen FrameLayout is laid over the game view and MainFragment is
 * added to it. Activity results are forwarded to the in-app billing plugin so that purchases
 * started elsewhere can complete.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Ads;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using GalaSoft.MvvmLight.Messaging;
using Graph3D.Android.Adapters;
using Graph3D.Android.Fragments;
using Graph3D.Interfaces;
using Graph3D.ViewModels;
using Microsoft.Xna.Framework;
using static Android.Views.ViewTreeObserver;
using Plugin.InAppBilling;


namespace Graph3D.Android
{
    [Activity
        (Label = "Visual Math 4D Lite"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@style/MyTheme.Splash"
        , NoHistory = false
        , AlwaysRetainTaskState = false
        , ScreenOrientation = ScreenOrientation.SensorPortrait
        , WindowSoftInputMode = global::Android.Views.SoftInput.AdjustPan
        , LaunchMode = LaunchMode.SingleInstance
        )]
    public class MainActivity : AndroidGameActivity
    {
        bool isKeyboardVisible;
        /// <summary>
        /// Sends a KeyboardChanged message through the default messenger only when the value
        /// actually changes, so repeated layout passes don't flood listeners.
        /// </summary>
        public bool IsKeyboardVisible
        {
            get { return isKeyboardVisible; }
            set
            {
                if (isKeyboardVisible != value)
                {
                    isKeyboardVisible = value;
                    Messenger.Default.Send("KeyboardChanged");
                }
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Activity
            base.OnCreate(savedInstanceState);
            // On a tablet whose requested orientation isn't yet landscape, landscape is requested
            // and the rest of setup is skipped for this call. Full setup runs only in a call where
            // landscape is already requested.
            if (DeviceHelper.IsTablet(this) && this.RequestedOrientation != ScreenOrientation.Landscape)
            {
                DeviceHelper.RequestLandscape(this);
                return;
            }

            // register the feedback handler
            if (!GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.IsRegistered<IFeedbackService>())
                GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<IFeedbackService>(() => new Services.FeedbackService());

            // Override the Soft Input setting, to keep the keyboard hidden.
            Window.SetSoftInputMode(global::Android.Views.SoftInput.StateAlwaysHidden);
            var rootView = Window.DecorView.FindViewById(global::Android.Resource.Id.Content);
            if (rootView != null)
            {
                rootView.ViewTreeObserver.GlobalLayout += (s,e) =>
                {
                    Rect r = new Rect();
                    Window.DecorView.GetWindowVisibleDisplayFrame(r);
                    int tolerance = 100;
                    DisplayMetrics metrics = rootView.Resources.DisplayMetrics;
                    // Compares the content view's bottom with the visible frame's bottom. With
                    // density 3 the threshold is 300 pixels, so a 900-pixel keyboard gives a delta
                    // of 900 and marks the keyboard visible.
                    int delta = rootView.Bottom - r.Bottom;
                    // If difference is greater then tolerance the keyboard must be visible
                    IsKeyboardVisible = delta > (tolerance * metrics.Density);
                };
            }

            if (AdManager.SharedManager.IsEnabled)
            {
                // Initialize stores the context that CreateAndRequestInterstitial needs, so it
                // must come first.
                AdManager.SharedManager.Initialize(this);
                AdManager.SharedManager.CreateAndRequestInterstitial();
            }

            // Create the game view
            var graph3dGame = new Graph3DGame();
            graph3dGame.IsPhone = !DeviceHelper.IsTablet(this);
            graph3dGame.Initialized += (_, __) =>
            {
                Title = string.Empty;
                ActionBar?.Hide();

                // The id 1001 lets the fragment transaction below find this container.
                var view = new FrameLayout(this) { Id = 1001 };
                AddContentView(view, new ViewGroup.LayoutParams(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.HeightPixels));

                var tag = "xyz";
                var ft = this.FragmentManager.BeginTransaction();
                var mainFragment = new Graph3D.Android.Fragments.MainFragment();
                ft.Add(1001, mainFragment, tag);
                ft.Commit();
            };
            // The game exposes its Android view as a service; it is set as the content before Run
            // is called.
            var contentView = (View)graph3dGame.Services.GetService(typeof(View));
            this.SetContentView(contentView);
			graph3dGame.Run();
		}

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            InAppBillingImplementation.HandleActivityResult(requestCode, resultCode, data);
        }
    }
}

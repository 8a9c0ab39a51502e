/*
 * Fragment for one receipt page in the pager. A receipt with a positive TravelID shows a travel
 * detail view straight away. Any other receipt is loaded asynchronously behind a loading
 * indicator, and the result becomes either a zoomable image loaded through Glide or a Google map
 * of a route. The map view exists only after the route callback, so every lifecycle override
 * forwards to it through a null-conditional call.
 */
using System;
using System.IO;

using Android.OS;
using Android.Views;
using Android.Animation;
using Android.Views.Animations;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Content;

using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;

using SharedCode;
using SharedCode.Entity;

using Path = System.IO.Path;

using Xamarin.Essentials;
using Android.Database;
using ObviLin.Droid.Controls;
using Bumptech.Glide.Request.Target;
using Bumptech.Glide.Load.Engine;
using Bumptech.Glide.Request;
using Bumptech.Glide.Load;
using Bumptech.Glide.Request.Transition;

namespace ObviLin.Droid.Activities
{
    internal class ReceiptDetailPagerFragment : Fragment
    {
        public ReceiptEntity receipt = null;
        Action ShowInfoView;
        /// <summary>
        /// Created only when a route is loaded; null for image and travel pages.
        /// </summary>
        MapViewGoogle mapView;
        public ReceiptDetailPagerFragment(ReceiptEntity receipt, Action ShowInfoView)
        {
            this.receipt = receipt;
            this.ShowInfoView = ShowInfoView;
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            RelativeLayout root = new RelativeLayout(Context)
            {
                LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent)
            };

            if (receipt.TravelID != null && receipt.TravelID > 0)
            {
                var detail = new TravelDetailView(Context, receipt.TravelID.Value)
                {
                    LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent),
                };
                root.AddView(detail);
            }
            else
            root.Post(() =>
            {
                var loading = new Loading(Context);
                root.AddView(loading);
                loading.Show();
                Image.FromUrl(receipt, Image.Scale.Orginal, (img, route, changed) =>
                {
                    // The callback can arrive after the fragment has been detached, in which case
                    // Context is null and nothing is added.
                    if (Context == null)
                    {
                        return;
                    }
                    if (img != null)
                    {
                        // root is passed as the parent whose size decides the image's fitted and
                        // maximum zoom.
                        var v = new DoubleTappingImageView(Context, root)
                        {
                            LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent)
                        };
                        (v.LayoutParameters as RelativeLayout.LayoutParams).AddRule(LayoutRules.CenterInParent);

                        root.AddView(v);
                        var request = new RequestOptions()
                            .CenterInside();
                        // The image view is both the listener and the target, so its
                        // OnResourceReady sets the zoom limits before it displays the bitmap.
                        Glide.With(MainApplication.CurrenyActivity).Load(img).Apply(request).Listener(v).Into(v);
                    }
                    else if (route != null)
                    {
                        // The loaded route is cached on the receipt only if the receipt is saved.
                        if (!receipt.UnSaved)
                        {
                            receipt.route = route;
                        }

                        mapView = new MapViewGoogle(Context, GoogleMapHelper.NewOptions(route, root.Width, root.Height, false))
                        {
                            LayoutParameters = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.MatchParent)
                        };
                        root.AddView(mapView);
                        // The map view's lifecycle is started by hand here because it is created
                        // after the fragment's own OnCreate and OnResume have already run.
                        mapView.OnCreate(savedInstanceState);
                        mapView.ShowRoute(route, null);
                        mapView.OnResume();
                        // The info view callback runs only for route receipts, not for images.
                        ShowInfoView?.Invoke();
                    }
                    // The indicator is removed whether an image, a route or neither came back.
                    loading.Hide();
                    root.RemoveView(loading);

                }, () =>
                {
                    // Failure callback: the indicator is removed and the page stays empty.
                    loading.Hide();
                    root.RemoveView(loading);
                });
            });
            return root;
        }

        public override void OnStart()
        {
            base.OnStart();
            mapView?.OnStart();
        }
        public override void OnResume()
        {
            base.OnResume();
            mapView?.OnResume();
        }
        public override void OnPause()
        {
            base.OnPause();
            mapView?.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
            mapView?.OnStop();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            mapView?.OnDestroy();
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            mapView?.OnSaveInstanceState(outState);
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            mapView?.OnLowMemory();
        }
    }
}

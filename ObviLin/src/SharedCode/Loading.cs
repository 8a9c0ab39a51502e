/*
 * A full-size FrameLayout overlay with a centered ProgressBar that stays hidden until Show is
 * called. The Activity constructor also places it over the activity's content; with the Context
 * constructor, the caller has to add it. Show and Hide only switch visibility, and Gone means it
 * takes no layout space.
 */
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Essentials;
using static Android.Views.View;
using Debug = System.Diagnostics.Debug;
using Android.OS;
using Java.Util;
using App = Android.App.Application;
using Color = Android.Graphics.Color;

namespace SharedCode
{
    public class Loading : FrameLayout
    {
        public ProgressBar bar;
        public Loading(Context context) : base(context)
        {
            Init(context);
        }

        public Loading(Android.App.Activity activity) : base(activity)
        {
            Init(activity);
            // AddContentView adds the overlay at full size on top of the existing content, so it
            // covers the screen when shown.
            activity.AddContentView(this, new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent));
        }

        private void Init(Context context)
        {
            this.LayoutParameters = new ViewGroup.LayoutParams(FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.MatchParent);

            bar = new ProgressBar(context);
            var lp = new FrameLayout.LayoutParams(FrameLayout.LayoutParams.WrapContent, FrameLayout.LayoutParams.WrapContent);
            lp.Gravity = Android.Views.GravityFlags.Center;
            bar.LayoutParameters = lp;
            this.AddView(bar);

            this.Visibility = ViewStates.Gone;
        }

        public void Show()
        {
            this.Visibility = ViewStates.Visible;
        }
        
        public void Hide()
        {
            this.Visibility = ViewStates.Gone;
        }
    }
}

/*
 * Lists stored error records and opens a detail page for the tapped one. The activity loads the
 * records from DbController once, wraps them in ErrorLogAdapter and attaches that adapter to the
 * list view it inherits. The adapter builds every row in code and fills it with the record's time
 * and message. A tap travels from the view holder's click handler, through the adapter's
 * RowSelected, to the RowClick event, which the activity handles by passing the record's ID to
 * ErrorLogDetailPage.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.CardView.Widget;
using SharedCode.Controller;
using Android.Graphics;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Xamarin.Essentials;
using SharedCode;
using Android.Media;
using Newtonsoft.Json;
using Android.Content.Res;
using Google.Android.Material.Tabs;
using AndroidX.Core.View;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Content.PM;
using AndroidX.ViewPager2.Adapter;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;

namespace ObviLin.Droid.Activities
{
    [Activity(Label = "@string/m_112", Theme = "@style/AppTheme", ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    class ErrorLogPage : SelectDataListViewActivity
    {
        public ErrorLogPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            // dataListView, used at the end of this method, is inherited, so the base setup has to
            // run before it is touched.
            base.OnCreate(savedInstanceState);

            this.SetTitle(Resource.String.m_112);

            // The list is read only here, so records added while this page is open do not appear
            // until the activity is created again.
            var dataList = DbController.GetErrorList();
            var adapter = new ErrorLogAdapter(dataList);
            // The handler is attached before the adapter goes live, so every tap reaches it; it
            // passes only the entity's ID under KEY_ID.
            adapter.RowClick += (s, obj) =>
            {
                var intent = new Intent(this, typeof(ErrorLogDetailPage));
                intent.PutExtra(KEY_ID, obj.ID);
                this.StartActivity(intent);
            };
            dataListView.SetAdapter(adapter);
        }
    }

    class ErrorLogAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// The binding, row lookup and deletion code all index this same list, so changes made to
        /// it from outside also need a matching notify call.
        /// </summary>
        public List<ErrorEntity> dataList;

        public event EventHandler<ErrorEntity> RowClick;

        public ErrorLogAdapter(List<ErrorEntity> dataList)
        {
            this.dataList = dataList;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Each row is built in code: a full-width RelativeLayout holding a vertical column
            // with a title line and a subtitle line.
            var itemLayout = new RelativeLayout(parent.Context);
            var layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            itemLayout.LayoutParameters = layoutParams;
            itemLayout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            // The single empty state set matches every state, so the ripple is always the blue
            // tint, drawn over the existing grey background as its content, with no mask.
            var rippleDrawable = new RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), itemLayout.Background, null);
            itemLayout.Background = rippleDrawable;

            var paddingDp = Tools.ConvertDpToPixel(15);
            var paddingSide = Tools.ConvertDpToPixel(20);
            var vMain = new LinearLayout(parent.Context);
            // Aligning to both the parent start and the parent end stretches the column across the
            // row despite WrapContent, inset 20dp at the sides and 15dp top and bottom.
            layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            layoutParams.AddRule(LayoutRules.AlignParentStart);
            layoutParams.AddRule(LayoutRules.AlignParentEnd);
            layoutParams.SetMargins(paddingSide, paddingDp, paddingSide, paddingDp);
            vMain.LayoutParameters = layoutParams;
            vMain.Orientation = Orientation.Vertical;
            itemLayout.AddView(vMain);

            var title_tv = new TextView(parent.Context);
            title_tv.SetTextSize(ComplexUnitType.Dip, 16);
            title_tv.SetTextColor(Color.Black);
            title_tv.TextAlignment = TextAlignment.ViewStart;
            vMain.AddView(title_tv);

            var subTitle_tv = new TextView(parent.Context);
            subTitle_tv.SetTextColor(Colour.C_888888.AndroidColor);
            vMain.AddView(subTitle_tv);

            // itemLayout has no parent yet, so RootView is itemLayout itself; RowSelected is
            // handed to the holder as its click callback.
            var vh = new ErrorLogViewHolder(itemLayout.RootView, RowSelected);
            vh.Title = title_tv;
            vh.SubTitle = subTitle_tv;
            return vh;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // The cast assumes every holder was made by OnCreateViewHolder above.
            var item = holder as ErrorLogViewHolder;
            var src = dataList[position];
            // The stored ID is not what the click path uses; clicks look the record up again by
            // position.
            item.ID = src.ID;
            item.Title.Text = Lang.Time(src.SystemTime);
            item.SubTitle.Text = src.ErrorMessage;
        }

        /// <summary>
        /// A null list shows zero rows instead of throwing.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;

        /// <summary>
        /// Runs with the holder's position at the moment of the click, redraws every row, then
        /// raises RowClick with the record at that index.
        /// </summary>
        public void RowSelected(int position)
        {
            //send event
            var item = dataList[position];
            NotifyDataSetChanged();

            RowClick?.Invoke(this, item);
        }

        public void DeleteItem(int position)
        {
            // The data is changed before the notify call so that the item count RecyclerView reads
            // afterwards already matches; a position outside the list throws.
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }
    }

    class ErrorLogViewHolder : RecyclerView.ViewHolder
    {
        public string ID { get; set; }

        public TextView Title { get; set; }
        public TextView SubTitle { get; set; }

        public ErrorLogViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            // LayoutPosition is read at click time, not at bind time, so the index stays correct
            // after rows above it are removed.
            itemView.Click += (sender, e) => listener(base.LayoutPosition);
        }
    }
}

/*
 * Provides base classes for a RecyclerView list whose rows show a title, a subtitle and a hidden
 * check mark, plus a separate loading row. SelectAdapter builds both kinds of view holder and
 * routes row taps to RowSelected by their layout position. Its ItemCount, OnBindViewHolder,
 * PopulateTable and RowSelected have no working logic here, so derived adapters supply the data
 * and binding. FilterPopulateTable debounces search text so that PopulateTable runs on the UI
 * thread once typing pauses.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using SharedCode;

namespace ObviLin.Droid.Controls
{
    class TableView
    {
        public TableView()
        {
        }
    }

    /// <summary>
    /// Item row holder; the tap handler reads LayoutPosition at click time, so the position
    /// reported matches where the row currently sits.
    /// </summary>
    class SelectViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public string ID { get; set; }
        public TextView Title { get; set; }
        public TextView SubTitle { get; set; }
        public ImageView ImgSelected { get; set; }

        public SelectViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
            itemView.Click += (s, e) =>
            {
                listener(this.LayoutPosition);
            };
        }
    }

    class LoadingViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public Loading Loading { get; set; }

        /// <summary>
        /// The listener is accepted but never wired, so loading rows don't respond to taps.
        /// </summary>
        public LoadingViewHolder(View itemView, Action<int> listener) : base(itemView)
        {
        }
    }

    class SelectAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter
    {
        /// <summary>
        /// Left at the default value of 0; any view type other than VIEW_TYPE_LOADING produces an
        /// item row.
        /// </summary>
        public readonly int VIEW_TYPE_ITEM;
        public readonly int VIEW_TYPE_LOADING = 1;
        public bool IsLoading;

        public SelectAdapter()
        {
        }

        /// <summary>
        /// Always zero at this level, so nothing is shown until a derived adapter supplies a count.
        /// </summary>
        public override int ItemCount => 0;

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // No GetItemViewType override appears here, so this branch is reached only if a
            // derived adapter returns 1 for some rows.
            if (viewType == VIEW_TYPE_LOADING)
            {
                var vItem = new RelativeLayout(parent.Context);
                var p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
                vItem.LayoutParameters = p;
                vItem.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

                var l = new Loading(parent.Context);
                vItem.AddView(l);
                l.Show();

                // The item view is not yet attached to a parent, so RootView here is the new
                // RelativeLayout itself.
                var lvh = new LoadingViewHolder(vItem.RootView, RowSelected);
                lvh.Loading = l;
                return lvh;
            }

            return InitViewHolder(parent);
        }

        /// <summary>
        /// Virtual so that derived adapters can build a different item layout while keeping the
        /// loading row.
        /// </summary>
        public virtual AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder InitViewHolder(ViewGroup parent)
        {
            var vItem = new RelativeLayout(parent.Context);
            var p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            vItem.LayoutParameters = p;
            vItem.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var rd = new Android.Graphics.Drawables.RippleDrawable(new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor }), vItem.Background, null);
            vItem.Background = rd;
            var p15 = Tools.ConvertDpToPixel(15);
            var p20 = Tools.ConvertDpToPixel(20);

            var img = new ImageView(parent.Context);
            img.Id = View.GenerateViewId();
            img.SetImageResource(Resource.Drawable.check);
            img.ImageTintList = new Android.Content.Res.ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor });
            p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            p.AddRule(LayoutRules.AlignParentEnd);
            p.AddRule(LayoutRules.CenterVertical);
            p.SetMargins(0, p15, p20, p15);
            img.LayoutParameters = p;
            // The check mark starts Gone; binding code is expected to show it for selected rows
            // through ImgSelected.
            img.Visibility = ViewStates.Gone;
            vItem.AddView(img);

            LinearLayout linear = new LinearLayout(parent.Context);
            p = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            p.AddRule(LayoutRules.AlignParentStart);
            // StartOf the image keeps the text column from running under the check mark at the end
            // edge.
            p.AddRule(LayoutRules.StartOf, img.Id);
            p.SetMargins(p20, p15, p20, p15);
            linear.LayoutParameters = p;
            linear.Orientation = Orientation.Vertical;
            vItem.AddView(linear);

            var title = new TextView(parent.Context);
            title.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            title.SetTextColor(Android.Graphics.Color.Black);
            title.TextAlignment = TextAlignment.ViewStart;
            linear.AddView(title);

            var subtitle = new TextView(parent.Context);
            subtitle.SetTextColor(Colour.C_888888.AndroidColor);
            linear.AddView(subtitle);

            var vh = new SelectViewHolder(vItem.RootView, RowSelected);
            vh.Title = title;
            vh.SubTitle = subtitle;
            vh.ImgSelected = img;
            return vh;
        }

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {

        }

        /// <summary>
        /// Called by FilterPopulateTable with the current search text, which may be null or empty.
        /// </summary>
        public virtual void PopulateTable(string find = null)
        {
        }

        public virtual void RowSelected(int position)
        {
        }

        /// <summary>
        /// The running debounce timer and the last text actually applied; these two are shared
        /// across calls.
        /// </summary>
        System.Timers.Timer timer;
        string lastFind = "";
        public virtual void FilterPopulateTable(string find)
        {
            // Cancels any pending search, so only the latest text within the delay window reaches
            // PopulateTable.
            timer?.Stop();

            // Clearing the search repopulates at once with no delay. Example: lastFind "ab" and
            // find "" populate immediately, while find "" with lastFind already "" falls through
            // to the timer and then does nothing.
            if (lastFind != find && string.IsNullOrEmpty(find))
            {
                PopulateTable(find);
                lastFind = find;
                return;
            }

            // Fires once, 600 ms after the last call. Example: "a" followed by "ab" 200 ms later
            // stops the first timer, so only "ab" is applied.
            timer = new System.Timers.Timer(600);
            timer.AutoReset = false;
            // Elapsed runs on a thread-pool thread, which is why PopulateTable is posted to the UI
            // thread.
            timer.Elapsed += (s, e) =>
            {
                timer.Stop();
                if (lastFind != find)
                {
                    // The lastFind check is repeated at fire time, so a text already applied is
                    // not loaded a second time.
                    MainApplication.CurrenyActivity.RunOnUiThread(() =>
                    {
                        PopulateTable(find);
                        lastFind = find;
                    });
                }
            };
            timer.Start();
        }
    }
}

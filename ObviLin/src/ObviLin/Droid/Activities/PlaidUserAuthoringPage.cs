/*
 * Lists the users returned by the controller, each as a row with name, email and a switch, and
 * sends a change to the server as soon as a switch is toggled. The activity places an info banner
 * under the toolbar and stretches the list from the banner to the bottom. The adapter updates each
 * user's AllowPlaid in place in its list, so rows rebound by the RecyclerView show the toggled
 * state.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using System.Collections.Generic;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using static Android.Views.View;
using Android.Widget;
using Google.Android.Material.SwitchMaterial;

namespace ObviLin.Droid.Activities
{
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, ScreenOrientation = ScreenOrientation.Portrait)]
    class PlaidUserAuthoringPage : RecyclerViewActivity
    {
        List<UserEntity> userList;
        PlaidUserAuthoringAdapter adapter;

        TransactionController transactionController;

        public PlaidUserAuthoringPage() : base(false)
        {
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTitle(Lang.M_709);

            transactionController = new TransactionController();

            TextView info = new TextView(this);
            info.Id = View.GenerateViewId();
            info.SetBackgroundColor(Colour.C_FEDB72.AndroidColor);
            info.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            info.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            info.SetText(Lang.M_710);
            info.SetPadding(Dp10, Dp10, Dp10, Dp10);

            // The banner's generated id is what lets the list be positioned below it.
            var rp2 = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rp2.AddRule(LayoutRules.Below, toolbar.Id);
            info.LayoutParameters = rp2;
            rootLayout.AddView(info);

            var rp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            rp.AddRule(LayoutRules.Below, info.Id);
            rp.AddRule(LayoutRules.AlignParentBottom);
            dataListView.LayoutParameters = rp;

            PopulateTable();
        }

        public async void PopulateTable()
        {
            // Fetches only when there is no list yet or it is empty; a non-empty list is reused on
            // later calls.
            if (userList == null || userList.Count == 0) userList = await transactionController.GetPlaidUserAuthoringList(null);

            adapter = new PlaidUserAuthoringAdapter(userList);
            dataListView.SetAdapter(adapter);

            // An empty result shows the no-data message instead of rows.
            if (userList.Count == 0) ShowNoData(Lang.M_712);
        }
    }

    class PlaidUserAuthoringAdapter : CommonAdapter
    {
        public List<UserEntity> dataList;
        public event System.EventHandler<UserEntity> RowClick;

        public PlaidUserAuthoringAdapter(List<UserEntity> dataList) : base(null)
        {
            this.dataList = dataList;
        }
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            PlaidUserAuthoringViewHolder myholder = holder as PlaidUserAuthoringViewHolder;
            UserEntity i = dataList[position];

            // ID must be set before Checked. Setting Checked can raise CheckedChange, and the
            // handler looks up the user by this ID, finds AllowPlaid already equal and returns
            // without a server call.
            myholder.ID = i.ID;
            myholder.Title.Text = i.UserName;
            myholder.SubTitle.Text = i.EmailAddress;
            myholder.Swh.Checked = i.AllowPlaid;
            // Alternates the two background colours by even and odd position.
            myholder.ItemView.SetBackgroundColor(position % 2 == 0 ? Colour.C_FAFAFA.AndroidColor : Colour.C_F5F5F5.AndroidColor);
        }

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            RelativeLayout view = new RelativeLayout(parent.Context);
            view.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            view.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            int vertical = Tools.ConvertDpToPixel(15);
            int horizontal = Tools.ConvertDpToPixel(20);

            var swh = new Switch(parent.Context);
            swh.Id = GenerateViewId();
            swh.TrackTintList = PTools.GetColorStateList(Colour.C_AAAAAA.AndroidColor);
            var rp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rp.AddRule(LayoutRules.AlignParentEnd);
            rp.AddRule(LayoutRules.CenterVertical);
            rp.SetMargins(0, vertical, horizontal, vertical);
            swh.LayoutParameters = rp;
            view.AddView(swh);

            var textLayout = new LinearLayout(parent.Context);
            rp = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            rp.AddRule(LayoutRules.AlignParentStart);
            // The text block fills the space from the start edge up to the switch, so long names
            // wrap instead of running under it.
            rp.AddRule(LayoutRules.StartOf, swh.Id);
            rp.SetMargins(horizontal, vertical, horizontal, vertical);
            textLayout.LayoutParameters = rp;
       
            textLayout.Orientation = Orientation.Vertical;
            view.AddView(textLayout);

            TextView title = new TextView(parent.Context);
            title.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
            title.SetTextColor(Color.Black);
            title.TextAlignment = TextAlignment.ViewStart;
            textLayout.AddView(title);
            
            TextView subTitle = new TextView(parent.Context);
            subTitle.SetTextColor(Colour.C_888888.AndroidColor);
            textLayout.AddView(subTitle);

            PlaidUserAuthoringViewHolder vh = new PlaidUserAuthoringViewHolder(view.RootView);
            vh.Title = title;
            vh.SubTitle = subTitle;
            vh.Swh = swh;

            // Attached once per holder and reused across bindings, so it reads vh.ID and the
            // switch state when it fires rather than holding on to one user.
            vh.Swh.CheckedChange += (s, e) =>
            {
                UserEntity user = dataList?.Find(u => u.ID == vh.ID);
                if (user != null)
                {
                    // Skips the request when the user already has this state, which is the case
                    // during binding. Otherwise the new state is stored locally before the
                    // request; when no user matches, the request is still sent.
                    if (user.AllowPlaid == swh.Checked) return;
                    user.AllowPlaid = swh.Checked;
                }

                TransactionController tc = new TransactionController();
                tc.UpdatePlaidAuthoring(vh.ID, swh.Checked, null, null, new Loading(view.Context));
            };

            return vh;
        }

        /// <summary>
        /// Zero rows while dataList is null.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;
    }

    class PlaidUserAuthoringViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public PlaidUserAuthoringViewHolder(View itemView) : base(itemView) { }
        public long ID { get; set; }
        public TextView Title { get; set; }
        public TextView SubTitle { get; set; }
        public Switch Swh { get; set; }
    }
}

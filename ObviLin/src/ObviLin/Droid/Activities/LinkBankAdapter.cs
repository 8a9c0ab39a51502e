/*
 * Lists linked bank accounts in a RecyclerView. Each row is built in code as a RelativeLayout: a
 * bank icon at the start, the last sync time at the end, and the institution name above the
 * account name in between. Each holder forwards its taps to RowClickHandler. RowClickHandler looks
 * up the row's account in dataList and passes its Plaid id and names to the page's
 * EditPlaidTemplate.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// One row per linked bank account: institution, account and when it last synced. A tap opens
    /// the account's template on the page.
    /// </summary>
    class LinkBankAdapter : CommonAdapter
    {
        /// <summary>
        /// The rows are read by position from this list, so it must not change without the adapter
        /// being notified, or a tap may read the wrong account or go out of range.
        /// </summary>
        public List<LinkBankEntity> dataList;
        /// <summary>
        /// Set by the owning page after the adapter is created. While it is null, a tap does
        /// nothing.
        /// </summary>
        public LinkBankPage page;

        public LinkBankAdapter(List<LinkBankEntity> dataList, Action refreshMenuListCallback) : base(refreshMenuListCallback)
        {
            this.dataList = dataList;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vH = holder as LinkBankHolder;
            var data = dataList[position];
            // The holder keeps the account's Plaid id, but RowClickHandler reads the account from
            // dataList by position instead.
            vH.ID = data.PlaidID;
            vH.InstitutionName.Text = data.InstitutionName;
            vH.AccountName.Text = data.AccountName;
            // Shows the localised date and the time of day of the last sync, separated by one
            // space.
            vH.LastLogDate.Text = Lang.Date(data.LastLogDate) + " " + Lang.TimeOnly(data.LastLogDate);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // These two sizes are computed here, while Dp20 and Dp12 come from the base adapter.
            int Dp6 = Tools.ConvertDpToPixel(6);
            int Dp30 = Tools.ConvertDpToPixel(30);

            var layout = new RelativeLayout(parent.Context);
            // Each child gets a generated id before any rule refers to it, because RelativeLayout
            // places views by those ids.
            layout.Id = View.GenerateViewId();
            layout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            layout.SetPadding(Dp20, Dp12, Dp20, Dp12);
            layout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);

            var imgBank = new ImageView(parent.Context);
            imgBank.Id = View.GenerateViewId();
            imgBank.SetImageResource(Resource.Drawable.m_bank);
            var layoutparams = new RelativeLayout.LayoutParams(Dp30, Dp30);
            layoutparams.AddRule(LayoutRules.AlignParentStart);
            // The icon and the date are centred vertically, so they line up with the middle of the
            // two-line text between them.
            layoutparams.AddRule(LayoutRules.CenterVertical);
            imgBank.LayoutParameters = layoutparams;
            layout.AddView(imgBank);

            var lblLastLogDate = new TextView(parent.Context);
            lblLastLogDate.Id = View.GenerateViewId();
            lblLastLogDate.SetTextSize(ComplexUnitType.Dip, 12f);
            lblLastLogDate.SetTextColor(Colour.C_585D66.AndroidColor);
            layoutparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutparams.AddRule(LayoutRules.AlignParentEnd);
            layoutparams.AddRule(LayoutRules.CenterVertical);
            lblLastLogDate.LayoutParameters = layoutparams;
            layout.AddView(lblLastLogDate);

            var lblInstitutionName = new TextView(parent.Context);
            lblInstitutionName.Id = View.GenerateViewId();
            lblInstitutionName.SetTextSize(ComplexUnitType.Dip, 15f);
            lblInstitutionName.SetTextColor(Color.Black);
            lblInstitutionName.SetTypeface(null, TypefaceStyle.Bold);
            layoutparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutparams.AddRule(LayoutRules.EndOf, imgBank.Id);
            // Ending the name at the date's start edge keeps a long name from running under the
            // date. The 12 and 6 dp margins keep it clear of the icon and the date.
            layoutparams.AddRule(LayoutRules.StartOf, lblLastLogDate.Id);
            layoutparams.SetMargins(Dp12, 0, Dp6, 0);
            lblInstitutionName.LayoutParameters = layoutparams;
            layout.AddView(lblInstitutionName);

            var lblAccountName = new TextView(parent.Context);
            lblAccountName.Id = View.GenerateViewId();
            lblAccountName.SetTextSize(ComplexUnitType.Dip, 13f);
            lblAccountName.SetTextColor(Colour.C_585D66.AndroidColor);
            layoutparams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            layoutparams.AddRule(LayoutRules.EndOf, imgBank.Id);
            layoutparams.AddRule(LayoutRules.StartOf, lblLastLogDate.Id);
            // The account name takes the same horizontal limits as the institution name and sits
            // directly below it.
            layoutparams.AddRule(LayoutRules.Below, lblInstitutionName.Id);
            layoutparams.SetMargins(Dp12, 0, Dp6, 0);
            lblAccountName.LayoutParameters = layoutparams;
            layout.AddView(lblAccountName);

            // Passes RowClickHandler to the holder, so each row's click is handled by this
            // adapter.
            var view = new LinkBankHolder(layout, RowClickHandler);
            view.InstitutionName = lblInstitutionName;
            view.AccountName = lblAccountName;
            view.LastLogDate = lblLastLogDate;
            return view;
        }

        public override int ItemCount
        {
            get
            {
                return dataList?.Count ?? 0;
            }
        }

        /// <summary>
        /// The position comes from the holder at tap time, so it matches the row currently shown,
        /// even after the holder has been reused.
        /// </summary>
        public void RowClickHandler(int position, LinkBankHolder vh)
        {
            var data = dataList[position];
            page?.EditPlaidTemplate(data.PlaidID, data.InstitutionName, data.AccountName);
        }
    }

    class LinkBankHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Stays 0 until OnBindViewHolder fills it from the row's account.
        /// </summary>
        public long ID { get; set; } = 0;

        public TextView InstitutionName { get; set; }

        public TextView AccountName { get; set; }

        public TextView LastLogDate { get; set; }

        public LinkBankHolder(View itemView, Action<int, LinkBankHolder> listener)
            : base(itemView)
        {
            // LayoutPosition is read on each click, not when the holder is created, so a reused
            // holder reports the row it currently shows.
            itemView.Click += (s, e) => listener(LayoutPosition, this);
        }
    }
}

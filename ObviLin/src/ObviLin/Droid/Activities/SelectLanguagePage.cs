/*
 * Shows the language list in a searchable list, marks the session's current language with the
 * selected image, and returns the tapped language's ID to the calling activity as its result. The
 * page builds the adapter from Lang.GetLanguageList and forwards search text to a filter. The
 * filter narrows the adapter's filtered list, which is the list the adapter binds and counts from.
 * A row tap records the selection in the adapter, redraws, then raises RowClick, which the page
 * turns into a result before it closes.
 */
using Android.App;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using Java.Util;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// Declaring orientation and screen-size changes as handled keeps Android from recreating the
    /// activity for those changes, so the adapter built in OnCreate survives.
    /// </summary>
    [Android.App.Activity(Label = "@string/m_413", Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectLanguagePage : SelectDataListViewActivity
    {
        List<LanguageEntity> dataList;
        SelectLanguageAdapter adapter;

        public SelectLanguagePage() : base(false)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTitle(Resource.String.m_413);

            this.FilterOn = true;

            this.dataList = Lang.GetLanguageList();
            // Passing Session.LanguageID makes the current language show its selected image before
            // any tap.
            this.adapter = new SelectLanguageAdapter(dataList, Session.LanguageID);

            // The handler closes the page on the first tap, so only one selection is ever
            // returned.
            adapter.RowClick += (s, obj) =>
            {
                Finish(obj);
            };
            dataListView.SetAdapter(adapter);
        }

        public override bool QueryTextChange(string s)
        {
            // Every keystroke builds a new filter through the Filter getter; Android runs
            // PerformFiltering and then PublishResults, which swaps the adapter's visible list.
            adapter.Filter.InvokeFilter(s);
            return true;
        }

        /// <summary>
        /// A null entity cancels; otherwise the language ID goes back under the "ID" extra. The
        /// parameterless this.Finish() below is Activity.Finish, not this overload.
        /// </summary>
        void Finish(LanguageEntity obj)
        {
            if (obj != null)
            {
                Intent intent = new Android.Content.Intent();
                intent.PutExtra("ID", obj.ID);
                SetResult(Result.Ok, intent);
            }
            else
                SetResult(Result.Canceled);

            this.Finish();
        }

    }

    class SelectLanguageAdapter : SelectAdapter, Android.Widget.IFilterable
    {
        string selectedId;
        public List<LanguageEntity> dataList;
        /// <summary>
        /// Starts as the same list instance as dataList; every position passed to OnBindViewHolder
        /// and RowSelected indexes this list, not the full one.
        /// </summary>
        public List<LanguageEntity> dataListFiltered;

        public event EventHandler<LanguageEntity> RowClick;

        //============================================

        public SelectLanguageAdapter(List<LanguageEntity> dataList, string selectedId) : base()
        {
            this.dataList = dataList;
            this.dataListFiltered = dataList;
            this.selectedId = selectedId;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (SelectViewHolder)holder;
            var data = dataListFiltered[position];

            viewHolder.ID = data.ID;
            viewHolder.Title.Text = data.LanguageName;
            viewHolder.SubTitle.Text = data.LanguageNameTranslated;
            viewHolder.ImgSelected.Visibility = selectedId == data.ID ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        /// <summary>
        /// A null visible list counts as zero rows instead of throwing.
        /// </summary>
        public override int ItemCount => this.dataListFiltered?.Count ?? 0;

        /// <summary>
        /// Returns a new filter on each access, each holding a back reference to this adapter.
        /// </summary>
        public Android.Widget.Filter Filter
        {
            get
            {
                var filter = new SelectLanguageFilter(this);
                return filter;
            }
        }

        /// <summary>
        /// The selection is stored and the list redrawn before RowClick fires, so the selected
        /// image moves even if the handler closes the page.
        /// </summary>
        public override void RowSelected(int position)
        {
            var obj = dataListFiltered[position];
            this.selectedId = obj.ID;
            this.NotifyDataSetChanged();

            RowClick?.Invoke(this, obj);
        }
    }

    class SelectLanguageFilter : Android.Widget.Filter
    {
        SelectLanguageAdapter adapter;
        List<LanguageEntity> filtered;
        public SelectLanguageFilter(SelectLanguageAdapter adapter) : base()
        {
            this.adapter = adapter;
        }

        protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
        {
            // Lowercasing both sides makes the substring match case-insensitive: typing "ENG"
            // becomes "eng" and matches a LanguageName of "English".
            string find = constraint.ToString().ToLower();

            // Empty search text restores the full list rather than filtering to nothing.
            if (string.IsNullOrEmpty(find))
                filtered = adapter.dataList;
            else
                filtered = adapter.dataList.Where(w => w.LanguageName.ToLower().Contains(find) || w.LanguageNameTranslated.ToLower().Contains(find)).ToList();

            // The returned FilterResults stays empty; the matches reach PublishResults through the
            // filtered field instead.
            var res = new Android.Widget.Filter.FilterResults();
            return res;
        }

        protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
        {
            adapter.dataListFiltered = filtered;
            adapter.NotifyDataSetChanged();
        }
    }
}

/*
 * Lists the camera quality presets from Constant.CameraQualityDic and marks the one matching
 * Session.CameraSetting. A tap records the new selection in the adapter, redraws, and raises
 * RowClick. The page then stores the chosen preset in Session.CameraSetting, returns Ok with no
 * data, and closes. Unlike the language page, the list has no search filter.
 */
using Android.App;
using Android.Content;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    [Android.App.Activity(Label = "@string/m_216", Theme = "@style/AppTheme", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    internal class SelectReceiptQualityPage : SelectDataListViewActivity
    {
        List<CameraQualityEntity> dataList;
        SelectReceiptQualityAdapter adapter;

        public SelectReceiptQualityPage() : base(false)
        {
        }

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetTitle(Resource.String.m_216);

            // Row order follows the enumeration order of the dictionary's Values.
            this.dataList = Constant.CameraQualityDic.Values.ToList();
            // The current setting's ID marks which preset shows the selected image when the page
            // opens.
            this.adapter = new SelectReceiptQualityAdapter(dataList, Session.CameraSetting.ID);

            adapter.RowClick += (s, obj) =>
            {
                Finish(obj);
            };
            dataListView.SetAdapter(adapter);
        }

        void Finish(CameraQualityEntity obj)
        {
            if (obj != null)
            {
                // The caller receives no extras, so it has to read the new choice from
                // Session.CameraSetting.
                Session.CameraSetting = obj;

                SetResult(Result.Ok, null);
            }
            else
                SetResult(Result.Canceled);

            this.Finish();
        }

    }

    class SelectReceiptQualityAdapter : SelectAdapter
    {
        /// <summary>
        /// An int here, compared directly with the preset's int ID when binding.
        /// </summary>
        int selectedId;
        public List<CameraQualityEntity> dataList;

        public event EventHandler<CameraQualityEntity> RowClick;

        //============================================

        public SelectReceiptQualityAdapter(List<CameraQualityEntity> dataList, int selectedId) : base()
        {
            this.dataList = dataList;
            this.selectedId = selectedId;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var viewHolder = (SelectViewHolder)holder;
            var data = dataList[position];

            // The view holder's ID is a string, so the numeric preset ID is converted.
            viewHolder.ID = data.ID.ToString();
            viewHolder.Title.Text = Lang.Text(data.Name);
            // A preset with Width 1920 and Height 1080 shows "<translated Desc>, 1920 x 1080,
            // <SizeDesc>".
            viewHolder.SubTitle.Text = $"{Lang.Text(data.Desc)}, {data.Width} x {data.Height}, {data.SizeDesc}";
            viewHolder.ImgSelected.Visibility = selectedId == data.ID ? Android.Views.ViewStates.Visible : Android.Views.ViewStates.Gone;
        }

        public override int ItemCount => this.dataList?.Count ?? 0;

        /// <summary>
        /// The selection is updated and the list redrawn before RowClick fires, which then writes
        /// the session and closes the page.
        /// </summary>
        public override void RowSelected(int position)
        {
            var obj = dataList[position];
            this.selectedId = obj.ID;
            this.NotifyDataSetChanged();

            RowClick?.Invoke(this, obj);
        }
    }
}

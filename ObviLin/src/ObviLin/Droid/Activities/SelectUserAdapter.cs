/*
 * Lists users for a single-choice picker and marks the chosen one. Selection is kept as the user's
 * ID in string form. A tap updates it, redraws every row and raises RowClick with the chosen user.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using obj = Android.Runtime.JavaObject;
using ObviLin.Droid.Controls;
using AndroidX.RecyclerView.Widget;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities
{
    class SelectUserAdapter : SelectAdapter
    {
        public List<UserEntity> dataList;
        private string selectedId;
        public event EventHandler<UserEntity> RowClick;

        public SelectUserAdapter(List<UserEntity> dataList, string selectedId)
        {
            this.dataList = dataList;
            this.selectedId = selectedId;
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as SelectViewHolder;
            UserEntity user = dataList[position];
            vh.ID = user.ID.ToString();
            vh.Title.Text = user.UserName;
            // Users have no second line, so the subtitle is hidden.
            vh.SubTitle.Visibility = ViewStates.Gone;
            // IDs are compared as strings, matching how selectedId is stored.
            vh.ImgSelected.Visibility = (selectedId == user.ID.ToString()) ? ViewStates.Visible : ViewStates.Gone;
        }

        public override int ItemCount
        {
            get { return dataList == null ? 0 : dataList.Count; }
        }

        public override void RowSelected(int position)
        {
            UserEntity dataRow = dataList[position];
            selectedId = dataRow.ID.ToString();
            // Redraws all rows so the previous selection's mark is cleared.
            NotifyDataSetChanged();
            this.RowClick?.Invoke(this, dataRow);
        }
    }
}

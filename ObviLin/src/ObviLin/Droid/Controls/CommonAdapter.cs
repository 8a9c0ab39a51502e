/*
 * Base RecyclerView adapter that holds selection and loading state for its subclasses and has no
 * rows of its own: ItemCount is 0 and OnCreateViewHolder returns null. selectMode and SelectedIDs
 * track checkbox selection. Each change to the selection calls the optional callback, so the
 * owning screen can refresh its menu. LoadingList marks row ids that have work in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using SharedCode;

namespace ObviLin.Droid.Controls
{
	class CommonAdapter : RecyclerView.Adapter
	{
		public bool selectMode;
		public List<long> SelectedIDs;
		Action RefreshMenuListCallback;
		public List<long> LoadingList;

		/// <summary>
		/// Pixel sizes are computed once, when the class loads, and shared by every adapter.
		/// </summary>
		static public int Dp2 = Tools.ConvertDpToPixel(2);
		static public int Dp5 = Tools.ConvertDpToPixel(5);
		static public int Dp10 = Tools.ConvertDpToPixel(10);
		static public int Dp12 = Tools.ConvertDpToPixel(12);
		static public int Dp15 = Tools.ConvertDpToPixel(15);
		static public int Dp20 = Tools.ConvertDpToPixel(20);
		static public int Dp40 = Tools.ConvertDpToPixel(40);
		static public int Dp100 = Tools.ConvertDpToPixel(100);

		public override int ItemCount => 0;

		public CommonAdapter(Action RefreshMenuListCallback = null) : base()
		{
			SelectedIDs = new List<long>();
			LoadingList = new List<long>();
			this.RefreshMenuListCallback = RefreshMenuListCallback;
		}


		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			return null;
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
		}


		public virtual void ShowCheckBox()
		{
			ClearSelectedIDs();
			selectMode = true;
			NotifyDataSetChanged();
			// The list is replaced after clearing, so a reference to SelectedIDs taken earlier no
			// longer sees later selections.
			SelectedIDs = new List<long>();
		}


		public virtual void HideCheckBox()
		{
			selectMode = false;
			ClearSelectedIDs();
			NotifyDataSetChanged();
		}


		public void ClearSelectedIDs()
		{
			if (SelectedIDs != null)
				SelectedIDs.Clear();
			RefreshMenuList();
		}


		public virtual void SelectAll()
		{
		}


		public void UnselectAll()
		{
			ClearSelectedIDs();
			NotifyDataSetChanged();
			// The callback runs twice here, once inside ClearSelectedIDs and once more directly.
			RefreshMenuList();
		}


		public void RefreshMenuList()
		{
			RefreshMenuListCallback?.Invoke();
		}


		public string GetSelectedIDs()
		{
			// For example, ids 3 and 7 give "3,7".
			return String.Join(",", SelectedIDs.ToArray());
		}


		public bool IsLoading(long id)
		{
			var loadingList = LoadingList;
			if (loadingList == null)
				return false;

			// AddLoading does not check for duplicates, and List.Remove drops only the first
			// match, so an id added twice stays loading after one DoneLoading.
			return loadingList.Where(w => w == id).Count() > 0;
		}


		public void AddLoading(long id)
		{
			LoadingList.Add(id);
		}


		public void DoneLoading(long id)
		{
			LoadingList.Remove(id);
		}
	}
}

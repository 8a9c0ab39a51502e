/*
 * Binds attendee entities to rows built in code, each with a checkbox, an icon and a name. Taps
 * work in two modes set by the base class's selectMode flag. In select mode a tap toggles the
 * row's ID in SelectedIDs; otherwise it opens DeleteAttendee for that one attendee, the same path
 * a swipe takes. The list is held by reference, so removals made here change the caller's list
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;
using SharedCode.Entity;

namespace ObviLin.Droid.Activities;

internal class AttendeeAdapter : CommonAdapter
{
	public AttendeePage page;

	public List<AttendeeEntity> dataList;

	private readonly Action refreshTitle;

	public event EventHandler<AttendeeEntity> RowClick;

	public AttendeeAdapter(List<AttendeeEntity> dataList, Action refreshTitle, Action refreshMenuListCallback)
		: base(refreshMenuListCallback)
	{
		this.dataList = dataList;
		// Every new adapter starts with an empty selection, so rebuilding the adapter drops any
		// earlier selection.
		base.SelectedIDs = new List<long>();
		this.refreshTitle = refreshTitle;
	}

	public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
	{
		AttendeeHolder attendeeHolder = holder as AttendeeHolder;
		AttendeeEntity attendeeEntity = dataList[position];
		attendeeHolder.ID = attendeeEntity.ID;
		attendeeHolder.imgIcon.SetImageResource(2131165277);
		attendeeHolder.lblName.Text = attendeeEntity.Name;
		// In select mode a 15 dp start margin slides the checkbox in. Otherwise a -30 dp margin,
		// the checkbox's full 30 dp width, pushes it past the row's start edge. The icon and name
		// are laid out after it, so they shift with it.
		if (base.selectMode)
		{
			((ViewGroup.MarginLayoutParams)(RelativeLayout.LayoutParams)attendeeHolder.chkBox.LayoutParameters).MarginStart = Tools.ConvertDpToPixel(15f);
			// The checked state is read from SelectedIDs rather than kept in the recycled view, so
			// a reused holder shows the right state.
			attendeeHolder.chkBox.Checked = SelectedIDs.Contains(attendeeHolder.ID);
		}
		else
		{
			((ViewGroup.MarginLayoutParams)(RelativeLayout.LayoutParams)attendeeHolder.chkBox.LayoutParameters).MarginStart = -Tools.ConvertDpToPixel(30f);
			attendeeHolder.chkBox.Checked = false;
		}
	}

	public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
	{
		int dp2 = Tools.ConvertDpToPixel(2f);
		int dp6 = Tools.ConvertDpToPixel(6f);
		int dp10 = Tools.ConvertDpToPixel(10f);
		int dp15 = Tools.ConvertDpToPixel(15f);
		int dp20 = Tools.ConvertDpToPixel(20f);
		int dp30 = Tools.ConvertDpToPixel(30f);
		RelativeLayout row = new RelativeLayout(parent.Context)
		{
			Id = View.GenerateViewId(),
			LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
		};
		row.SetPadding(0, 0, 0, 0);
		row.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
		// States are matched to colors by index: the first state set gets C_5CBDFF, and the empty
		// second set matches any other state and falls back to C_9A9A9A.
		int[][] states = new int[2][]
		{
			new int[1] { 16842912 },
			new int[0]
		};
		int[] colors = new int[2]
		{
			Colour.C_5CBDFF.AndroidColor,
			Colour.C_9A9A9A.AndroidColor
		};
		ColorStateList buttonTintList = new ColorStateList(states, colors);
		// The checkbox starts hidden at a -30 dp margin until OnBindViewHolder sets the margin for
		// the current mode. It is not clickable, so taps reach the row's click listener instead.
		CheckBox checkBox = new CheckBox(parent.Context)
		{
			Id = View.GenerateViewId(),
			LayoutParameters = new RelativeLayout.LayoutParams(dp30, dp30)
			{
				MarginStart = -dp30
			},
			ButtonTintList = buttonTintList,
			Clickable = false
		};
		((RelativeLayout.LayoutParams)checkBox.LayoutParameters).AddRule(LayoutRules.CenterVertical);
		((RelativeLayout.LayoutParams)checkBox.LayoutParameters).AddRule(LayoutRules.AlignParentStart);
		row.AddView(checkBox);
		ImageView imageView = new ImageView(parent.Context)
		{
			Id = View.GenerateViewId(),
			LayoutParameters = new RelativeLayout.LayoutParams(SharedCode.Tools.ConvertDpToPixel(28f), SharedCode.Tools.ConvertDpToPixel(28f))
		};
		((ViewGroup.MarginLayoutParams)imageView.LayoutParameters).SetMargins(dp10, 0, dp10, 0);
		((RelativeLayout.LayoutParams)imageView.LayoutParameters).AddRule(LayoutRules.EndOf, checkBox.Id);
		((RelativeLayout.LayoutParams)imageView.LayoutParameters).AddRule(LayoutRules.CenterVertical);
		row.AddView(imageView);
		TextView textView = new TextView(parent.Context)
		{
			Id = View.GenerateViewId(),
			LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent)
		};
		textView.SetTextSize(ComplexUnitType.Sp, 14f);
		textView.SetPadding(0, dp2, 0, dp2);
		textView.SetTextColor(Colour.C_2B2B2B.AndroidColor);
		((RelativeLayout.LayoutParams)textView.LayoutParameters).SetMargins(0, dp15, dp20, dp15);
		((RelativeLayout.LayoutParams)textView.LayoutParameters).AddRule(LayoutRules.EndOf, imageView.Id);
		((RelativeLayout.LayoutParams)textView.LayoutParameters).AddRule(LayoutRules.AlignParentTop);
		((RelativeLayout.LayoutParams)textView.LayoutParameters).AddRule(LayoutRules.AlignParentEnd);
		row.AddView(textView);
		return new AttendeeHolder(row.RootView, RowClickHandler)
		{
			chkBox = checkBox,
			imgIcon = imageView,
			lblName = textView
		};
	}

	public override int ItemCount => dataList?.Count ?? 0;

	public void RowClickHandler(int position, AttendeeHolder vh)
	{
		AttendeeEntity attendeeEntity = dataList[position];
		if (base.selectMode)
		{
			// The checkbox is flipped first, and its new state decides between Add and Remove,
			// which keeps SelectedIDs in step with what is shown.
			vh.chkBox.Checked = !vh.chkBox.Checked;
			if (vh.chkBox.Checked)
			{
				SelectedIDs.Add(vh.ID);
			}
			else
			{
				SelectedIDs.Remove(vh.ID);
			}
			RefreshMenuList();
			refreshTitle?.Invoke();
		}
		else
		{
			DeleteAttendee(new List<long>
			{
				attendeeEntity.ID
			});
		}
	}

	/// <summary>
	/// Clearing before adding every ID leaves one entry per row even after repeated calls.
	/// NotifyDataSetChanged rebinds the rows so their checkboxes show the full selection.
	/// </summary>
	public override void SelectAll()
	{
		SelectedIDs.Clear();
		foreach (AttendeeEntity item in dataList)
		{
			SelectedIDs.Add(item.ID);
		}
		NotifyDataSetChanged();
		RefreshMenuList();
	}

	/// <summary>
	/// The popup message lists the matching names, one per line. The callback gets true after
	/// removal or false on cancel. IDs with no matching row are ignored, and when none match there
	/// is no popup and no callback.
	/// </summary>
	public void DeleteAttendee(List<long> idList, Action<bool> callback = null)
	{
		List<string> list = (from w in dataList
			where idList.Contains(w.ID)
			select w).Select((AttendeeEntity s) => s.Name).ToList();
		if (list?.Count <= 0)
		{
			return;
		}
		List<PopupAction> list2 = new List<PopupAction>
		{
			Popup.AlertAction(Lang.Text("m_091"), idList, delegate(List<long> ids)
			{
				// Matches are copied with ToList before removal, because removing from dataList
				// while enumerating a query over it would throw.
				foreach (AttendeeEntity item in (from w in dataList
					where ids.Contains(w.ID)
					select w).ToList())
				{
					dataList.Remove(item);
				}
				NotifyDataSetChanged();
				RefreshMenuList();
				callback?.Invoke(obj: true);
			})
		};
		PopupAction action = Popup.AlertAction(Lang.Text("m_061"), delegate
		{
			callback?.Invoke(obj: false);
		}, null, ActionStyle.Cancel);
		Popup.Action(string.Join("\n", list.ToArray()), list2.ToArray(), action);
	}
}

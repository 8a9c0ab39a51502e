/*
 * Lets a row be swiped to delete its attendee. Each draw paints a red background with an icon
 * behind the moving row, and a finished swipe asks AttendeeAdapter.DeleteAttendee to confirm.
 */
using System.Collections.Generic;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Controls;
using SharedCode;

namespace ObviLin.Droid.Activities;

internal class AttendeeSwipeCallback : CommonSwipeCallback
{
	private readonly AttendeeAdapter adapter;

	private readonly AttendeePage page;

	public AttendeeSwipeCallback(AttendeeAdapter adapter, AttendeePage page)
		: base(0, 12)
	{
		this.adapter = adapter;
		this.page = page;
	}

	public override void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
	{
		base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);
		Drawable drawable = recyclerView.Context.GetDrawable(2131165578);
		ColorDrawable background = new ColorDrawable(Colour.Red.AndroidColor);
		string text = "";
		OnChildDraw(c, dX, viewHolder.ItemView, background, drawable, text);
	}

	public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
	{
		AttendeeHolder vh = (AttendeeHolder)viewHolder;
		// On cancel, the row is rebound at its current position to bring the swiped view back. On
		// confirm, the adapter's own refresh already drops the row.
		adapter.DeleteAttendee(new List<long> { vh.ID }, delegate(bool b)
		{
			if (!b)
			{
				adapter.NotifyItemChanged(vh.BindingAdapterPosition);
			}
		});
	}
}

/*
 * Holds a row's views and its attendee ID, and forwards each click on the row to the listener with
 * the row's current layout position.
 */
using System;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ObviLin.Droid.Activities;

internal class AttendeeHolder : RecyclerView.ViewHolder
{
	public long ID { get; set; }

	public CheckBox chkBox { get; set; }

	public ImageView imgIcon { get; set; }

	public TextView lblName { get; set; }

	public AttendeeHolder(View itemView, Action<int, AttendeeHolder> listener)
		: base(itemView)
	{
		itemView.Click += delegate
		{
			listener(base.LayoutPosition, this);
		};
	}
}

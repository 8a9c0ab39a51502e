/*
 * Holds the views of the two row types in DuplicateExpenseAdapter. The expense holder keeps the
 * labels, comment button and root layout that OnBindViewHolder fills, plus the bound ExpenseID.
 * Its constructor wires the row's click to a position callback. The header holder keeps only its
 * title.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;


namespace ObviLin.Droid.Activities {
    class DuplicateExpenseViewHolder : RecyclerView.ViewHolder {

        /// <summary>
        /// Set from ExpenseID on every bind.
        /// </summary>
        public long ID { get; set; }
        public TextView lblReportTitle { get; set; }
        public TextView lblVendor { get; set; }
        public TextView lblTotal { get; set; }
        public TextView lblDate { get; set; }
        public TextView lblDescription { get; set; }
        /// <summary>
        /// Shown only on the current-expense row.
        /// </summary>
        public RelativeLayout btnComment { get; set; }
        public RelativeLayout rootLayout { get; set; }

        public DuplicateExpenseViewHolder(View itemView, Action<int> listener)
            : base(itemView) {
            // LayoutPosition is read when the tap happens, so a recycled holder reports the
            // position it is bound to at that moment.
            itemView.Click += (s, e) => listener(this.LayoutPosition);
        }
    }

    class DuplicateExpenseHeaderHolder : RecyclerView.ViewHolder {

        public TextView lblTitle { get; set; }

        public DuplicateExpenseHeaderHolder(View itemView)
            : base(itemView) {
        }
    }
}

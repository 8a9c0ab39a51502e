using Android.Graphics;
using Android.Widget;
using Java.Lang;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    internal class CopySplitFilter : Filter
    {
        private CopySplitAdapter adapter;
        private List<ExpenseEntity> filtered;

        public CopySplitFilter(CopySplitAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Keeps the list for PublishResults to swap in instead of passing items through
        /// FilterResults; an empty or null constraint restores the full list.
        /// </summary>
        protected override FilterResults PerformFiltering(ICharSequence constraint)
        {
            // Lower-cased on both sides, so matching ignores case; the date is matched in its
            // displayed, localised form.
            string find = constraint?.ToString()?.ToLower();
            if (string.IsNullOrEmpty(find))
            {
                this.filtered = this.adapter.dataListNoTouched;
            }
            else
            {
                this.filtered =
                    this.adapter.dataListNoTouched.Where(w =>
                        (!string.IsNullOrEmpty(w.CategoryTitle) && w.CategoryTitle.ToLower().Contains(find))
                        ||
                        (!string.IsNullOrEmpty(w.VendorTitle) && w.VendorTitle.ToLower().Contains(find))
                        ||
                        (Lang.Date(w.DateIncurred).ToLower().Contains(find))
                    ).ToList();
            }
            // Empty results are returned on purpose, because PublishResults swaps the list on the
            // UI thread and then tells the adapter to redraw.
            FilterResults results = new FilterResults();
            return results;
        }

        protected override void PublishResults(ICharSequence constraint, FilterResults results)
        {
            this.adapter.dataList = this.filtered;
            this.adapter.NotifyDataSetChanged();
        }
    }
}

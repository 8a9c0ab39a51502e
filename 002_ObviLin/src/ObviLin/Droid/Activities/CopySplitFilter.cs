using Android.Graphics;
using Android.Widget;
using Java.Lang;
using SharedCode;
using SharedCode.Entity;
using System;
using System.Linq;

namespace ObviLin.Droid.Activities
{
    internal class CopySplitFilter : Filter
    {
        private CopySplitAdapter adapter;

        public CopySplitFilter(CopySplitAdapter adapter)
        {
            this.adapter = adapter;
        }

        /// <summary>
        /// Replaces adapter.dataList directly instead of passing items through FilterResults; an
        /// empty or null constraint restores the full list.
        /// </summary>
        protected override FilterResults PerformFiltering(ICharSequence constraint)
        {
            // Lower-cased on both sides, so matching ignores case; the date is matched in its
            // displayed, localised form.
            string find = constraint?.ToString()?.ToLower();
            if (string.IsNullOrEmpty(find))
            {
                this.adapter.dataList = this.adapter.dataListNoTouched;
            }
            else
            {
                this.adapter.dataList =
                    this.adapter.dataListNoTouched.Where(w =>
                        (!string.IsNullOrEmpty(w.CategoryTitle) && w.CategoryTitle.ToLower().Contains(find))
                        ||
                        (!string.IsNullOrEmpty(w.VendorTitle) && w.VendorTitle.ToLower().Contains(find))
                        ||
                        (Lang.Date(w.DateIncurred).ToLower().Contains(find))
                    ).ToList();
            }
            // Empty results are returned on purpose, because PublishResults only needs to tell the
            // adapter to redraw from the already swapped list.
            FilterResults results = new FilterResults();
            return results;
        }

        protected override void PublishResults(ICharSequence constraint, FilterResults results)
        {
            this.adapter.NotifyDataSetChanged();
        }
    }
}

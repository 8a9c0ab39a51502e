/*
 * Supplies one fragment per receipt to a ViewPager2 and gives each receipt a stable item id.
 * Receipt IDs map to ids from a counter, and ReloadItem drops a receipt's mapping so the next
 * GetItemId issues a fresh id. The pager then no longer finds the old id and builds a new fragment
 * for that page.
 */
using System;
using System.Collections.Generic;

using Android.OS;

using AndroidX.ViewPager2.Adapter;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;


using ObviLin.Droid.Controls;

namespace ObviLin.Droid.Activities
{
    internal class ReceiptDetailPagerAdapter : FragmentStateAdapter
    {
        List<SharedCode.Entity.ReceiptEntity> receiptList;
        Action ShowInfoView;
        long reloadId = 0;
        /// <summary>
        /// Maps a receipt ID to the pager item id issued for it.
        /// </summary>
        Dictionary<long, long> itemIds = new Dictionary<long, long>();
        long nextItemId = 0;
        public ReceiptDetailPagerAdapter(FragmentActivity fa, List<SharedCode.Entity.ReceiptEntity> receiptList, Action ShowInfoView) : base(fa)
        {
            this.receiptList = receiptList;
            this.ShowInfoView = ShowInfoView;
        }

        public override int ItemCount => receiptList?.Count ?? 0;

        public override Fragment CreateFragment(int p0)
        {
            return new ReceiptDetailPagerFragment(receiptList[p0],ShowInfoView);
        }

        public override long GetItemId(int position)
        {
            long key = receiptList[position].ID;
            if (!itemIds.TryGetValue(key, out long itemId))
            {
                itemId = nextItemId++;
                itemIds[key] = itemId;
            }
            return itemId;
        }

        /// <summary>
        /// A linear scan through GetItemId, which also hands out ids to any receipt that has none
        /// yet.
        /// </summary>
        public override bool ContainsItem(long itemId)
        {
            for (int i = 0; i < ItemCount; i++)
            {
                if (GetItemId(i) == itemId)
                    return true;
            }
            return false;
        }

        public void ReloadItem(SharedCode.Entity.ReceiptEntity receipt,int idx)
        {
            this.reloadId = receiptList[idx].ID;
            this.receiptList[idx] = receipt;
            // Both the old and the new receipt's ID are forgotten, so the replaced page gets a new
            // item id and its fragment is rebuilt.
            itemIds.Remove(reloadId);
            itemIds.Remove(receipt.ID);
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Forces only the fragment for this receipt ID to be recreated, leaving the list itself
        /// unchanged.
        /// </summary>
        public void ReloadItem(long id)
        {
            this.reloadId = id;
            itemIds.Remove(reloadId);
            NotifyDataSetChanged();
        }
    }
}

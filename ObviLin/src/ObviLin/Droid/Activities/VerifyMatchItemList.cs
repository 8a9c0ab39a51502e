/*
 * Builds a horizontally swiping strip of candidate match cards for one category (expense,
 * transaction, file or travel), backed by a ViewPager2 whose FragmentStateAdapter creates one
 * VerifyMatchPagerFragment per record. The constructor filters the incoming list to that category
 * and may narrow it to the target's expense. For rows that are not the top one it also sorts by
 * match score, and it sizes the pager from a per-category height. Those rows get a rotated switch
 * and a grey overlay that let the user turn the row off. Both the pager's page callback and the
 * switch report the current choice through SlideChangedCallback, and GetSelectedData, HasStar and
 * SwitchToSlide all read selectedIdx, which the page callback keeps in step with the pager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager2.Widget;
using SharedCode;
using SharedCode.Entity;
using SharedCode.WebService;

namespace ObviLin.Droid.Activities
{
    internal class VerifyMatchItemList : RelativeLayout
    {
        /// <summary>
        /// Fraction of the screen width one card takes; the constructor caps the result at 310 dp.
        /// </summary>
        private float slideWidthRate = 0.75f;
        public PossibleMatchesItemTypeEnum type;
        public Action<PossibleMatchesItemTypeEnum, VerifyDataEntity> SlideChangedCallback;
        /// <summary>
        /// Position of the current card in dataList, written by the page-change callback and
        /// SwitchToSlide and read by GetSelectedData and HasStar.
        /// </summary>
        private int selectedIdx = 0;
        /// <summary>
        /// Stays null when the constructor returns early for an empty filtered list, which is what
        /// makes HasData report false.
        /// </summary>
        private List<VerifyDataEntity> dataList;
        private float slideWidth;
        private ViewPager2 pager;
        private Switch swh;
        private View effectView;
        /// <summary>
        /// False while the row's switch is off; then GetSelectedData returns null unless forced,
        /// and HasStar returns false.
        /// </summary>
        public bool IsEnabled { get; set; }

        public VerifyMatchItemList(Context context, AndroidX.Fragment.App.FragmentManager supportFragmentManager, AndroidX.Lifecycle.Lifecycle lifeCycle, PossibleMatchesItemTypeEnum type, List<VerifyDataEntity> dataList, VerifyDataEntity targetData, VerifyMatchPage page, bool isTopOne, int defaultTopIndex = 0) : base(context)
        {
            this.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            // Example: on a 1080-pixel-wide screen 0.75 gives 810 px; if 310 dp converts to fewer
            // pixels, that smaller value wins, so a card is never wider than 310 dp.
            slideWidth = Math.Min(Tools.ScreenWidthPixel * slideWidthRate, Tools.ConvertDpToPixel(310));
            this.type = type;
            // Card height in dp, chosen per category below; it stays 0 for any other enum value.
            int panelHeight = 0;
            if (type == PossibleMatchesItemTypeEnum.Expense)
            {
                // Where/ToList builds a new list and rebinds the parameter, so the caller's list
                // is left unchanged.
                dataList = dataList.Where(w => w.ExpenseID != null).ToList();
                panelHeight = 153;
            }
            else if (type == PossibleMatchesItemTypeEnum.Transaction)
            {
                dataList = dataList.Where(w => w.TransactionID != null).ToList();
                panelHeight = 174;
            }
            else if (type == PossibleMatchesItemTypeEnum.File)
            {
                dataList = dataList.Where(w => w.FileID != null).ToList();
                panelHeight = 166;
            }
            else if (type == PossibleMatchesItemTypeEnum.Travel)
            {
                dataList = dataList.Where(w => w.TravelID != null).ToList();
                panelHeight = 152;
            }

            // For a non-top row whose target has a positive ExpenseID that some candidate shares,
            // the strip shrinks to that single card (the first such match), leaving nothing to
            // swipe to.
            if (!isTopOne && targetData != null)
            {
                if (targetData.ExpenseID != null)
                {
                    if (targetData.ExpenseID.Value > 0)
                    {
                        if (dataList.Where(w => w.ExpenseID == targetData.ExpenseID).Count() > 0)
                        {
                            dataList = new List<VerifyDataEntity> { dataList.Where(w => w.ExpenseID == targetData.ExpenseID).First() };
                        }
                    }
                }
            }


            // Returning here leaves the pager, switch and dataList field unset, so callers need to
            // check HasData before using the other getters.
            if (dataList.Count == 0)
            {
                return;
            }

            // One candidate with a positive ReportID is enough to add 30 dp to every card; an
            // expense row then becomes 153 + 30 = 183 dp, and the pager 213 dp.
            if (dataList.Where(w => w.ReportID != null && w.ReportID > 0).Count() > 0)//有差旅信息
            {
                panelHeight = panelHeight + 30;
            }


            if (!isTopOne)
            {
                // The highest score lands at index 0, the page the pager starts on; the top row
                // keeps the incoming order so that defaultTopIndex still points at the intended
                // card.
                dataList = dataList.OrderByDescending(w => w.MatchScore).ToList();
            }

            this.dataList = dataList;
            pager = new ViewPager2(context);
            pager.Id = View.GenerateViewId();
            pager.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(panelHeight + 30));
            // Turning off clipping and padding each side by half the leftover width centres one
            // card and lets its neighbours peek in; with 1080 px and an 810 px card, each side
            // gets 135 px. OffscreenPageLimit 2 keeps two pages on each side alive.
            pager.SetClipToPadding(false);
            pager.SetClipChildren(false);
            pager.OffscreenPageLimit = 2;
            var sidePadding = (int)((Tools.ScreenWidthPixel - slideWidth) / 2);
            pager.SetPadding(sidePadding, 0, sidePadding, 0);
            pager.Adapter = new VerifyMatchPagerAdapter(supportFragmentManager, lifeCycle, dataList, targetData, type);
            this.AddView(pager);
            IsEnabled = true;
            // Only the top row honours a default index, and only above 0, since 0 is already the
            // starting page.
            if (isTopOne && defaultTopIndex > 0)//是第一行，那么要注意指定默认的卡定位置
            {
                pager.SetCurrentItem(defaultTopIndex, true);
            }

            if (!isTopOne)
            {
                // The overlay has the pager's height and is added after it, so it sits on top; the
                // empty click handler makes it clickable, so touches on the overlay are consumed
                // instead of reaching the pager while the row is switched off.
                effectView = new View(context);
                effectView.LayoutParameters = new LayoutParams(ViewGroup.LayoutParams.MatchParent, Tools.ConvertDpToPixel(panelHeight + 30));
                effectView.SetBackgroundColor(Colour.C_888888.Alpha(0.8f).AndroidColor);
                effectView.Visibility = ViewStates.Gone;
                effectView.Click += (s, e) =>
                {
                    return;
                };
                this.AddView(effectView);
                swh = new Switch(context);
                var swhParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                swhParam.AddRule(LayoutRules.CenterVertical);
                swhParam.AddRule(LayoutRules.AlignParentStart);
                swhParam.SetMargins(Tools.ConvertDpToPixel(10), 0, 0, 0);
                swh.LayoutParameters = swhParam;
                // Rotating by -90 stands the switch upright at the left edge, centred vertically.
                swh.Rotation = -90;
                swh.Checked = true;
                this.AddView(swh);
                // Turning the switch off shows the overlay and reports null, because
                // GetSelectedData returns null while disabled; turning it back on reports the
                // current card again.
                swh.CheckedChange += (s, e) =>
                {
                    IsEnabled = swh.Checked;
                    effectView.Visibility = swh.Checked ? ViewStates.Gone : ViewStates.Visible;
                    SlideChangedCallback?.Invoke(type, GetSelectedData());
                };
            }

            // The first page-selected event only records the index; SlideChangedCallback fires
            // only for later page changes.
            var initPager = true;
            pager.RegisterOnPageChangeCallback(new Controls.ViewPager2OnPageChangeCallback(position =>
            {
                selectedIdx = position; //OnPageChangeCallback.OnPageSelected会监听到匹配卡片左右滑动事件
                if (initPager)
                {
                    initPager = false;
                    return;
                }
                else
                {
                    SlideChangedCallback?.Invoke(type, GetSelectedData());
                }
            }));
        }

        public bool HasData()
        {
            return dataList != null && dataList.Count > 0;
        }

        public int GetSelectedIndex()
        {
            return selectedIdx;
        }

        public List<VerifyDataEntity> GetDataList()
        {
            return dataList;
        }

        /// <summary>
        /// force lets SwitchToSlide read the current card even when the row is switched off.
        /// </summary>
        public VerifyDataEntity GetSelectedData(bool force = false)
        {
            if (!IsEnabled && !force)
            {
                return null;
            }
            return dataList[selectedIdx];
        }

        /// <summary>
        /// 选中的是OCR生成的新增数据，且没有选币种，那么需要加星号提醒用户
        /// </summary>
        public bool HasStar()
        {
            // The star appears only when the selected card has no CurrencyCode but does have a
            // GuessedCurrencyCode; a disabled row never shows it.
            if (!IsEnabled)
            {
                return false;
            }
            var data = dataList[selectedIdx];
            return string.IsNullOrEmpty(data.CurrencyCode) && !string.IsNullOrEmpty(data.GuessedCurrencyCode);
        }

        /// <summary>
        /// 不要这个开关了，强制用户滑动选择，那么就需要把开关隐藏起来了
        /// </summary>
        public void HideSwitch()
        {
            // Only non-top rows create the switch, hence the null check; Invisible keeps the space
            // the switch occupied.
            if (swh != null)
            {
                swh.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// 有时候会有存在匹配项，根据外部需要直接定位到该匹配项
        /// 目前这种情况之后针对支出而言的
        /// </summary>
        /// <param name="expenseId"></param>
        public void SwitchToSlide(long expenseId)
        {
            //策略为，选中的当前滑动项不为0且不符合，那么滑动到第一个符合的或0的项，或者不滑动
            if (expenseId > 0)
            {
                // First pass: jump to the first card whose ExpenseID equals the requested one.
                for (var i = 0; i < dataList.Count; i++)
                {
                    if (dataList[i].ExpenseID != null)
                    {
                        if (dataList[i].ExpenseID.Value == expenseId)
                        {
                            selectedIdx = i;
                            pager.SetCurrentItem(i, true);
                            return;
                        }
                    }
                }

                //如果到这，那么满座的expenseId这样的滑块计不存在
                var currData = GetSelectedData(true);
                // Reached only when no card carries the requested id; the rest acts only if the
                // current card holds a different positive ExpenseID.
                if (currData != null)
                {
                    if (currData.ExpenseID != null)
                    {
                        if (currData.ExpenseID.Value > 0)
                        {
                            if (currData.ExpenseID.Value != expenseId)
                            {
                                for (var i = 0; i < dataList.Count; i++)
                                {
                                    if (dataList[i].ExpenseID != null)
                                    {
                                        if (dataList[i].ExpenseID.Value == expenseId)
                                        {
                                            selectedIdx = i;
                                            pager.SetCurrentItem(i, true);
                                            return;
                                        }
                                    }
                                }

                                // Fallback: the first card whose ExpenseID is null or zero.
                                // Example: ExpenseIDs [5, 0, 8], current index 0, request 9 → no
                                // match, 5 ≠ 9, so index 1 is selected.
                                for (var i = 0; i < dataList.Count; i++)
                                {
                                    if (dataList[i].ExpenseID != null)
                                    {
                                        if (dataList[i].ExpenseID.Value != 0)
                                        {
                                            continue;
                                        }
                                    }
                                    selectedIdx = i;
                                    pager.SetCurrentItem(i, true);
                                    return;
                                }

                                // When every card carries some other positive ExpenseID, the row
                                // is switched off as if by the user, and the callback receives
                                // null.
                                if (swh.Checked)
                                {
                                    swh.Checked = false;
                                    IsEnabled = swh.Checked;
                                    effectView.Visibility = IsEnabled ? ViewStates.Gone : ViewStates.Visible;
                                    SlideChangedCallback?.Invoke(this.type, GetSelectedData());
                                }
                            }
                        }
                    }

                }
            }
        }
    }

    /// <summary>
    /// RecyclerView adapter that creates one rounded, elevated CardView per record and, on bind,
    /// fills it with a single full-size layout.
    /// </summary>
    internal class VerifyMatchPagerAdapter2 : RecyclerView.Adapter
    {
        private List<VerifyDataEntity> dataList;
        private VerifyDataEntity targetData;
        private PossibleMatchesItemTypeEnum type;

        public VerifyMatchPagerAdapter2(List<VerifyDataEntity> dataList, VerifyDataEntity targetData, PossibleMatchesItemTypeEnum type)
        {
            this.dataList = dataList;
            this.targetData = targetData;
            this.type = type;
        }
        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var cardWidth = Tools.ConvertDpToPixel(30);
            var cardHeight = Tools.ConvertDpToPixel(6);//距离下面匹配项的距离
            var cardPadding = Tools.ConvertDpToPixel(10);
            var card = new AndroidX.CardView.Widget.CardView(parent.Context);
            card.Id = View.GenerateViewId();
            card.Radius = Tools.ConvertDpToPixel(4);
            card.SetCardBackgroundColor((int)Colour.C_F5F5F5.AndroidColor);
            card.CardElevation = Tools.ConvertDpToPixel(4);
            card.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // The card is kept on the holder so OnBindViewHolder can reach it directly; the
            // listener argument is passed as null.
            var holder = new VerifyMatchHolder(card, null);
            holder.card = card;
            return holder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vholder = holder as VerifyMatchHolder;
            // Recycled holders still carry children from an earlier bind, so they are cleared
            // before the new layout is added.
            vholder.card.RemoveAllViews();
            var contentLayout = new RelativeLayout(vholder.card.Context);
            contentLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            vholder.card.AddView(contentLayout);
            contentLayout.SetBackgroundColor(Android.Graphics.Color.Red);
        }

        public override int ItemCount => dataList?.Count ?? 0;
    }

    class VerifyMatchHolder : RecyclerView.ViewHolder
    {
        public AndroidX.CardView.Widget.CardView card { get; set; }
        public VerifyMatchHolder(View itemView, Action<int, VerifyMatchHolder, bool> listener) : base(itemView)
        {
        }
    }

    /// <summary>
    /// The adapter the strip actually uses: each page is a fragment built from one record plus the
    /// shared target and category, with fragment state tied to the given FragmentManager and
    /// Lifecycle.
    /// </summary>
    class VerifyMatchPagerAdapter : AndroidX.ViewPager2.Adapter.FragmentStateAdapter
    {
        private List<VerifyDataEntity> dataList;
        private VerifyDataEntity targetData;
        private PossibleMatchesItemTypeEnum type;

        public VerifyMatchPagerAdapter(AndroidX.Fragment.App.FragmentManager fm, AndroidX.Lifecycle.Lifecycle lc, List<VerifyDataEntity> dataList, VerifyDataEntity targetData, PossibleMatchesItemTypeEnum type) : base(fm, lc)
        {
            this.dataList = dataList;
            this.targetData = targetData;
            this.type = type;
        }

        /// <summary>
        /// A null list yields zero pages instead of throwing.
        /// </summary>
        public override int ItemCount => dataList?.Count ?? 0;

        public override AndroidX.Fragment.App.Fragment CreateFragment(int position)
        {
            var fragment = new VerifyMatchPagerFragment(type, dataList[position], targetData);
            return fragment;
        }

        public void ReloadItem(long id)
        {
            //重新创建
            NotifyDataSetChanged();
        }
    }
}

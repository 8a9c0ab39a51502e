/*
 * Lists the user's own expense reports in a RecyclerView and lets each row be selected, deleted or
 * submitted. MyReportAdapter builds each row in code, fills it from a ReportEntity, and decides
 * per row whether the report is empty and deletable or ready to submit. Those two flags are stored
 * on MyReportHolder. MyReportSwipeCallback reads the same flags to draw the swipe background and,
 * on a swipe, asks ReportController to delete or submit, then removes the row or rebinds it on
 * failure. In select mode a tap toggles the row's checkbox and SelectedIDs instead of raising
 * RowClick, and SelectAll applies the bind rules to the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.CoordinatorLayout.Widget;
using Android.Widget;
using Android.App;
using Android.OS;
using Android.Views;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using AndroidX.RecyclerView.Widget;
using Newtonsoft.Json;
using SharedCode.Controller;
using SharedCode.Entity;
using Fragment = AndroidX.Fragment.App.Fragment;
using SharedCode;
using SwipeRefreshLayout = AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout;

namespace ObviLin.Droid.Activities
{
    /// <summary>
    /// The list passed in is kept by reference, so DeleteRow also shrinks the caller's list. The
    /// refresh callback goes to CommonAdapter, which supplies selectMode, SelectedIDs and
    /// RefreshMenuList.
    /// </summary>
    class MyReportAdapter : CommonAdapter
    {
        /// <summary>
        /// Public because the swipe callback reads its Count after a row is removed.
        /// </summary>
        public List<ReportEntity> dataList;
        /// <summary>
        /// Raised only when the adapter is not in select mode.
        /// </summary>
        public event EventHandler<ReportEntity> RowClick;

        public MyReportAdapter(List<ReportEntity> dataList, Action refreshMenuListCallback) : base(refreshMenuListCallback)
        {
            this.dataList = dataList;
            // Each adapter starts with nothing selected.
            SelectedIDs = new List<long>();
        }

        /// <summary>
        /// Holders are recycled, so every value that any branch below sets (status text and colour,
        /// swipe flags, icons, checkbox) is reset or rewritten on each bind; otherwise a row would
        /// keep the previous report's state.
        /// </summary>
        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var itemHolder = holder as MyReportHolder;

            var data = dataList[position];
            itemHolder.ID = data.ID;

            string author = $"{data.UserFirstName} {data.UserLastName}";
            // The author's full name is appended to the title in grey at size 15.
            itemHolder.ReportTitle.TextFormatted = ObviLin.Droid.Common.Extension.TailAuthorName(data.ReportTitle2, author, Colour.C_888888, 15);

            var expenseCount = data.ExpenseCount;

            var total = Currency.GetCurrencyString(data.UserTotal, data.CountryLetterCode);

        
            // Key m_125 is used for counts above one and m_114 otherwise, so counts of 0 and 1
            // both take m_114.
            itemHolder.ExpenseCount.Text = $"{expenseCount} {(expenseCount > 1 ? Lang.Text("m_125") : Lang.Text("m_114"))}";
            itemHolder.Total.Text = $"{Lang.Text("m_298")}: {total}";
          

            itemHolder.canDelete = false;
            itemHolder.canMarkFin = false;

            // Commit rights come from either the accounting flag or the author flag; both swipe
            // actions need them.
            bool canCommit = (data.IsAccounting || data.CanAuthor);

            itemHolder.Status.Text = "";
            itemHolder.Status.SetTextColor(Android.Graphics.Color.Black);
            // Branches are tried in order and the first match wins. A report counts as empty only
            // with no expenses and no items, and only then can it be deleted. Example: 3 expenses,
            // commit rights and UserReportComplete false skips the first branch and matches the
            // second, so it can be swiped to submit and shows no status text.
            if (expenseCount == 0 && canCommit && data.ItemCount == 0) //Empty Report
            {
                itemHolder.canDelete = true;
                itemHolder.canMarkFin = false;
            }
            else if (canCommit && expenseCount > 0 && (!data.UserReportComplete || data.IsDeclined || (data.NeedsAttention == (int)ExpenseEntity.AttentionNeeded.HighRisk && !data.RequiresEdit))) //Report could be submitted
            {
                itemHolder.canDelete = false;
                itemHolder.canMarkFin = true;
            }
            else if (data.UserReportComplete && !data.IsDeclined && !data.IsApproved)
            {
                // A completed report that is neither declined nor approved gets m_262, replaced by
                // m_231 in red when it requires editing.
                itemHolder.Status.Text = Lang.Text("m_262");
                if (data.RequiresEdit)
                {
                    itemHolder.Status.Text = Lang.Text("m_231");
                    itemHolder.Status.SetTextColor(Android.Graphics.Color.Red);
                }
            }
            else if (data.IsApproved)
            {
                itemHolder.Status.Text = Lang.Text("m_023");
            }
            else
            {

                // Reached when nothing above matched, for example a declined report whose user has
                // no commit rights, or an incomplete, unapproved report without commit rights.
                itemHolder.Status.Text = Lang.Text("m_231");
                itemHolder.Status.SetTextColor(Android.Graphics.Color.Red);
            }


         
            // Icons are added on every bind, so the old ones must be cleared or they would pile up
            // as holders are reused.
            itemHolder.IconView.RemoveAllViews();
            // Every icon is 18dp square and shares these layout params.
            var iconSize = Tools.ConvertDpToPixel(18);
            var layoutParams = new LinearLayout.LayoutParams(iconSize, iconSize);


           

            // The declined and approved icons exclude each other, with declined taking precedence.
            // The attachment and comment icons are added after them.
            if (data.IsDeclined)
            {
                var iconImage = new ImageView(itemHolder.IconView.Context);
                iconImage.SetImageResource(Resource.Drawable.s_declined);
                iconImage.LayoutParameters = layoutParams;
                itemHolder.IconView.AddView(iconImage);
            }
            else if (data.IsApproved)
            {
                var iconImage = new ImageView(itemHolder.IconView.Context);
                iconImage.SetImageResource(Resource.Drawable.l_tick);
                iconImage.LayoutParameters = layoutParams;
                itemHolder.IconView.AddView(iconImage);
            }

            if (data.HasAttachments)
            {
                var iconImage = new ImageView(itemHolder.IconView.Context);
                iconImage.SetImageResource(Resource.Drawable.s_attachment);
                iconImage.LayoutParameters = layoutParams;
                itemHolder.IconView.AddView(iconImage);
            }

            if (data.HasComments)
            {

                var iconImage = new ImageView(itemHolder.IconView.Context);
                iconImage.SetImageResource(Resource.Drawable.s_comment);
                iconImage.LayoutParameters = layoutParams;
                itemHolder.IconView.AddView(iconImage);
            }



            // A checkbox is offered only when the row has a swipe action. Invisible rather than
            // Gone keeps the text aligned across rows.
            itemHolder.allowCheckbox = itemHolder.canDelete || itemHolder.canMarkFin;

            itemHolder.ChkBox.Visibility = itemHolder.allowCheckbox ? ViewStates.Visible : ViewStates.Invisible;

            // In select mode the checkbox gets a 15dp start margin and its check state comes from
            // SelectedIDs. Otherwise the margin is -30dp, equal to the 30dp checkbox width, so the
            // box sits entirely past the start edge.
            if (selectMode)
            {
                ((itemHolder.ChkBox.LayoutParameters as RelativeLayout.LayoutParams)).MarginStart = Tools.ConvertDpToPixel(15);
                itemHolder.ChkBox.Checked = SelectedIDs.Contains(itemHolder.ID);

            } else
            {
                ((itemHolder.ChkBox.LayoutParameters as RelativeLayout.LayoutParams)).MarginStart = -Tools.ConvertDpToPixel(30);
            }
        }

        /// <summary>
        /// Repeats the bind rules without a holder, so it selects exactly the rows that would show
        /// a checkbox. Clearing first keeps repeated calls from adding duplicate IDs. The rows are
        /// then redrawn so their checkboxes match, and the menu is refreshed.
        /// </summary>
        public override void SelectAll()
        {
            SelectedIDs.Clear();
            foreach (var item in dataList)
            {

                var expenseCount = item.ExpenseCount;

                bool canCommit = (item.IsAccounting || item.CanAuthor);

                bool canDelete = false;
                bool canMarkFin = false;
                if (expenseCount == 0 && canCommit && item.ItemCount == 0) //Empty Report
                {
                    canDelete = true;
                    canMarkFin = false;
                }
                else if (canCommit && expenseCount > 0) //Report could be submitted
                {
                    if (!item.UserReportComplete || item.IsDeclined || (item.NeedsAttention == (int)ExpenseEntity.AttentionNeeded.HighRisk && !item.RequiresEdit))
                    {
                        canDelete = false;
                        canMarkFin = true;
                    }
                }

                var allowCheckbox = canDelete || canMarkFin;

                if (allowCheckbox)
                {
                    SelectedIDs.Add(item.ID);
                }
            }
                
            NotifyDataSetChanged();
            RefreshMenuList();
        }

        /// <summary>
        /// Builds the row entirely in code. A RelativeLayout root holds the checkbox at the start,
        /// with a vertical LinearLayout to its end holding three lines: the title, then count and
        /// status, then total and icons.
        /// </summary>
        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {

            var padding = Tools.ConvertDpToPixel(2);

            var spacingVertical = Tools.ConvertDpToPixel(6);
            var spacingHorizontal = Tools.ConvertDpToPixel(20);

            var checkboxSize = Tools.ConvertDpToPixel(30);

            var rootLayout = new RelativeLayout(parent.Context);
            rootLayout.Id = View.GenerateViewId();
            var rootLayoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.MatchParent, RelativeLayout.LayoutParams.WrapContent);
            rootLayout.LayoutParameters = rootLayoutParam;
            rootLayout.SetPadding(0, 0, 0, 0);
            rootLayout.SetBackgroundColor(Colour.C_FAFAFA.AndroidColor);
            // The ripple colour applies in every state because the only state set is empty. The
            // content is the existing background colour and no mask is set.
            var rippleDrawable = new Android.Graphics.Drawables.RippleDrawable(
                   new Android.Content.Res.ColorStateList(new[] { new int[] { } },
                                                          new int[] { Colour.C_5CBDFF.AndroidColor }),
                   rootLayout.Background,
                   null);
            rootLayout.Background = rippleDrawable;




            // ColorStateList uses the first entry whose states match, so the checked entry must
            // come before the empty catch-all.
            int[][] myCheckboxStates = new int[][]
            {
                new int[] { Android.Resource.Attribute.StateChecked },
                new int[] { }
            };
            int[] myCheckboxColors = new int[]
            {
                Colour.C_5CBDFF.AndroidColor, // Color when checked
                Colour.C_9A9A9A.AndroidColor      // Default color
            };
            var myCheckboxTintList = new Android.Content.Res.ColorStateList(myCheckboxStates, myCheckboxColors);

            var chkBox = new CheckBox(parent.Context);
            chkBox.Id = View.GenerateViewId();
            rootLayoutParam = new RelativeLayout.LayoutParams(checkboxSize, checkboxSize);
            rootLayoutParam.AddRule(LayoutRules.CenterVertical);
            rootLayoutParam.AddRule(LayoutRules.AlignParentStart);
            // Starts hidden past the start edge, the same position that a bind outside select mode
            // uses.
            rootLayoutParam.MarginStart = -checkboxSize;
            chkBox.LayoutParameters = rootLayoutParam;
            chkBox.ButtonTintList = myCheckboxTintList;
            // Taps fall through to the row, so RowClickHandler toggles the box and keeps
            // SelectedIDs in step with it.
            chkBox.Clickable = false;
            rootLayout.AddView(chkBox);

            var layout = new LinearLayout(parent.Context);
            layout.Id = View.GenerateViewId();
            layout.Orientation = Orientation.Vertical;
            rootLayoutParam = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
            rootLayoutParam.SetMargins(spacingHorizontal, spacingVertical, spacingHorizontal, spacingVertical);
            // The content is anchored after the checkbox and stretched to the parent end, so it
            // shifts as the checkbox margin changes between modes.
            rootLayoutParam.AddRule(LayoutRules.EndOf, chkBox.Id);
            rootLayoutParam.AddRule(LayoutRules.AlignParentTop);
            rootLayoutParam.AddRule(LayoutRules.AlignParentEnd);
         
            layout.LayoutParameters = rootLayoutParam;
            rootLayout.AddView(layout);

            var lineOne = new LinearLayout(parent.Context);
            lineOne.Id = View.GenerateViewId();
            lineOne.Orientation = Orientation.Horizontal;
            lineOne.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lineOne.SetGravity(GravityFlags.CenterVertical);
            layout.AddView(lineOne);

            var reportTitle = new TextView(parent.Context);
            reportTitle.Id = View.GenerateViewId();
            reportTitle.SetPadding(padding, padding, padding, padding);
            reportTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 15);
            reportTitle.SetTypeface(Android.Graphics.Typeface.Default, Android.Graphics.TypefaceStyle.Bold);
            reportTitle.SetTextColor(Android.Graphics.Color.Black);
            reportTitle.TextAlignment = TextAlignment.TextStart;
            lineOne.AddView(reportTitle);

            var expenseLL = new LinearLayout(parent.Context);
            expenseLL.Id = View.GenerateViewId();
            expenseLL.Orientation = Orientation.Horizontal;
            expenseLL.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            expenseLL.SetGravity(GravityFlags.CenterVertical);
            layout.AddView(expenseLL);

            var expenseCount = new TextView(parent.Context);
            expenseCount.Id = View.GenerateViewId();
            var expenseCountParam = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            expenseCountParam.Weight = 1;
            expenseCount.LayoutParameters = expenseCountParam;
            expenseCount.SetPadding(padding, padding, padding, padding);
            expenseCount.SetTextColor(Android.Graphics.Color.Black);
            expenseCount.TextAlignment = TextAlignment.TextStart;
            expenseLL.AddView(expenseCount);

            var status = new TextView(parent.Context);
            status.Id = View.GenerateViewId();
            // Reuses the count's params (weight 1), so count and status split the line evenly. The
            // icon strip does the same on line two.
            status.LayoutParameters = expenseCount.LayoutParameters;
            status.SetPadding(padding, padding, padding, padding);
            status.SetTextColor(Android.Graphics.Color.Black);
            status.TextAlignment = TextAlignment.TextEnd;
            status.SetLines(1);
            expenseLL.AddView(status);

            var lineTwo = new LinearLayout(parent.Context);
            lineTwo.Id = View.GenerateViewId();
            lineTwo.Orientation = Orientation.Horizontal;
            lineTwo.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lineTwo.SetGravity(GravityFlags.CenterVertical);
            layout.AddView(lineTwo);

            var totalCount = new TextView(parent.Context);
            totalCount.Id = View.GenerateViewId();
            totalCount.SetPadding(padding, padding, padding, padding);
            totalCount.SetTextColor(Android.Graphics.Color.Black);
            totalCount.TextAlignment = TextAlignment.TextStart;
            lineTwo.AddView(totalCount);

            var iconView = new LinearLayout(parent.Context);
            iconView.Id = View.GenerateViewId();
            iconView.SetPadding(padding, padding, padding, padding);
            iconView.Orientation = Orientation.Horizontal;
            // Right-to-left ordering makes icons fill from the end of the line, so the first one
            // added sits at the far end.
            iconView.LayoutDirection = Android.Views.LayoutDirection.Rtl;
            iconView.LayoutParameters = expenseCount.LayoutParameters;
            lineTwo.AddView(iconView);

            MyReportHolder vh = new MyReportHolder(rootLayout.RootView, RowClickHandler);
            vh.ChkBox = chkBox;
            vh.ReportTitle = reportTitle;
            vh.ExpenseCount = expenseCount;
            vh.Status = status;
            vh.Total = totalCount;

            vh.IconView = iconView;
            return vh;
        }

        public override int ItemCount => dataList?.Count ?? 0;

      
        /// <summary>
        /// In select mode, taps on rows without a checkbox are ignored. Rows with one flip the box
        /// and add or remove the ID to match, then refresh the menu. Outside select mode the tapped
        /// report is raised through RowClick.
        /// </summary>
        public void RowClickHandler(int position, MyReportHolder vh)
        {
            var data= dataList[position];

            if (selectMode)
            {
                if (vh.allowCheckbox)
                {
                    vh.ChkBox.Checked = !vh.ChkBox.Checked;
                    if (vh.ChkBox.Checked)
                    {
                        SelectedIDs.Add(vh.ID);
                    } else
                    {
                        SelectedIDs.Remove(vh.ID);
                    }

                    RefreshMenuList();

                }
            } else
            {
                RowClick?.Invoke(this, data);

            }

        }

        /// <summary>
        /// Removes from the shared list and notifies a single removal, so only that row animates
        /// out.
        /// </summary>
        public void DeleteRow(int position)
        {
            dataList.RemoveAt(position);
            NotifyItemRemoved(position);
        }
    }

    /// <summary>
    /// The swipe flags and allowCheckbox are rewritten on every bind and read by the swipe callback
    /// and RowClickHandler.
    /// </summary>
    class MyReportHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder
    {
        public long ID { get; set; }
        public CheckBox ChkBox { get; set; }
        public TextView ReportTitle { set; get; }
        public TextView ExpenseCount { set; get; }
        public TextView Total { set; get; }

        public TextView Status { set; get; }

        public bool canDelete = false;
        public bool canMarkFin = false;


        public LinearLayout IconView { set; get; }
        
        /// <summary>
        /// The default is replaced on every bind.
        /// </summary>
        public bool allowCheckbox = true;

        public MyReportHolder(View itemView, Action<int, MyReportHolder> listener) : base(itemView)
        {
            itemView.Click += ((sender, e) =>
            {
                // LayoutPosition is read at click time, so a reused holder reports its current
                // row.
                listener(LayoutPosition, this);
            });
        }
    }

    class MyReportSwipeCallback : CommonSwipeCallback
    {
        MyReportAdapter adapter;
        MyReportPage page;


        /// <summary>
        /// Both swipe directions lead to the same action.
        /// </summary>
        public MyReportSwipeCallback(MyReportAdapter adapter, MyReportPage page) : base(0, ItemTouchHelper.Left | ItemTouchHelper.Right)
        {
            this.adapter = adapter;
            this.page = page;
        }

        public override void OnChildDraw(Android.Graphics.Canvas c, AndroidX.RecyclerView.Widget.RecyclerView recyclerView, AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
        {
            var vh = viewHolder as MyReportHolder;

            // A row with no action returns before both the base drawing and the coloured
            // background are drawn.
            if (!vh.canDelete && !vh.canMarkFin)
            {
                return;
            }

            base.OnChildDraw(c, recyclerView, viewHolder, dX, dY, actionState, isCurrentlyActive);

            if (vh.canDelete)
            {
                // Deletable rows get a red background labelled m_089; submittable rows get orange
                // labelled m_259.
                OnChildDraw(c, dX, viewHolder.ItemView, new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Red), null, Lang.Text("m_089"));
            } else if (vh.canMarkFin)
            {
                OnChildDraw(c, dX, viewHolder.ItemView, new Android.Graphics.Drawables.ColorDrawable(Colour.Orange.AndroidColor), null, Lang.Text("m_259"));
            }

        }

        /// <summary>
        /// A row with neither flag falls through both branches and makes no controller call. Both
        /// actions show a Loading for the page while the request runs.
        /// </summary>
        public override void OnSwiped(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder viewHolder, int direction)
        {
            var vh = viewHolder as MyReportHolder;

            if (vh.canDelete)
            {
                var controller = new ReportController();
                controller.DeleteReport(vh.ID.ToString(), () =>
                {
                    // The position is read when the callback fires. After removal, if at most one
                    // row is left, the page reloads the Current view.
                    adapter.DeleteRow(vh.BindingAdapterPosition);
                    if (adapter.dataList.Count <= 1)
                    {
                        page?.PopulateTable(MyReportViewType.Current, true);
                    }
                }, () =>
                {
                    // On failure, notifying a change rebinds the row, bringing the swiped view
                    // back into place.
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                }, new Loading(page));
            } else if (vh.canMarkFin)
            {
                var controller = new ReportController();
                controller.SubmitReport(vh.ID.ToString(), () =>
                {
                    adapter.DeleteRow(vh.BindingAdapterPosition);
                    if (adapter.dataList.Count <= 1)
                    {
                        page?.PopulateTable(MyReportViewType.Current, true);
                    }
                }, () =>
                {
                    adapter.NotifyItemChanged(vh.BindingAdapterPosition);
                }, new Loading(page));
            }


         
        }
    }
}

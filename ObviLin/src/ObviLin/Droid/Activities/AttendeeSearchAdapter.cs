/*
 * Drives a paged, searchable attendee list for a RecyclerView and returns the user's pick to the
 * hosting page. The constructor chooses the view and search scope from where the page was opened,
 * then hooks scrolling so that more pages load near the end of the list. PopulateTable is the
 * single loading path: it shows a null placeholder row, asks ExpenseController for the next page
 * using the shared pageInfo, and appends the results. RowSelected turns a tapped row into the
 * page's returnList and closes the page.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;
using Java.Lang;
using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using static Android.Views.View;

namespace ObviLin.Droid.Activities
{
   internal class AttendeeSearchAdapter : SelectAdapter
   {
      /// <summary>
      /// Hosting page; its pageFrom value selects both the search scope and what a tap does.
      /// </summary>
      public AttendeeSearchPage page;
      /// <summary>
      /// Loaded rows; a null entry is the temporary loading row that GetItemViewType reports as
      /// VIEW_TYPE_LOADING.
      /// </summary>
      public List<AttendeeEntity> dataList = new List<AttendeeEntity>();
      /// <summary>
      /// Paging and search state. Each load sends it to the controller and then replaces it with
      /// the returned one.
      /// </summary>
      private PageInfoEntity pageInfo;
      private readonly ExpenseController expenseController;
      private readonly AttendeeViewTypeEnum viewType;
      private readonly AttendeeSearchTypeEnum searchType;

      public AttendeeSearchAdapter(AttendeeSearchPage page)
      {
         this.page = page;

         // Any other pageFrom value leaves viewType and searchType at their enum defaults.
         if (page.pageFrom == "AttendeePage")
         {
            viewType = AttendeeViewTypeEnum.Both;
            searchType = AttendeeSearchTypeEnum.Both;
         }
         else if (page.pageFrom == "AttendeeEditPage_1")
         {
            viewType = AttendeeViewTypeEnum.Personal;
            searchType = AttendeeSearchTypeEnum.AttendeeGroups;
         }
         else if (page.pageFrom == "AttendeeEditPage_2")
         {
            viewType = AttendeeViewTypeEnum.Personal;
            searchType = AttendeeSearchTypeEnum.Attendees;
         }

         expenseController = new ExpenseController();

         dataList = new List<AttendeeEntity>();
         pageInfo = new PageInfoEntity();

         // Infinite scroll: loads the next page once the last fully visible row passes 80% of the
         // loaded count. For example, with 20 rows the limit is 16, so position 17 triggers a
         // load. IsLoading blocks repeat requests while one is running.
         this.page.dataListView.ScrollChange += (s, e) =>
         {
            if (!IsLoading)
            {
               int? lastVisible = ((LinearLayoutManager)this.page.dataListView.GetLayoutManager())?.FindLastCompletelyVisibleItemPosition();
               double? lastDisplayedItem = lastVisible == null ? null : (double?)lastVisible;
               double limit = dataList.Count * 0.8;

               // A null position (no layout manager) compares as false, so nothing loads.
               if (lastDisplayedItem > limit)
               {
                  if (pageInfo != null)
                  {
                     if (pageInfo.HasMorePage())
                     {
                        PopulateTable();
                     }
                  }
               }
            }
         };
      }

      /// <summary>
      /// Passing find starts a new search from page 1. Passing null continues with the current
      /// pageInfo, including its existing search string.
      /// </summary>
      public override async void PopulateTable(string find = null)
      {
         IsLoading = true;

         if (find != null)
         {
            dataList.Clear();
            NotifyDataSetChanged();
            pageInfo.SearchString = find;
            pageInfo.PageNumber = 1;
         }

         // Appends the placeholder row so a loading indicator shows while the request runs.
         dataList.Add(null);
         NotifyItemInserted(dataList.Count - 1);

         var result = await expenseController.GetAttendeeList(pageInfo, page.selectedAttendeeList, viewType, searchType, null, new Loading(page));

         // Removes the placeholder. After removal, Count equals the placeholder's old index, which
         // is why NotifyItemRemoved uses Count.
         dataList.RemoveAt(dataList.Count - 1);
         NotifyItemRemoved(dataList.Count);

         dataList.AddRange(result.returnList);
         NotifyDataSetChanged();

         // Takes the server's paging state and moves it on to the next page, so the next
         // scroll-triggered call fetches new rows.
         pageInfo = result.pageInfo;
         pageInfo.SetNextPageStart();

         IsLoading = false;

         // Shows the no-data message only when the finished load leaves the list empty.
         if (dataList.Count > 0)
         {
            page.HideNoData();
         }
         else
         {
            page.ShowNoData(Resource.String.generic_no_data);
         }
      }

      /// <summary>
      /// Full reload. A fresh PageInfoEntity also drops any previous search string.
      /// </summary>
      public void RefreshTable()
      {
         pageInfo = new PageInfoEntity();
         dataList.Clear();
         NotifyDataSetChanged();
         PopulateTable();
      }

      public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
      {
         if (holder is AttendeeSearchHolder)
         {
            var myHolder = holder as AttendeeSearchHolder;
            
            // Binds only real rows. Placeholder rows are skipped by the holder type check above.
            var item = dataList[position];

            myHolder.ID = item.ItemID;
            myHolder.Title.Text = item.Name;
            myHolder.SubTitle.Text = item.GetFieldValueString();
            // Hides the subtitle when the item has no field values to show.
            myHolder.SubTitle.Visibility = string.IsNullOrWhiteSpace(myHolder.SubTitle.Text) ? ViewStates.Gone : ViewStates.Visible;
            myHolder.ImgSelected.Visibility = item.Selected ? ViewStates.Visible : ViewStates.Gone;

            int itemIcon;
            // ItemType 1 gets a person icon and any other type a group icon. The Private flag
            // picks the private variant of either.
            if (item.ItemType == 1)
            {
               itemIcon = item.Private ? Resource.Drawable.profile_private : Resource.Drawable.profile;
            }
            else
            {
               itemIcon = item.Private ? Resource.Drawable.group_primary_private : Resource.Drawable.group_primary;
            }

            myHolder.ImgIcon.SetImageResource(itemIcon);
         }
      }

      /// <summary>
      /// Builds each row in code: a 28dp icon at the start, a check mark at the end that stays
      /// hidden until bound as selected, and a title/subtitle column between them.
      /// </summary>
      public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder InitViewHolder(ViewGroup parent)
      {
         int p2dp = Tools.ConvertDpToPixel(2);
         int m5dp = Tools.ConvertDpToPixel(5);
         int m10dp = Tools.ConvertDpToPixel(10);
         int m15dp = Tools.ConvertDpToPixel(15);
         int m20dp = Tools.ConvertDpToPixel(20);
         int m30dp = Tools.ConvertDpToPixel(30);

         RelativeLayout mainLayout = new RelativeLayout(parent.Context);
         mainLayout.Id = View.GenerateViewId();
         RelativeLayout.LayoutParams mainLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
         mainLayout.LayoutParameters = mainLayoutParam;
         mainLayout.SetPadding(0, 0, 0, 0);
         mainLayout.Background = ObviLin.Droid.Common.PTools.GetRippleBackground(Colour.C_FAFAFA.AndroidColor, Colour.C_5CBDFF.AndroidColor, 4);
         
         ImageView imgIcon = new ImageView(parent.Context);
         imgIcon.Id = View.GenerateViewId();
         int iconXY = Tools.ConvertDpToPixel(28);
         mainLayoutParam = new RelativeLayout.LayoutParams(iconXY, iconXY);
         mainLayoutParam.AddRule(LayoutRules.AlignParentStart);
         mainLayoutParam.AddRule(LayoutRules.CenterVertical);
         mainLayoutParam.SetMargins(m20dp, 0, m10dp, 0);
         imgIcon.LayoutParameters = mainLayoutParam;
         mainLayout.AddView(imgIcon);

         ImageView imgMore = new ImageView(parent.Context);
         imgMore.Id = View.GenerateViewId();
         imgMore.SetImageResource(ObviLin.Droid.Resource.Drawable.ic_check);
         imgMore.ImageTintList = Common.PTools.GetColorStateList(Colour.C_5CBDFF.AndroidColor);
         mainLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
         mainLayoutParam.AddRule(LayoutRules.AlignParentEnd);
         mainLayoutParam.AddRule(LayoutRules.CenterVertical);
         mainLayoutParam.SetMargins(0, m15dp, m20dp, m15dp);
         imgMore.LayoutParameters = mainLayoutParam;
         imgMore.Visibility = ViewStates.Gone;
         mainLayout.AddView(imgMore);

         LinearLayout textLayout = new LinearLayout(parent.Context);
         mainLayoutParam = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
         mainLayoutParam.AddRule(LayoutRules.EndOf, imgIcon.Id);
         mainLayoutParam.AddRule(LayoutRules.StartOf, imgMore.Id);
         textLayout.Orientation = Orientation.Vertical;
         textLayout.LayoutParameters = mainLayoutParam;
         // These margins go on the params object already assigned to textLayout, so they still
         // take effect.
         mainLayoutParam.SetMargins(m10dp, m15dp, m20dp, m15dp);
         mainLayout.AddView(textLayout);
         
         TextView title = new TextView(parent.Context);
         title.SetTextSize(Android.Util.ComplexUnitType.Dip, 16);
         title.SetTextColor(Android.Graphics.Color.Black);
         title.TextAlignment = TextAlignment.ViewStart;
         textLayout.AddView(title);

         TextView subTitle = new TextView(parent.Context);
         subTitle.SetTextColor(Colour.C_888888.AndroidColor);
         textLayout.AddView(subTitle);

         // RowSelected becomes the holder's tap listener, so taps arrive as adapter positions.
         var holder = new AttendeeSearchHolder(mainLayout.RootView, RowSelected);

         holder.ImgIcon = imgIcon;
         holder.Title = title;
         holder.SubTitle = subTitle;
         holder.ImgSelected = imgMore;

         return holder;
      }

      public override int ItemCount
      {
         get
         {
            return dataList?.Count ?? 0;
         }
      }

      /// <summary>
      /// The null placeholder added by PopulateTable is the only source of loading rows.
      /// </summary>
      public override int GetItemViewType(int position)
      {
         if (dataList[position] != null)
         {
            return VIEW_TYPE_ITEM;
         }
         else
         {
            return VIEW_TYPE_LOADING;
         }
      }

      /// <summary>
      /// Taps on the placeholder row are ignored.
      /// </summary>
      public override void RowSelected(int position)
      {
         var item = dataList[position];
         if (item != null)
         {
            // On the main attendee page, a tap opens a popup with the item's details and actions
            // instead of returning straight away.
            if (page.pageFrom == "AttendeePage")
            {
               List<PopupAction> popupActionList = new List<PopupAction>();
               // The view-details action is offered only for private items, and only when the
               // session allows private attendees.
               if (item.Private && Session.AllowPrivateAttendees)
               {
                  popupActionList.Add(Popup.AlertAction(item.ItemType == 1 ? Resource.String.attendee_view_profile : Resource.String.attendee_view_group, item.ItemID, (id) =>
                  {
                     // The action looks up the item again by ItemID in the current dataList at the
                     // moment it is chosen.
                     AttendeeEntity i = dataList.Where(w => w.ItemID == id).FirstOrDefault();
                     page.EditItem(i.ID, i.ItemType);
                  }));
               }
               popupActionList.Add(Popup.AlertAction(Resource.String.generic_select, item.ItemID, (id) =>
               {
                  List<AttendeeEntity> r = new List<AttendeeEntity>();
                  AttendeeEntity i = dataList.Where(w => w.ItemID == id).FirstOrDefault();  

                  // Selecting a group (ItemType 2) returns its members rather than the group entry
                  // itself.
                  if (i.ItemType == 2)
                  {
                     i.MemberList.ForEach(m => { r.Add(m); });
                  }
                  else
                  {
                     r.Add(i);
                  }

                  page.returnList = r;

                  page.Finish();
               }));

               // Popup text: the name, a blank line, then field name/value pairs for a person or
               // member names for a group.
               List<string> infoLines = new List<string>() { item.Name, "" };
               if (item.ItemType == 1)
               {
                  foreach (AttendeeFieldValueEntity e in item.FieldValueList)
                  {
                     infoLines.Add(e.FieldName + ": " + e.FieldValue);
                  }
               }
               else
               {
                  foreach (AttendeeEntity e in item.MemberList)
                  {
                     infoLines.Add(e.Name ?? "");
                  }
               }

               Popup.Action(string.Join("\n", infoLines.ToArray()), popupActionList.ToArray());
            }
            else if (page.pageFrom == "AttendeeEditPage_1" || page.pageFrom == "AttendeeEditPage_2")
            {
               var result = new List<AttendeeEntity>() { item };

               page.returnList = result;

               page.Finish();
            }
         }
      }
   }

   /// <summary>
   /// Row holder for attendee items. It adds the icon view to what SelectViewHolder provides.
   /// </summary>
   internal class AttendeeSearchHolder : SelectViewHolder
   {
      public AttendeeSearchHolder(View itemView, Action<int> listener) : base(itemView, listener)
      {
      }

      public ImageView ImgIcon { get; set; }
   }
}

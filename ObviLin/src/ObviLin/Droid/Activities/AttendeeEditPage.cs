/*
 * Android screen for adding or editing one attendee record, which is either a group or a person
 * depending on the int type in the intent; an id of 0 means a new record. OnCreate reads the
 * intent and calls LoadItem, which awaits the record from ExpenseController and then builds every
 * view in code: the name field, custom field inputs, an add row, a RecyclerView run by
 * AttendeeEditAdapter, an empty-list label and, for existing records, a delete label. The add icon
 * opens AttendeeSearchPage, and OnActivityResult merges its results into the record's lists. The
 * adapter and the page share the attendee object and the lblNoData and dataView fields. SaveItem
 * writes the inputs back and saves, and every Finish returns Ok carrying the need-update flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

using SharedCode;
using SharedCode.Controller;
using SharedCode.Entity;

using ObviLin.Droid.Common;
using ObviLin.Droid.Controls;

using Newtonsoft.Json;
using AndroidX.Core.Content;
using AndroidX.Core.Content.PM;

namespace ObviLin.Droid.Activities {
    /// <summary>
    /// Listing ScreenSize and Orientation in ConfigurationChanges stops Android from recreating the
    /// activity on those changes, so the views that LoadItem builds in code are kept and the record
    /// is not loaded again.
    /// </summary>
    [Activity(Theme = "@style/AppTheme", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    class AttendeeEditPage : CommonLinearLayoutActivity {

        /// <summary>
        /// Record id from the intent; 0 (the default when the extra is missing) means a new record,
        /// which picks the "add" titles and leaves out the delete label.
        /// </summary>
        long itemId;
        /// <summary>
        /// AttendeeViewTypeEnum value as an int; it picks titles, labels, which list the adapter
        /// shows and how search results are merged.
        /// </summary>
        int itemType;
        ExpenseController expenseController;

        IMenuItem btnSaveInBar;

        /// <summary>
        /// Public because AttendeeEditAdapter reads and edits its GroupList through the page
        /// reference.
        /// </summary>
        public AttendeeEntity attendee;
        InputItemTextField txtAttendeeName;
        /// <summary>
        /// Public so the adapter's PopulateTable can show it when the list is empty and hide it
        /// otherwise.
        /// </summary>
        public TextView lblNoData;
        AttendeeEditAdapter adapter;
        public RecyclerView dataView;

        /// <summary>
        /// The record is loaded only after the base setup has run, because LoadItem adds views to
        /// the layout that the base class provides.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState) {
            base.OnCreate(savedInstanceState);

            itemId = Intent.GetLongExtra(KEY_RequestID, 0);
            itemType = Intent.GetIntExtra(KEY_P1, 0);
            // Example: type Group with itemId 12 gets the group edit title; type Group with itemId
            // 0 gets the group add title. Any other type sets no title here.
            if(itemType == (int)AttendeeViewTypeEnum.Group) {
                SetTitle(itemId > 0 ? Resource.String.AttendeeEdit_GroupTitle : Resource.String.AttendeeAdd_GroupTitle);

            } else if(itemType == (int)AttendeeViewTypeEnum.Attendee) {
                SetTitle(itemId > 0 ? Resource.String.AttendeeEdit_PersonTitle : Resource.String.AttendeeAdd_PersonTitle);
            }

            expenseController = new ExpenseController();

            LoadItem(itemId, itemType);
        }

        #region OnCreateOptionsMenu
        public override bool OnCreateOptionsMenu(IMenu menu) {
            base.OnCreateOptionsMenu(menu);

            // The item id is generated at run time, so OnOptionsItemSelected matches on
            // btnSaveInBar.ItemId rather than on a constant.
            btnSaveInBar = menu.Add(0, View.GenerateViewId(), 1, Resource.String.m_242).SetIcon(Resource.Drawable.ic_tick_black_24dp);
            btnSaveInBar.SetShowAsAction(ShowAsAction.Always);
            // The save button starts disabled; EnableSaveButton turns it on once IsValidated
            // passes.
            SetEnabledAndAlpha(btnSaveInBar, false);
            return true;
        }
        #endregion OnCreateOptionsMenu

        #region OnOptionsItemSelected
        public override bool OnOptionsItemSelected(IMenuItem item) {
            if(item.ItemId == Android.Resource.Id.Home) {

                // When there are unsaved edits, the back arrow asks the user to save (SaveItem) or
                // leave (Finish); with no edits it closes at once.
                if(IsChanged()) {
                    Popup.Alert2(Resource.String.m_103,
                        Popup.AlertAction(Resource.String.m_242, SaveItem),
                        Popup.AlertAction(Resource.String.m_097, () => { Finish(); }, ActionStyle.Cancel),
                        0,
                        false);
                } else {
                    Finish();
                }
                // Returning true consumes the Home press so the base handler does not act on it a
                // second time.
                return true;

            } else if(item.ItemId == btnSaveInBar.ItemId) {

                // No return follows, so after SaveItem starts, the call also falls through to the
                // base handler.
                SaveItem();
            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion OnOptionsItemSelected

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a completed search with data is handled; a cancelled search leaves the record
            // unchanged.
            if(requestCode == REQUEST_AttendeeSearchPage && resultCode == Result.Ok && data != null) {
                // Each returned string is a JSON-serialised AttendeeEntity; they are turned back
                // into objects before merging.
                List<AttendeeEntity> resultList = data.GetStringArrayListExtra(KEY_AttendeeList).Select(JsonConvert.DeserializeObject<AttendeeEntity>).ToList();
                // The null-conditional makes the comparison false when the list is null, so a null
                // list and an empty list are both ignored.
                if(resultList?.Count > 0) {
                    if(itemType == (int)AttendeeViewTypeEnum.Group) {
                        foreach(AttendeeEntity item in resultList) {
                            // Adds only IDs not yet in the list. Example: GroupList holds IDs 3
                            // and 7 and the search returns 7 and 9, so only 9 is added.
                            if(attendee.GroupList.Where(w => w.ID == item.ID).Count() == 0) {
                                attendee.GroupList.Add(new AttendeeGroupEntity {
                                    ID = item.ID,
                                    GroupName = item.Name,
                                    Private = item.Private
                                });
                            }
                        }
                        // The adapter's list is rebuilt from GroupList so that the new entries
                        // appear as rows.
                        adapter.dataList = attendee.ConvertGroupList2AttendeeList();
                        adapter.PopulateTable();

                    } else if(itemType == (int)AttendeeViewTypeEnum.Attendee) {
                        foreach(AttendeeEntity item in resultList) {
                            if(attendee.MemberList.Where(w => w.ID == item.ID).Count() == 0) {
                                attendee.MemberList.Add(item);
                            }
                        }
                        // For a person, the adapter list is the MemberList object itself, so later
                        // removals in the adapter change the record directly.
                        adapter.dataList = attendee.MemberList;
                        adapter.PopulateTable();
                    }

                }
            }
        }

        /// <summary>
        /// Every close, whether after save, delete or back, reports Ok. The parent learns through
        /// KEY_NeedUpdateParent whether anything was changed.
        /// </summary>
        public override void Finish() {
            Intent intent = new Intent();
            intent.PutExtra(KEY_NeedUpdateParent, needUpdateParent);
            SetResult(Result.Ok, intent);
            base.Finish();
        }

        /// <summary>
        /// async void: it returns at the await and builds the UI when the controller answers. The
        /// layout's child order set here (name field first) is what SaveItem relies on.
        /// </summary>
        async void LoadItem(long itemId, int itemType) {
            attendee = await expenseController.GetAttendee(itemId, itemType);
            txtAttendeeName = new InputItemTextField(this, itemType == (int)AttendeeViewTypeEnum.Group ? Resource.String.AttendeeAdd_AttendeeName : Resource.String.AttendeeAdd_PersonName,
                true, false, attendee.Name, ValidateType.EmptyText, () => EnableSaveButton());
            // The name field is added before anything else, which puts it at the index that
            // SaveItem's loop skips.
            layout.AddView(txtAttendeeName);

            foreach(AttendeeFieldValueEntity item2 in attendee.FieldValueList) {
                // Only Optional and Required fields get an input. Fields in any other state get no
                // view, so SaveItem leaves their stored values as they are.
                if(item2.FieldState == FormBlockState.Optional || item2.FieldState == FormBlockState.Required) {
                    InputItemTextField oneField = new InputItemTextField(this, item2.FieldName, item2.FieldState == FormBlockState.Required, false, item2.FieldValue, ValidateType.EmptyText, () => EnableSaveButton());
                    layout.AddView(oneField);
                }
            }

            RelativeLayout addLayout = new RelativeLayout(this);
            addLayout.Id = View.GenerateViewId();
            addLayout.LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

            TextView lblAdd = new TextView(this);
            lblAdd.SetText(itemType == (int)AttendeeViewTypeEnum.Group ? Resource.String.AttendeeAdd_Title : Resource.String.AttendeeAdd_PersonAddGroup);
            lblAdd.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lblAdd.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            // The label margins reuse the name field's padding so its text lines up with the
            // inputs above it.
            lParams.SetMargins(txtAttendeeName.paddingLeft, txtAttendeeName.paddingTop, 0, 0);
            lParams.AddRule(LayoutRules.AlignTop);
            lblAdd.LayoutParameters = lParams;
            addLayout.AddView(lblAdd);

            ImageView imgAdd = new ImageView(this);
            imgAdd.SetImageResource(Resource.Drawable.ic_add_gray_24dp);
            lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lParams.SetMargins(0, 0, txtAttendeeName.paddingRight, 0);
            lParams.AddRule(LayoutRules.AlignParentEnd);
            // The plus icon sits at the row's end and is bottom-aligned with the label, so both
            // share one line.
            lParams.AddRule(LayoutRules.AlignBottom, lblAdd.Id);
            imgAdd.LayoutParameters = lParams;
            imgAdd.ImageTintList = PTools.GetColorStateList(Colour.C_5CBDFF.AndroidColor);
            addLayout.AddView(imgAdd);

            layout.AddView(addLayout);

            adapter = new AttendeeEditAdapter(this, itemType);

            dataView = new RecyclerView(this);
            dataView.Id = View.GenerateViewId();
            LinearLayoutManager layoutManager = new LinearLayoutManager(this);
            dataView.SetLayoutManager(layoutManager);
            DividerItemDecoration mDividerItemDecoration = new DividerItemDecoration(dataView.Context, layoutManager.Orientation);
            mDividerItemDecoration.Drawable = ContextCompat.GetDrawable(this, Resource.Drawable.divider);
            dataView.AddItemDecoration(mDividerItemDecoration);
            lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            dataView.LayoutParameters = lParams;
            dataView.SetAdapter(adapter);
            layout.AddView(dataView);

            lblNoData = new TextView(this);
            lblNoData.SetText(itemType == (int)AttendeeViewTypeEnum.Group ? Resource.String.AttendeeAdd_NoGroup : Resource.String.AttendeeAdd_NoPerson);
            lblNoData.SetTextColor(Colour.C_2B2B2B.AndroidColor);
            lblNoData.Gravity = GravityFlags.CenterHorizontal;
            lblNoData.Id = View.GenerateViewId();
            lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            lParams.SetMargins(0, txtAttendeeName.paddingTop, 0, txtAttendeeName.paddingTop);
            lblNoData.LayoutParameters = lParams;
            lblNoData.Visibility = ViewStates.Gone;

            layout.AddView(lblNoData);

            // Only an existing record (positive id) can be deleted; new records get no delete
            // label.
            if(itemId > 0) {
                TextView lblDelete = new TextView(this);
                lblDelete.SetText(itemType == (int)AttendeeViewTypeEnum.Group ? Resource.String.AttendeeEdit_Delete_Group : Resource.String.AttendeeEdit_Delete_Person);
                lblDelete.SetTextColor(Android.Graphics.Color.Red);
                lblDelete.Gravity = GravityFlags.CenterHorizontal;
                lblDelete.Id = View.GenerateViewId();
                lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                lParams.SetMargins(0, txtAttendeeName.paddingTop * 2, 0, txtAttendeeName.paddingTop);
                lblDelete.LayoutParameters = lParams;

                layout.AddView(lblDelete);

                lblDelete.Click += (s, e) => {
                    // The lambda uses the method's own itemId and itemType parameters, which match
                    // the fields.
                    DeleteItem(itemId, itemType);
                };
            }


            // Initial fill: a group record shows its converted GroupList, a person record shows
            // its MemberList.
            adapter.dataList = itemType == (int)AttendeeViewTypeEnum.Group ? attendee.ConvertGroupList2AttendeeList() : attendee.MemberList;
            adapter.PopulateTable();



            imgAdd.Click += (s, e) => {
                Intent intent = new Intent(this, typeof(AttendeeSearchPage));
                // KEY_P1 tells the search page which edit screen and type opened it.
                intent.PutExtra(KEY_P1, $"AttendeeEditPage_{itemType}"); // AttendeeEditPage_1 AttendeeEditPage_2
                if(itemType == (int)AttendeeViewTypeEnum.Group) {
                    // For a group record, only the ID of each GroupList entry is sent, wrapped in
                    // an AttendeeEntity whose ItemType is Attendee; for a person, each member is
                    // serialised whole.
                    intent.PutStringArrayListExtra(KEY_AttendeeList, attendee.GroupList?.Select(f => JsonConvert.SerializeObject(new AttendeeEntity { ID = f.ID, ItemType = (int)AttendeeViewTypeEnum.Attendee })).ToList());

                } else if(itemType == (int)AttendeeViewTypeEnum.Attendee) {
                    intent.PutStringArrayListExtra(KEY_AttendeeList, attendee.MemberList?.Select(f => JsonConvert.SerializeObject(f)).ToList());
                }

                StartActivityForResult(intent, REQUEST_AttendeeSearchPage);
            };

            // Sets the first save-button state once all inputs exist; after that, each field's
            // change callback calls it again.
            EnableSaveButton();
        }

        void SaveItem() {
            // Invalid input leaves the page open; the button is disabled before the async save so
            // it cannot be tapped again while the request runs.
            if(!IsValidated()) {
                return;
            }
            SetEnabledAndAlpha(btnSaveInBar, false);

            attendee.Name = txtAttendeeName.GetValue();
            attendee.ItemType = itemType;
            // Every saved record is marked private.
            attendee.Private = true;
            // Starts at 1 to skip the first child, which is the name field when the layout holds
            // nothing before LoadItem, and stops before the last child, which is the no-data or
            // delete label. Children that are not InputItemTextField are skipped by the cast.
            for(int i = 1; i < layout.ChildCount - 1; i++) {
                View o = layout.GetChildAt(i);
                InputItemTextField inputField = o as InputItemTextField;

                if(inputField != null) {
                    // A custom field value is matched by name to the first FieldValueList entry
                    // with that name; if two entries share a name, only the first is updated.
                    AttendeeFieldValueEntity valueEntity = attendee.FieldValueList.Where(w => w.FieldName == inputField.GetName()).FirstOrDefault();
                    if(valueEntity != null) {
                        valueEntity.FieldValue = inputField.GetValue();
                    }
                }
            }

            expenseController.SaveAttendee(attendee, (id) => {
                // A positive id means the save worked: the parent is marked for refresh and the
                // page closes. Otherwise the page stays open.
                if(id > 0) {
                    needUpdateParent = true;
                    Finish();
                }

            }, new Loading(this));
        }

        void DeleteItem(long itemId, int itemType) {
            // Confirmation dialog: the first action does nothing, and only the second awaits the
            // delete. The page closes only when the controller returns true.
            Popup.Alert2(Lang.Text("m_355"),
                Popup.AlertAction(Lang.Text("m_174"), (Action)null),
                Popup.AlertAction(Lang.Text("m_089"), async () => {
                    if(await expenseController.DeleteAttendee(itemId, itemType, null, new Loading(this))) {
                        needUpdateParent = true;
                        Finish();
                    }
                }, Colour.Red, ActionStyle.Cancel),

                itemType == (int)AttendeeViewTypeEnum.Group ? Lang.Text("m_747") : Lang.Text("m_750"),
                false);

        }

        public void EnableSaveButton() {
            // Called from every input's change callback, so the button follows validation as the
            // user types.
            SetEnabledAndAlpha(btnSaveInBar, this.IsValidated());
        }
    }

    /// <summary>
    /// Lists the entries linked to the record being edited and removes one when its row is tapped.
    /// </summary>
    class AttendeeEditAdapter : SelectAdapter {
        public AttendeeEditPage page;
        public List<AttendeeEntity> dataList;

        readonly int itemType;

        public AttendeeEditAdapter(AttendeeEditPage page, int itemType) {
            // The type is swapped: a Group page gets an adapter typed Attendee, and any other page
            // gets one typed Group. Only rows whose ItemType equals this value can be removed.
            this.itemType = itemType == (int)AttendeeViewTypeEnum.Group ? (int)AttendeeViewTypeEnum.Attendee : (int)AttendeeViewTypeEnum.Group;
            this.page = page;
        }

        /// <summary>
        /// The find argument is not used. A null or empty list shows the page's no-data label.
        /// </summary>
        public override void PopulateTable(string find = null) {
            NotifyDataSetChanged();
            page.lblNoData.Visibility = dataList?.Count > 0 ? ViewStates.Gone : ViewStates.Visible;
            page.dataView.Invalidate();
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position) {
            if(holder is AttendeeSearchHolder) {
                AttendeeSearchHolder vHolder = (AttendeeSearchHolder)holder;

                AttendeeEntity item = dataList[position];
                // The holder stores ItemID, not ID; ID is what RowSelected and DeleteAttendee use.
                vHolder.ID = item.ItemID;
                vHolder.Title.Text = item.Name;
                vHolder.SubTitle.Text = item.GetFieldValueString();
                // The subtitle is collapsed when the field summary is blank, so title-only rows
                // stay short.
                vHolder.SubTitle.Visibility = string.IsNullOrWhiteSpace(vHolder.SubTitle.Text) ? ViewStates.Gone : ViewStates.Visible;
                vHolder.ImgSelected.Visibility = item.Selected ? ViewStates.Visible : ViewStates.Gone;
                // AttendeeViewTypeEnum.Group
                if(item.ItemType == (int)AttendeeViewTypeEnum.Group) {
                    vHolder.ImgIcon.SetImageResource(item.Private ? Resource.Drawable.ic_private_account_group : Resource.Drawable.ic_public_account_group);
                    // AttendeeViewTypeEnum.Attendee
                } else {
                    vHolder.ImgIcon.SetImageResource(item.Private ? Resource.Drawable.ic_private_attendee_purple : Resource.Drawable.ic_public_attendee_purple);
                }
            }
        }

        /// <summary>
        /// Builds one row: a 28dp icon at the start, a hidden tick at the end, and a vertical title
        /// and subtitle column placed between the two.
        /// </summary>
        public override RecyclerView.ViewHolder InitViewHolder(ViewGroup parent) {
            int padding_Small = Tools.ConvertDpToPixel(2);
            int padding_Medium = Tools.ConvertDpToPixel(5);
            int padding_Level2 = Tools.ConvertDpToPixel(10);
            int padding_Level3 = Tools.ConvertDpToPixel(15);
            int padding_Large = Tools.ConvertDpToPixel(20);
            int padding_XLarge = Tools.ConvertDpToPixel(30);

            RelativeLayout mainLayout = new RelativeLayout(parent.Context);
            mainLayout.Id = View.GenerateViewId();
            RelativeLayout.LayoutParams lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            mainLayout.LayoutParameters = lParams;
            mainLayout.SetPadding(0, 0, 0, 0);
            mainLayout.Background = PTools.GetRippleBackground(Color.White, Colour.C_5CBDFF.AndroidColor);

            ImageView imgIcon = new ImageView(parent.Context);
            imgIcon.Id = View.GenerateViewId();
            int iconSize = Tools.ConvertDpToPixel(28f);
            lParams = new RelativeLayout.LayoutParams(iconSize, iconSize);
            lParams.AddRule(LayoutRules.AlignParentStart);
            lParams.AddRule(LayoutRules.CenterVertical);
            lParams.SetMargins(padding_Large, 0, padding_Level2, 0);
            imgIcon.LayoutParameters = lParams;

            mainLayout.AddView(imgIcon);

            ImageView imgSelected = new ImageView(parent.Context);
            imgSelected.Id = View.GenerateViewId();
            imgSelected.SetImageResource(Resource.Drawable.ic_selected_purple);
            imgSelected.ImageTintList = PTools.GetColorStateList(Colour.C_5CBDFF.AndroidColor);
            lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lParams.AddRule(LayoutRules.AlignParentEnd);
            lParams.AddRule(LayoutRules.CenterVertical);
            lParams.SetMargins(0, padding_Level3, padding_Large, padding_Level3);
            imgSelected.LayoutParameters = lParams;
            imgSelected.Visibility = ViewStates.Gone;

            mainLayout.AddView(imgSelected);

            LinearLayout linearLayout = new LinearLayout(parent.Context);
            lParams = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
            lParams.AddRule(LayoutRules.EndOf, imgIcon.Id);
            lParams.AddRule(LayoutRules.StartOf, imgSelected.Id);
            lParams.SetMargins(padding_Level2, padding_Level3, padding_Large, padding_Level3);
            linearLayout.LayoutParameters = lParams;
            linearLayout.Orientation = Orientation.Vertical;
            mainLayout.AddView(linearLayout);

            TextView txtTitle = new TextView(parent.Context);
            txtTitle.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            txtTitle.SetTextColor(Color.Black);
            txtTitle.TextAlignment = TextAlignment.ViewStart;
            linearLayout.AddView(txtTitle);

            TextView txtSubTitle = new TextView(parent.Context);
            txtSubTitle.SetTextColor(Colour.C_888888.AndroidColor);
            linearLayout.AddView(txtSubTitle);

            // RowSelected is handed to the holder as the tap handler for the row.
            var vHolder = new AttendeeSearchHolder(mainLayout.RootView, RowSelected) {
                ImgIcon = imgIcon,
                Title = txtTitle,
                SubTitle = txtSubTitle,
                ImgSelected = imgSelected
            };

            return vHolder;
        }

        public override int ItemCount => dataList?.Count ?? 0;

        public override int GetItemViewType(int position) {
            // A null entry gets the loading view type, so a placeholder row is drawn instead of a
            // bound item.
            if(dataList[position] != null) {
                return VIEW_TYPE_ITEM;
            } else {
                return VIEW_TYPE_LOADING;
            }
        }

        /// <summary>
        /// A tap on a row does not select it; it offers to remove that row's entry.
        /// </summary>
        public override void RowSelected(int position) {
            AttendeeEntity item = dataList[position];
            if(item != null) {
                DeleteAttendee(new List<long> { item.ID });

            }
        }

        public void DeleteAttendee(List<long> idList, Action<bool> callback = null) {
            // Finds the first entry whose ID is in the list and whose ItemType equals the
            // adapter's swapped type. If none matches, no sheet is shown and the callback is never
            // called.
            AttendeeEntity item = dataList.Where(w => idList.Contains(w.ID) && w.ItemType == itemType).FirstOrDefault();
            if(item != null) {
                List<PopupAction> optItems = new List<PopupAction> {
                    Popup.AlertAction(itemType == (int)AttendeeViewTypeEnum.Group ? Resource.String.AttendeeEdit_RemoveGroup : Resource.String.AttendeeEdit_RemovePerson, idList, (ids) => {

                        // The entry is looked up again when the action runs, and the first match
                        // is removed from dataList.
                        AttendeeEntity removeItem = dataList.Where(w => ids.Contains(w.ID) && w.ItemType == itemType).FirstOrDefault();
                        this.dataList.Remove(removeItem);
                        // On a group page, dataList comes from GroupList, so the matching
                        // GroupList entry is also removed by ID, keeping the record in step with
                        // the rows.
                        if(itemType == (int)AttendeeViewTypeEnum.Attendee) {

                            AttendeeGroupEntity group = page.attendee.GroupList.Where(w => ids.Contains(w.ID)).FirstOrDefault();
                            page.attendee.GroupList.Remove(group);
                        }

                        // Refreshes the rows and the empty label, then reports success to any
                        // callback.
                        PopulateTable();
                        callback?.Invoke(true);
                    })
                };
                PopupAction cancelItem = Popup.AlertAction(Lang.Text("m_061"), () => { callback?.Invoke(false); }, null, ActionStyle.Cancel);

                // Action sheet titled with the entry's name, with one remove action and a cancel
                // action that reports false.
                Popup.Action(item.Name, optItems.ToArray(), cancelItem);
            }
        }
    }
}

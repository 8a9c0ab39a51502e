/*
 * Builds a side menu that is a dark vertical list of icon buttons, text labels and separators,
 * scrollable above a fixed help button at the bottom. MenuList owns the list and keeps every added
 * MenuButton and MenuLabel in id-keyed dictionaries, so callers can look them up later with GetBtn
 * and GetLbl. ShowMenu and HideMenu swap the layout rules relative to the view with id TopID, and
 * the changing-layout transition animates the move. Buttons hold their own badge counts, and
 * ShowBadgeOnBar totals them to pick the icon of an external menu item. RefreshSeparator must run
 * after buttons are added or shown and hidden, so that separators appear only between visible
 * groups.
 */
using System;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using ObviLin.Droid.Common;
using SharedCode;

namespace ObviLin.Droid.Controls
{
    /// <summary>
    /// The menu panel itself, meant to be placed in a RelativeLayout parent that also holds the
    /// view whose id is passed as topId.
    /// </summary>
    class MenuList : RelativeLayout
    {
        LinearLayout linear;
        /// <summary>
        /// Only the initial value; the constructor always replaces it with its width argument,
        /// which defaults to 200.
        /// </summary>
        int menuWidth = 210;

        /// <summary>
        /// Keyed by the id given to AddButton, so ids must be unique; Dictionary.Add throws
        /// ArgumentException on a duplicate.
        /// </summary>
        public Dictionary<string, MenuButton> menuBtns = new Dictionary<string, MenuButton>();
        public Dictionary<string, MenuLabel> menuLbls = new Dictionary<string, MenuLabel>();
        public bool removeOverlay = false;
        /// <summary>
        /// Read only by ToggleMenu, and set only by ShowMenu and HideMenu.
        /// </summary>
        bool IsMenuShowing = false;
        /// <summary>
        /// Anchor view id that every layout in ShowMenu, HideMenu and the constructor positions the
        /// panel below.
        /// </summary>
        int TopID;

        public MenuButton btnSelect;
        public MenuButton btnSelectAll;
        public MenuButton btnUnselectAll;
        public bool selectMode = false;

        KnowledgeCenterButton btnKnowledgeCenter;

        /// <summary>
        /// Starts with the same rules as HideMenu (EndOf topId), so a newly created menu is in its
        /// hidden position while IsMenuShowing is false.
        /// </summary>
        public MenuList(Context context, int topId, int width = 200) : base(context)
        {
            this.menuWidth = width;
            this.TopID = topId;

            Elevation = 10;
            SetBackgroundColor(Colour.C_2B2B2B.Alpha(0.95f).AndroidColor);
            var p = new LayoutParams(Tools.ConvertDpToPixel(width), LayoutParams.WrapContent);
            p.AddRule(LayoutRules.Below, topId);
            p.AddRule(LayoutRules.AlignParentBottom);
            p.AddRule(LayoutRules.EndOf, topId);
            this.LayoutParameters = p;
            // Only the Changing transition is enabled here, so the swaps of LayoutParameters in
            // ShowMenu and HideMenu are what get animated.
            this.LayoutTransition = new LayoutTransition();
            this.LayoutTransition.EnableTransitionType(LayoutTransitionType.Changing);

            // Added before the ScrollView because the ScrollView's Above rule needs this button's
            // generated Id.
            btnKnowledgeCenter = new KnowledgeCenterButton(context);
            this.AddView(btnKnowledgeCenter);

            var sv = new ScrollView(context);
            p = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            p.AddRule(LayoutRules.Above, btnKnowledgeCenter.Id);
            sv.LayoutParameters = p;
            this.AddView(sv);

            linear = new LinearLayout(context);
            linear.LayoutParameters = new LinearLayout.LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
            linear.Orientation = Android.Widget.Orientation.Vertical;
            sv.AddView(linear);
        }

        public void ToggleMenu()
        {
            if (IsMenuShowing)
                HideMenu();
            else
                ShowMenu();
        }

        /// <summary>
        /// Replaces EndOf TopID with AlignParentEnd, moving the panel against the parent's end
        /// edge; width and the Below and AlignParentBottom rules match HideMenu.
        /// </summary>
        public void ShowMenu()
        {
            btnKnowledgeCenter.Hidden = false;
            var p = new LayoutParams(Tools.ConvertDpToPixel(menuWidth), LayoutParams.WrapContent);
            p.AddRule(LayoutRules.Below, TopID);
            p.AddRule(LayoutRules.AlignParentBottom);
            p.AddRule(LayoutRules.AlignParentEnd);
            this.LayoutParameters = p;
            IsMenuShowing = true;
        }

        /// <summary>
        /// Goes back to the rules the constructor uses, placing the panel after the end of the
        /// TopID view instead of at the parent's end edge, and hides the help button.
        /// </summary>
        public void HideMenu()
        {
            btnKnowledgeCenter.Hidden = true;
            var p = new LayoutParams(Tools.ConvertDpToPixel(menuWidth), LayoutParams.WrapContent);
            p.AddRule(LayoutRules.Below, TopID);
            p.AddRule(LayoutRules.AlignParentBottom);
            p.AddRule(LayoutRules.EndOf, TopID);
            this.LayoutParameters = p;
            IsMenuShowing = false;
        }

        /// <summary>
        /// Appends a button, or inserts it right after the button whose ID equals afterButton, and
        /// registers it in menuBtns.
        /// </summary>
        public MenuButton AddButton(Context context, string id, int icon, string name, bool hide = false, bool selected = false, bool removeOverlayWhenSelected = false, string afterButton = null)
        {
            var btn = new MenuButton(context, id, icon, name, hide, selected, removeOverlayWhenSelected, this);

            if (!string.IsNullOrEmpty(afterButton))
            {
                // Scans for the afterButton id; pos ends at ChildCount when there is no match.
                int pos = 0;
                for (; pos < linear.ChildCount; pos++)
                {
                    if (linear.GetChildAt(pos) is MenuButton mb && mb.ID == afterButton)
                    {
                        break;
                    }
                }

                // Example: children [A, B, C] with afterButton "A" give pos 0, so the button goes
                // to index 1; with no match pos is 3 and Math.Min(4, 3) appends at the end.
                linear.AddView(btn, Math.Min(pos + 1, linear.ChildCount));
            }
            else
            {
                linear.AddView(btn);
            }

            menuBtns.Add(id, btn);
            return btn;
        }

        /// <summary>
        /// Adds three buttons that drive a selection mode; only btnSelect starts visible, and the
        /// other two swap visibility with each other while the mode is on.
        /// </summary>
        public void InitSelectButton(Context context, Action enableSelectMode, Action disableSelectMode, Action selectAllCallback, Action unselectAllCallback)
        {
            btnSelect = AddButton(context, "btnSelect", Resource.Drawable.menu_check, Lang.Text("m_247"), hide: false, selected: false, removeOverlayWhenSelected: true);
            btnSelectAll = AddButton(context, "btnSelectAll", Resource.Drawable.menu_select_all, Lang.Text("m_248"), hide: true, selected: false, removeOverlayWhenSelected: false);
            btnUnselectAll = AddButton(context, "btnUnselectAll", Resource.Drawable.menu_disable, Lang.Text("m_094"), hide: true, selected: false, removeOverlayWhenSelected: false);

            // Each tap flips selectMode and calls the matching caller action before the visual
            // change in HideCheckBox or ShowCheckBox.
            btnSelect.ClickAction(() =>
            {
                if (selectMode)
                {
                    selectMode = false;
                    disableSelectMode();
                    HideCheckBox();
                }
                else
                {
                    selectMode = true;
                    enableSelectMode();
                    ShowCheckBox();
                }
            });

            // After select-all only the unselect-all button stays visible, and the reverse happens
            // below, so exactly one of the pair shows during selection mode.
            btnSelectAll.ClickAction(() =>
            {
                selectAllCallback();
                btnSelectAll.Visibility = ViewStates.Gone;
                btnUnselectAll.Visibility = ViewStates.Visible;
            });

            btnUnselectAll.ClickAction(() =>
            {
                unselectAllCallback();
                btnSelectAll.Visibility = ViewStates.Visible;
                btnUnselectAll.Visibility = ViewStates.Gone;
            });
        }

        /// <summary>
        /// Does not set selectMode; the btnSelect handler sets it before calling this.
        /// </summary>
        public void ShowCheckBox()
        {
            btnSelect.Select();
            btnSelectAll.Visibility = ViewStates.Visible;
            btnUnselectAll.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Also clears selectMode, so callers can end selection mode from outside without going
        /// through the btnSelect click.
        /// </summary>
        public void HideCheckBox()
        {
            selectMode = false;
            btnSelect.Unselect();
            btnSelectAll.Visibility = ViewStates.Gone;
            btnUnselectAll.Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// The separator is a plain View, which RefreshSeparator counts as a group boundary rather
        /// than as an item.
        /// </summary>
        public View AddSeparator(Context context)
        {
            var v = new View(context);
            v.SetBackgroundColor(Colour.C_E4E4E4.AndroidColor);
            var p = new LayoutParams(LayoutParams.MatchParent, Tools.ConvertDpToPixel(1));
            p.SetMargins(0, Tools.ConvertDpToPixel(6), 0, Tools.ConvertDpToPixel(6));
            v.LayoutParameters = p;

            linear.AddView(v);
            return v;
        }

        /// <summary>
        /// Labels are stored in menuLbls and are TextViews, so RefreshSeparator counts them the
        /// same way as buttons when deciding whether a separator shows.
        /// </summary>
        public MenuLabel AddLabel(Context context, string id, string name, bool hide = false)
        {
            var tv = new MenuLabel(context);
            tv.Text = name;
            tv.SetTextColor(Colour.C_E4E4E4.AndroidColor);
            tv.Hidden = hide;
            var p = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            p.SetMargins(Tools.ConvertDpToPixel(15), Tools.ConvertDpToPixel(5), Tools.ConvertDpToPixel(10), Tools.ConvertDpToPixel(5));
            tv.LayoutParameters = p;

            linear.AddView(tv);
            menuLbls.Add(id, tv);
            return tv;
        }

        /// <summary>
        /// Is Executer after something changed on menu..
        /// Is Required call   after all menuButton and separator are added for avoid that a separator is orphan
        /// </summary>
        public void RefreshSeparator()
        {
            // Set when the group since the last separator has at least one visible button or
            // label.
            bool thereIsVisibleBtn = false;
            View LastSeparator = null;

            for (int i = 0; i < linear.ChildCount; i++)
            {
                var v = linear.GetChildAt(i);

                // MenuButton and TextView (and therefore MenuLabel) are items; any other child is
                // treated as a separator.
                if (v is MenuButton || v is TextView)
                {
                    if (v.Visibility == ViewStates.Visible)
                        thereIsVisibleBtn = true;
                }
                else
                {
                    // If the group just closed was empty, the separator before it is hidden too,
                    // so two separators never end up next to each other.
                    if (LastSeparator != null && !thereIsVisibleBtn)
                        LastSeparator.Visibility = ViewStates.Gone;

                    // A separator shows only when the group above it has a visible item. Example:
                    // [Sep, Btn, Sep, hidden Btn, Sep] ends with the first separator hidden, the
                    // second shown and the last hidden.
                    v.Visibility = thereIsVisibleBtn ? ViewStates.Visible : ViewStates.Gone;
                    LastSeparator = v;
                    thereIsVisibleBtn = false;
                }
            }

            // Hides a trailing separator when no visible item follows it.
            if (LastSeparator != null && !thereIsVisibleBtn)
                LastSeparator.Visibility = ViewStates.Gone;
        }

        public MenuButton GetBtn(string id)
        {
            return menuBtns.GetValueOrDefault(id);
        }

        public MenuLabel GetLbl(string id)
        {
            return menuLbls.GetValueOrDefault(id);
        }

        /// <summary>
        /// Sums badges across all buttons, split by each button's badgeImportant flag; does nothing
        /// when btnMenu is null.
        /// </summary>
        public void ShowBadgeOnBar(IMenuItem btnMenu)
        {
            if (btnMenu is null)
                return;

            int countImp = 0;
            int countNor = 0;
            foreach (var b in menuBtns)
            {
                if (b.Value.badgeImportant)
                    countImp = countImp + b.Value.badge;
                else
                    countNor = countNor + b.Value.badge;
            }

            // Important counts take precedence. Example: one normal button with badge 2 and one
            // important button with badge 1 give the red icon.
            if (countImp > 0)
                btnMenu.SetIcon(Resource.Drawable.perm_with_count_red);
            else if (countNor > 0)
                btnMenu.SetIcon(Resource.Drawable.perm_with_count_white);
            else
                btnMenu.SetIcon(Resource.Drawable.perm);
        }
    }

    /// <summary>
    /// One row of the menu: an icon, a label beside it, and a small count badge pinned to the
    /// icon's top-end corner.
    /// </summary>
    class MenuButton : RelativeLayout
    {
        ImageView ImgView;
        TextView TextLabel;
        TextView BadgeLabel;
        Action action;
        MenuList menuList;

        public string ID { get; set; }
        int Icon { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Current count; SetBadge either replaces it or adds to it.
        /// </summary>
        public int badge = 0;
        /// <summary>
        /// Overwritten by every SetBadge call, even when the count is zero; ShowBadgeOnBar uses it
        /// to choose which total the count goes into.
        /// </summary>
        public bool badgeImportant = false;
        bool removeOverlayWhenSelected;

        bool hidden = false;
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                hidden = value;
                this.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public MenuButton(Context context, string id, int icon, string name, bool hide, bool selected, bool removeOverlayWhenSelected, MenuList menuList) : base(context)
        {
            this.ID = id;
            this.Icon = icon;
            this.Name = name;
            this.removeOverlayWhenSelected = removeOverlayWhenSelected;
            this.menuList = menuList;

            var p4 = Tools.ConvertDpToPixel(4);
            var p5 = Tools.ConvertDpToPixel(5);
            var p10 = Tools.ConvertDpToPixel(10);
            var p15 = Tools.ConvertDpToPixel(15);

            LayoutParameters = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            SetPadding(0, p4, 0, p4);
            Visibility = ViewStates.Visible;
            // The colour chosen here becomes the ripple's content layer on the next lines, so the
            // initial selected look appears under the touch ripple.
            SetBackgroundColor(selected ? Colour.C_888888.Alpha(0.8f).AndroidColor : Color.Transparent);

            RippleDrawable rd = new RippleDrawable(new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_888888.AndroidColor }), this.Background, null);
            this.Background = rd;

            ImgView = new ImageView(context);
            ImgView.Id = View.GenerateViewId();
            if (icon > 0)
                ImgView.SetImageResource(icon);

            var pX = Tools.ConvertDpToPixel(30);
            RelativeLayout.LayoutParams lp = new RelativeLayout.LayoutParams(pX, pX);
            lp.AddRule(LayoutRules.CenterVertical);
            lp.SetMargins(p15, p5, p10, p5);
            ImgView.LayoutParameters = lp;
            ImgView.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor });
            this.AddView(ImgView);

            TextLabel = new TextView(context);
            TextLabel.Text = name;
            TextLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            TextLabel.SetTextColor(Color.White);
            lp = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.EndOf, ImgView.Id);
            lp.AddRule(LayoutRules.CenterVertical);
            TextLabel.LayoutParameters = lp;
            TextLabel.SetPadding(0, p5, p10, p5);
            this.AddView(TextLabel);

            BadgeLabel = new TextView(context);
            BadgeLabel.SetTextColor(Color.White);
            BadgeLabel.TextAlignment = TextAlignment.Center;
            BadgeLabel.SetLines(1);
            BadgeLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            // Starts Invisible; AddBadgeToButton switches it to Visible or Gone once SetBadge is
            // called.
            BadgeLabel.Visibility = ViewStates.Invisible;
            lp = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignTop, ImgView.Id);
            lp.AddRule(LayoutRules.AlignEnd, ImgView.Id);
            // Negative margins push the badge a little past the icon's top and end edges so that
            // it overlaps the corner.
            lp.MarginEnd = -Tools.ConvertDpToPixel(4);
            lp.TopMargin = -Tools.ConvertDpToPixel(2);
            BadgeLabel.LayoutParameters = lp;
            BadgeLabel.SetPadding(p5, 0, p5, 0);
            this.AddView(BadgeLabel);

            // This sets Visibility directly and leaves the Hidden backing field at false.
            if (hide)
                Visibility = ViewStates.Gone;
        }

        /// <summary>
        /// Stores the action for the parameterless overload and also subscribes it to Click; every
        /// call adds another Click handler.
        /// </summary>
        public void ClickAction(Action action)
        {
            this.action = action;

            Click += (s, e) =>
            {
                action();
            };
        }

        /// <summary>
        /// Runs the stored action without a tap, and does nothing if no action was set.
        /// </summary>
        public void ClickAction()
        {
            action?.Invoke();
        }

        public void Unselect()
        {
            SetBackgroundColor(Color.Transparent);
        }

        public void Select()
        {
            SetBackgroundColor(Colour.C_888888.Alpha(0.8f).AndroidColor);
        }

        public void ToggleButton()
        {
            Visibility = Visibility == ViewStates.Visible ? ViewStates.Gone : ViewStates.Visible;
        }

        public void ChangeName(string name)
        {
            TextLabel.Text = name;
        }

        /// <summary>
        /// Example: badge 3 with SetBadge(2, plus: true) gives 5; with plus false it gives 2.
        /// </summary>
        public void SetBadge(int i, bool plus = false, bool isImportant = true)
        {
            badge = plus ? badge + i : i;
            badgeImportant = isImportant;
            AddBadgeToButton(isImportant);
        }

        private void AddBadgeToButton(bool isImportant)
        {
            // Zero or negative counts hide the badge with Gone; otherwise the number is drawn on a
            // rounded pill that is red-toned when isImportant is true and grey otherwise.
            if (badge > 0)
            {
                BadgeLabel.Text = badge.ToString();
                var c = isImportant ? Colour.C_FF5555.AndroidColor : Colour.C_888888.AndroidColor;
                GradientDrawable gradientDrawable = new GradientDrawable(GradientDrawable.Orientation.TopBottom, new int[] { c, c });
                gradientDrawable.SetCornerRadius(Tools.ConvertDpToPixel(8));
                BadgeLabel.Background = gradientDrawable;
                BadgeLabel.Visibility = ViewStates.Visible;
            }
            else
                BadgeLabel.Visibility = ViewStates.Gone;
        }
    }

    /// <summary>
    /// TextView with a Hidden flag that maps to Gone or Visible, used for the menu's text labels.
    /// </summary>
    class MenuLabel : TextView
    {
        bool hidden = false;
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                hidden = value;
                this.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public MenuLabel(Context context) : base(context)
        {
        }
    }

    /// <summary>
    /// Help entry pinned to the bottom of the menu; MenuList sets its Hidden flag whenever the menu
    /// is shown or hidden.
    /// </summary>
    class KnowledgeCenterButton : RelativeLayout
    {
        bool hidden = false;
        public bool Hidden
        {
            get { return hidden; }
            set
            {
                hidden = value;
                this.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            }
        }

        public KnowledgeCenterButton(Context context) : base(context)
        {
            // The Id must exist before MenuList uses it in the ScrollView's Above rule.
            this.Id = View.GenerateViewId();
            var p2 = Tools.ConvertDpToPixel(2);
            var p4 = Tools.ConvertDpToPixel(4);
            var p5 = Tools.ConvertDpToPixel(5);
            var p8 = Tools.ConvertDpToPixel(8);
            var p10 = Tools.ConvertDpToPixel(10);
            var p15 = Tools.ConvertDpToPixel(15);

            var lp = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            lp.AddRule(LayoutRules.AlignParentBottom);
            lp.AddRule(LayoutRules.AlignParentStart);
            lp.AddRule(LayoutRules.AlignParentEnd);
            lp.SetMargins(p8, p8, p8, p8);
            this.LayoutParameters = lp;

            // An outer two-colour gradient with a dark inner layout inset by 2 on every side, so
            // only a thin gradient border shows.
            var cl = new GradientDrawable();
            cl.SetOrientation(GradientDrawable.Orientation.TlBr);
            cl.SetColors(new int[] { Colour.FromHex("FFD000", 1f).AndroidColor, Colour.FromHex("00AEEF", 1f).AndroidColor });
            cl.SetCornerRadius(Tools.ConvertDpToPixel(6));
            this.Background = cl;

            var linear = new RelativeLayout(context);
            lp = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);
            lp.SetMargins(p2, p2, p2, p2);
            linear.LayoutParameters = lp;

            cl = new GradientDrawable();
            cl.SetColors(new int[] { Colour.C_2B2B2B.Alpha(0.95f).AndroidColor, Colour.C_2B2B2B.Alpha(0.95f).AndroidColor });
            cl.SetCornerRadius(Tools.ConvertDpToPixel(6));
            linear.Background = cl;
            this.AddView(linear);

            var ImgView = new ImageView(context);
            ImgView.Id = View.GenerateViewId();
            ImgView.SetImageResource(Resource.Drawable.show_book);
            var pX = Tools.ConvertDpToPixel(30);
            RelativeLayout.LayoutParams lp2 = new RelativeLayout.LayoutParams(pX, pX);
            lp2.AddRule(LayoutRules.CenterVertical);
            lp2.SetMargins(p10, p8, p10, p8);
            ImgView.LayoutParameters = lp2;
            ImgView.ImageTintList = new ColorStateList(new int[][] { new int[] { } }, new int[] { Colour.C_5CBDFF.AndroidColor });
            linear.AddView(ImgView);

            var TextLabel = new TextView(context);
            TextLabel.Text = Lang.Text(Resource.String.knowledge_center);
            TextLabel.SetTextSize(Android.Util.ComplexUnitType.Dip, 14);
            TextLabel.SetTextColor(Color.White);
            lp2 = new RelativeLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            lp2.AddRule(LayoutRules.EndOf, ImgView.Id);
            lp2.AddRule(LayoutRules.CenterVertical);
            TextLabel.LayoutParameters = lp2;
            TextLabel.SetPadding(0, p5, p10, p5);
            linear.AddView(TextLabel);

            // A tap opens a fixed support web address through PTools.OpenURL, using the context
            // passed to the constructor.
            Click += (s, e) =>
            {
                PTools.OpenURL(context, "https://support.helpdesk.example");
            };
        }
    }
}

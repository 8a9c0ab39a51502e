// Stand-in for the Material Components library (Google.Android.Material.*): plain objects that keep state.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : FrameLayout
    {
        IMenu menu;
        IOnItemSelectedListener listener;
        int selectedItemId;

        public NavigationBarView(Context context) : base(context)
        {
        }

        public IMenu Menu
        {
            get { return menu ?? (menu = new MenuBuilder(Context)); }
        }

        public ColorStateList ItemIconTintList { get; set; }
        public ColorStateList ItemTextColor { get; set; }
        public int LabelVisibilityMode { get; set; }

        // Setting it selects the item as a tap does: the listener decides whether it is checked.
        public int SelectedItemId
        {
            get { return selectedItemId; }
            set
            {
                var item = Menu.FindItem(value);
                if (item != null)
                    SelectItem(item);
            }
        }

        public void SetOnItemSelectedListener(IOnItemSelectedListener listener)
        {
            this.listener = listener;
        }

        // For a host: a tap on an item.
        public bool SelectItem(IMenuItem item)
        {
            if (!item.IsEnabled)
                return false;
            bool selected = listener == null || listener.OnNavigationItemSelected(item);
            if (selected)
            {
                selectedItemId = item.ItemId;
                item.SetChecked(true);
            }
            return selected;
        }

        public interface IOnItemSelectedListener
        {
            bool OnNavigationItemSelected(IMenuItem item);
        }
    }
}

namespace Google.Android.Material.BottomNavigation
{
    using Google.Android.Material.Navigation;

    public class BottomNavigationView : NavigationBarView
    {
        public BottomNavigationView(Context context) : base(context)
        {
        }
    }

    public class LabelVisibilityMode : Java.Lang.Object
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;
    }
}

namespace Google.Android.Material.BottomSheet
{
    public class BottomSheetDialog : global::AndroidX.AppCompat.App.AppCompatDialog
    {
        public BottomSheetDialog(Context context, int theme) : base(context, theme)
        {
        }
    }
}

namespace Google.Android.Material.Snackbar
{
    // Show records the snackbar as the last one shown; it stays shown until dismissed.
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        public const int LengthShort = -1;
        public const int LengthLong = 0;

        public static Snackbar LastShown { get; private set; }

        Snackbar(View view, string text, int duration)
        {
            View = view;
            Text = text;
            Duration = duration;
        }

        public View View { get; }
        public string Text { get; private set; }
        public int Duration { get; }
        public int BackgroundTint { get; private set; }
        public bool IsShown { get; private set; }

        public static Snackbar Make(View view, string text, int duration)
        {
            // Only a null view throws here. The library also throws IllegalArgumentException for a
            // non-null view when it finds no suitable parent above it.
            if (view == null)
                throw new ArgumentException("No suitable parent found from the given view. Please provide a valid view.");
            return new Snackbar(view, text, duration);
        }

        public Snackbar SetText(string text)
        {
            Text = text;
            return this;
        }

        public Snackbar SetBackgroundTint(int color)
        {
            BackgroundTint = color;
            return this;
        }

        public void Show()
        {
            if (LastShown != null && LastShown != this)
                LastShown.IsShown = false;
            IsShown = true;
            LastShown = this;
        }

        public void Dismiss()
        {
            IsShown = false;
        }
    }
}

namespace Google.Android.Material.Tabs
{
    // Keeps its tabs and the selected one; selecting another tab raises TabSelected.
    public class TabLayout : HorizontalScrollView
    {
        readonly List<Tab> tabs = new List<Tab>();
        Tab selected;

        public TabLayout(Context context) : base(context)
        {
        }

        public int TabCount { get { return tabs.Count; } }
        public int SelectedTabPosition { get { return selected == null ? -1 : selected.Position; } }
        public ColorStateList TabIconTint { get; set; }
        public ColorStateList TabRippleColor { get; set; }

        public event EventHandler<TabSelectedEventArgs> TabSelected;

        public Tab NewTab()
        {
            return new Tab(this);
        }

        public void AddTab(Tab tab, int position, bool setSelected)
        {
            tabs.Insert(position, tab);
            if (setSelected)
                SelectTab(tab);
        }

        public Tab GetTabAt(int index)
        {
            return index >= 0 && index < tabs.Count ? tabs[index] : null;
        }

        public void SelectTab(Tab tab)
        {
            // Selecting the tab that is already selected does nothing here. The library reports
            // that to its listeners as a reselection.
            if (tab == selected)
                return;
            selected = tab;
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
        }

        /// <summary>
        /// Empty body: the colour is dropped, while the library repaints the selected-tab indicator
        /// with it.
        /// </summary>
        public void SetSelectedTabIndicatorColor(int color)
        {
        }

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout parent;

            internal Tab(TabLayout parent)
            {
                this.parent = parent;
            }

            public int Position { get { return parent.tabs.IndexOf(this); } }
            public int Icon { get; private set; }
            public bool IsSelected { get { return parent.selected == this; } }

            public Tab SetIcon(int resId)
            {
                Icon = resId;
                return this;
            }

            public void Select()
            {
                parent.SelectTab(this);
            }
        }

        public class TabSelectedEventArgs : EventArgs
        {
            public TabSelectedEventArgs(Tab tab)
            {
                Tab = tab;
            }

            public Tab Tab { get; }
        }
    }
}

namespace Google.Android.Material.FloatingActionButton
{
    internal class Placeholder
    {
    }
}

namespace Google.Android.Material.Slider
{
    internal class Placeholder
    {
    }
}

namespace Google.Android.Material.SwitchMaterial
{
    internal class Placeholder
    {
    }
}

namespace Google.Android.Material.TextField
{
    internal class Placeholder
    {
    }
}

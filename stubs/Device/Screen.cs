// Stands in for the phone's display and touch screen: reads what is visible as lines of text, and finds what a finger would touch.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ObviLin.Device
{
    /// <summary>Something on the screen: its printed line (or none), the texts it answers to, and what a touch does.</summary>
    sealed class Entry
    {
        public string Line;
        public readonly List<string> Keys = new List<string>();
        public View View;
        public Action Tap;
        public Action<string> Set;
        public RecyclerView List;
        public RecyclerView.ViewHolder Row;
    }

    /// <summary>Walks the visible views in order and collects the entries.</summary>
    sealed class ScreenWalk
    {
        public readonly List<Entry> Entries = new List<Entry>();

        // A text of several lines is printed on one line, its non-empty lines joined with " / ".
        static string Flat(string s)
        {
            var lines = (s ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0);
            return string.Join(" / ", lines);
        }

        Entry Add(string line, View view, params string[] keys)
        {
            var e = new Entry { Line = line, View = view };
            foreach (var k in keys)
            {
                if (!string.IsNullOrWhiteSpace(k))
                {
                    e.Keys.Add(Flat(k));
                }
            }
            Entries.Add(e);
            return e;
        }

        /// <summary>The nearest view a tap reaches: the view itself or the closest clickable parent.</summary>
        public static View Clickable(View v)
        {
            for (var p = v; p != null; p = p.Parent as View)
            {
                if (p.Clickable)
                {
                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// A clickable view laid over v (or over a parent of v) by a later child of the same parent,
        /// which takes a tap at v's spot as a transparent overlay does; null if none.
        /// </summary>
        public static View Over(View v)
        {
            for (var c = v; c?.Parent is ViewGroup parent; c = parent)
            {
                for (int i = parent.ChildCount - 1; i >= 0 && parent.GetChildAt(i) != c; i--)
                {
                    var over = parent.GetChildAt(i);
                    if (over.Visibility == ViewStates.Visible && over.Clickable && Covers(over, c))
                    {
                        return over;
                    }
                }
            }
            return null;
        }

        // Aligned to the view's top and bottom, and to its start and end or across the parent.
        static bool Covers(View over, View v)
        {
            // Only RelativeLayout alignment rules count as covering here. The overlay must align
            // its top and bottom to v's id, and also its start and end unless it is match_parent
            // wide. Android decides which view a tap reaches by laid-out bounds. So an overlay
            // placed by margins, in a FrameLayout, or over a view whose Id is not above zero is
            // not found by this check, though on a device it would take the tap.
            return v.Id > 0 && over.LayoutParameters is RelativeLayout.LayoutParams p
                && p.GetRule(LayoutRules.AlignTop) == v.Id && p.GetRule(LayoutRules.AlignBottom) == v.Id
                && (p.Width == ViewGroup.LayoutParams.MatchParent || p.GetRule(LayoutRules.AlignStart) == v.Id && p.GetRule(LayoutRules.AlignEnd) == v.Id);
        }

        static string Disabled(View v)
        {
            var c = Clickable(v);
            return c != null && !c.Enabled ? " (disabled)" : "";
        }

        public void Walk(View v)
        {
            if (v == null || v.Visibility != ViewStates.Visible)
            {
                return;
            }
            switch (v)
            {
                case Google.Android.Material.Navigation.NavigationBarView nav:
                    Navigation(nav);
                    return;
                case AndroidX.AppCompat.Widget.Toolbar toolbar:
                    Toolbar(toolbar);
                    break;
                case Google.Android.Material.Tabs.TabLayout tabs:
                    Tabs(tabs);
                    return;
                case AndroidX.ViewPager2.Widget.ViewPager2 pager:
                    var inner = pager.GetChildAt(0) as RecyclerView;
                    if (inner != null && pager.CurrentItem < inner.ViewHolders.Count)
                    {
                        Walk(inner.ViewHolders[pager.CurrentItem].ItemView);
                    }
                    return;
                case RecyclerView list:
                    Rows(list);
                    return;
                case Android.Webkit.WebView web:
                    Add("web: " + web.Url, web, web.Url);
                    return;
                case EditText edit:
                    Edit(edit);
                    return;
                case CompoundButton check:
                    string mark = check is Switch ? (check.Checked ? "(on) " : "(off) ") : check is RadioButton ? (check.Checked ? "(o) " : "( ) ") : (check.Checked ? "[x] " : "[ ] ");
                    Add(mark + Flat(check.Text) + Disabled(check), check, check.Text, check.ContentDescription);
                    return;
                case Button button:
                    Add("[" + Flat(button.Text) + "]" + Disabled(button), button, button.Text, button.ContentDescription);
                    return;
                case TextView text:
                    if (!string.IsNullOrWhiteSpace(text.Text))
                    {
                        Add(Flat(text.Text) + Disabled(text), text, text.Text, text.ContentDescription);
                    }
                    else if (!string.IsNullOrWhiteSpace(text.Hint))
                    {
                        // An empty text view shows its hint, as on Android.
                        Add("(" + Flat(text.Hint) + ")" + Disabled(text), text, text.Hint, text.ContentDescription);
                    }
                    return;
                case Spinner spinner:
                    Spinner(spinner);
                    return;
                case Android.Widget.SearchView search:
                    Add("search \"" + search.QueryHint + "\": " + search.Query, search, search.QueryHint).Set = s => search.SetQuery(s, false);
                    return;
                case AndroidX.AppCompat.Widget.SearchView search2:
                    Add("search \"" + search2.QueryHint + "\": " + search2.Query, search2, search2.QueryHint).Set = s => search2.SetQuery(s, false);
                    return;
                case SeekBar seek:
                    Add("slider: " + seek.Progress + "/" + seek.Max, seek, seek.ContentDescription).Set = s => seek.Drag(int.Parse(s));
                    return;
                case ProgressBar bar:
                    Add(bar.Indeterminate || bar.Progress == 0 ? "(busy)" : "(progress " + bar.Progress + "/" + bar.Max + ")", bar);
                    return;
                case ImageView image:
                    var name = image.ContentDescription ?? AppResources.Name(image.ImageResource);
                    if (image.Clickable || image.ContentDescription != null || Clickable(image) != null && !HasText(Clickable(image)))
                    {
                        Add("[image" + (name == null ? "" : " " + name) + "]" + Disabled(image), image, image.ContentDescription, AppResources.Name(image.ImageResource) ?? "[image]");
                    }
                    return;
            }
            if (v.ContentDescription != null && v.Clickable)
            {
                Add("[" + Flat(v.ContentDescription) + "]" + Disabled(v), v, v.ContentDescription);
            }
            if (v is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    if (!PastEdge(group, group.GetChildAt(i)))
                    {
                        Walk(group.GetChildAt(i));
                    }
                }
            }
        }

        // A view laid out after the end of a sibling that fills the width (a side menu slid out) lies past the screen's edge.
        static bool PastEdge(ViewGroup parent, View v)
        {
            // Only a RelativeLayout child placed EndOf or RightOf a sibling whose width is
            // match_parent counts as past the edge. Android clips by measured bounds, so views
            // pushed off screen by margins, translation or other layouts are still walked and
            // printed here.
            if (parent is not RelativeLayout || v.LayoutParameters is not RelativeLayout.LayoutParams p)
            {
                return false;
            }
            foreach (var rule in new[] { LayoutRules.EndOf, LayoutRules.RightOf })
            {
                int id = p.GetRule(rule);
                for (int i = 0; id > 0 && i < parent.ChildCount; i++)
                {
                    var sibling = parent.GetChildAt(i);
                    if (sibling.Id == id && sibling.LayoutParameters?.Width == ViewGroup.LayoutParams.MatchParent)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        static bool HasText(View v)
        {
            if (v is TextView t)
            {
                return !string.IsNullOrWhiteSpace(t.Text);
            }
            if (v is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    var c = g.GetChildAt(i);
                    if (c.Visibility == ViewStates.Visible && HasText(c))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void Edit(EditText edit)
        {
            string value = edit.Text;
            if (edit.TransformationMethod is Android.Text.Method.PasswordTransformationMethod && value.Length > 0)
            {
                // The mask keeps the length, one '*' per character. Android's password
                // transformation draws a dot for each character instead.
                value = new string('*', value.Length);
            }
            var e = Add("input \"" + Flat(edit.Hint) + "\": " + Flat(value) + (edit.Enabled ? "" : " (disabled)"), edit, edit.Hint, edit.ContentDescription);
            e.Set = s =>
            {
                if (!edit.Enabled)
                {
                    throw new DeviceException("the field \"" + Flat(edit.Hint) + "\" is disabled");
                }
                edit.Text = s;
                edit.SetSelection(s.Length);
            };
        }

        void Spinner(Spinner spinner)
        {
            var adapter = spinner.Adapter;
            string Text(int i)
            {
                var view = adapter?.GetView(i, null, spinner);
                return view is TextView t ? t.Text : view?.ToString();
            }
            string current = spinner.SelectedItemPosition >= 0 && adapter != null ? Text(spinner.SelectedItemPosition) : "";
            var e = Add("spinner: " + Flat(current), spinner, spinner.ContentDescription);
            e.Set = s =>
            {
                for (int i = 0; i < (adapter?.Count ?? 0); i++)
                {
                    if (string.Equals(Flat(Text(i)), s, StringComparison.OrdinalIgnoreCase))
                    {
                        spinner.SetSelection(i);
                        return;
                    }
                }
                throw new DeviceException("the list has no \"" + s + "\"");
            };
        }

        void Navigation(Google.Android.Material.Navigation.NavigationBarView nav)
        {
            var names = new List<string>();
            for (int i = 0; i < nav.Menu.Size(); i++)
            {
                var item = nav.Menu.GetItem(i);
                if (!item.IsVisible || string.IsNullOrEmpty(item.Title))
                {
                    continue;
                }
                names.Add((item.ItemId == nav.SelectedItemId ? "*" : "") + item.Title);
                var e = Add(null, nav, item.Title);
                e.Tap = () => nav.SelectItem(item);
            }
            Add("nav: " + string.Join(" | ", names), nav);
        }

        void Toolbar(AndroidX.AppCompat.Widget.Toolbar toolbar)
        {
            var names = new List<string>();
            for (int i = 0; i < toolbar.Menu.Size(); i++)
            {
                var item = toolbar.Menu.GetItem(i);
                if (!item.IsVisible)
                {
                    continue;
                }
                names.Add(item.Title ?? "(icon)");
                var e = Add(null, toolbar, item.Title);
                e.Tap = () => toolbar.PerformMenuItemClick(item);
            }
            if (!string.IsNullOrEmpty(toolbar.Title) || names.Count > 0)
            {
                Add("toolbar: " + Flat(toolbar.Title) + (names.Count > 0 ? " | menu: " + string.Join(" | ", names) : ""), toolbar, toolbar.Title);
            }
            // A menu item's action view (a search box) shows in the bar, the options menu's too.
            foreach (var menu in new[] { toolbar.Menu, toolbar.ActionBarMenu })
            {
                for (int i = 0; i < (menu?.Size() ?? 0); i++)
                {
                    if (menu.GetItem(i).IsVisible)
                    {
                        Walk(menu.GetItem(i).ActionView);
                    }
                }
            }
        }

        void Tabs(Google.Android.Material.Tabs.TabLayout tabs)
        {
            var names = new List<string>();
            for (int i = 0; i < tabs.TabCount; i++)
            {
                var tab = tabs.GetTabAt(i);
                string name = AppResources.Name(tab.Icon) ?? "tab " + (i + 1);
                names.Add((tab.IsSelected ? "*" : "") + name);
                var e = Add(null, tabs, name, "tab " + (i + 1));
                e.Tap = () => tab.Select();
            }
            Add("tabs: " + string.Join(" | ", names), tabs);
        }

        // A row is one line of its texts; a row holding lists or pages is walked as views.
        void Rows(RecyclerView list)
        {
            foreach (var holder in list.ViewHolders)
            {
                var row = holder.ItemView;
                if (row.Visibility != ViewStates.Visible)
                {
                    continue;
                }
                if (HasList(row))
                {
                    Walk(row);
                    continue;
                }
                var inner = new ScreenWalk();
                inner.Walk(row);
                var texts = inner.Entries.Where(x => x.Line != null).Select(x => x.Line).ToList();
                var e = Add("- " + string.Join(" | ", texts), row, texts.ToArray());
                foreach (var x in inner.Entries)
                {
                    e.Keys.AddRange(x.Keys);
                }
                e.List = list;
                e.Row = holder;
                foreach (var x in inner.Entries)
                {
                    x.Line = null;
                    x.List = list;
                    x.Row = holder;
                    Entries.Add(x);
                }
            }
        }

        static bool HasList(View v)
        {
            if (v is RecyclerView || v is AndroidX.ViewPager2.Widget.ViewPager2)
            {
                return true;
            }
            if (v is ViewGroup g)
            {
                for (int i = 0; i < g.ChildCount; i++)
                {
                    if (HasList(g.GetChildAt(i)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>A dialog: its title, its content, and the buttons of a platform alert.</summary>
        public void Dialog(Android.App.Dialog dialog)
        {
            Add("dialog: " + Flat(dialog.Title), null, dialog.Title);
            if (dialog is Android.App.DatePickerDialog date)
            {
                Add("date: " + new DateTime(date.Year, date.Month + 1, date.DayOfMonth).ToString("yyyy-MM-dd"), null, "date").Set = s =>
                {
                    var d = DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                    date.UpdateDate(d.Year, d.Month - 1, d.Day);
                };
                Add("[Cancel]", null, "Cancel").Tap = () => date.OnClick(date, (int)Android.Content.DialogButtonType.Negative);
                Add("[OK]", null, "OK").Tap = () => date.OnClick(date, (int)Android.Content.DialogButtonType.Positive);
                return;
            }
            if (dialog is Android.App.AlertDialog alert)
            {
                if (!string.IsNullOrEmpty(alert.Message))
                {
                    Add(Flat(alert.Message), null, alert.Message);
                }
                Walk(alert.View);
            }
            Walk(dialog.ContentView);
            if (dialog is Android.App.AlertDialog platform)
            {
                foreach (int which in new[] { -3, -2, -1 })
                {
                    if (platform.Buttons.TryGetValue(which, out var button))
                    {
                        var handler = button.Value;
                        Add("[" + button.Key + "]", null, button.Key).Tap = () =>
                        {
                            handler?.Invoke(platform, new Android.Content.DialogClickEventArgs(which));
                            platform.Dismiss();
                        };
                    }
                }
            }
        }
    }
}

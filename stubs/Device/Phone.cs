// Stands in for the phone a person holds: starts the app, shows its screen as text, and takes taps, typing and the other commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;

namespace ObviLin.Device
{
    /// <summary>A command the phone could not carry out (nothing with that text on screen, ...).</summary>
    public sealed class DeviceException : Exception
    {
        public DeviceException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The phone with the app installed. Each command runs on the UI thread and then waits until
    /// the app is idle (posted work, server calls and the async handlers awaiting them done). Commands that cannot be carried out
    /// throw DeviceException; Run turns that into an "error:" line.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        readonly UiThread ui = new UiThread();
        readonly Host host;
        readonly List<string> notes = new List<string>();
        View focused;

        public Phone()
        {
            HttpWatch.Install();
            HttpWatch.Changed = ui.Touch;
            var app = typeof(ObviLin.Droid.MainApplication).Assembly;
            host = new Host(ui, app);
            ui.Crashed = e =>
            {
                lock (notes)
                {
                    notes.Add("! crash: " + e.GetType().Name + ": " + e.Message + Where(e));
                }
            };
            AppResources.Load(app);
        }

        /// <summary>How long a command may keep the app busy before the phone reports it (ms).</summary>
        public int IdleTimeoutMs { get; set; } = 30000;

        static string Where(Exception e)
        {
            var line = (e.StackTrace ?? "").Split('\n').Select(s => s.Trim()).FirstOrDefault(s => s.Length > 0);
            return line == null ? "" : " (" + line + ")";
        }

        /// <summary>Starts the app from the launcher and waits until it is idle.</summary>
        public void Start()
        {
            // The app keeps its database and preferences in the Personal folder.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            Do(() =>
            {
                host.InstallHooks();
                host.Launch();
            });
        }

        // Runs the action on the UI thread (an app exception there is a crash, shown with the
        // next screen), then waits for the app to be idle.
        void Do(Action action)
        {
            ui.Invoke(() =>
            {
                try
                {
                    action();
                }
                catch (DeviceException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    ui.Crashed(e);
                }
                return 0;
            });
            Idle();
        }

        void Idle()
        {
            if (!ui.WaitIdle(IdleTimeoutMs))
            {
                lock (notes)
                {
                    notes.Add("! still busy after " + IdleTimeoutMs / 1000 + " s");
                }
            }
        }

        /// <summary>The screen as text: the top activity, its visible views, its menu, and any dialog, toast or snackbar on top.</summary>
        public string Screen()
        {
            return ui.Invoke(() =>
            {
                var b = new StringBuilder();
                var top = host.Top;
                if (host.External != null)
                {
                    b.AppendLine("== other app: " + host.External.Intent.Action + " (pick <file> answers, back cancels) ==");
                }
                else if (top == null)
                {
                    b.AppendLine("== (no activity: the app is closed) ==");
                }
                else
                {
                    b.AppendLine("== " + top.Activity.GetType().Name + Title(top.Activity) + " ==");
                    var walk = ActivityWalk(top);
                    foreach (var e in walk.Entries.Where(e => e.Line != null))
                    {
                        b.AppendLine("  " + e.Line);
                    }
                    var menu = MenuItems(top);
                    if (menu.Count > 0)
                    {
                        b.AppendLine("menu: " + string.Join(" | ", menu.Select(m => m.Title)));
                    }
                }
                foreach (var dialog in ActivityHost.Dialogs.Where(d => d.IsShowing).ToList())
                {
                    var walk = new ScreenWalk();
                    walk.Dialog(dialog);
                    foreach (var e in walk.Entries.Where(e => e.Line != null))
                    {
                        b.AppendLine((e.Line.StartsWith("dialog:") ? "" : "  ") + e.Line);
                    }
                }
                if (Toast.LastShown != null)
                {
                    b.AppendLine("toast: " + Toast.LastShown.Text);
                    Toast.LastShown = null;
                }
                var snack = Google.Android.Material.Snackbar.Snackbar.LastShown;
                if (snack != null && snack.IsShown)
                {
                    b.AppendLine("snackbar: " + snack.Text);
                    snack.Dismiss();
                }
                lock (notes)
                {
                    foreach (var n in host.Notes.Concat(notes))
                    {
                        b.AppendLine(n);
                    }
                    host.Notes.Clear();
                    notes.Clear();
                }
                return b.ToString();
            });
        }

        static string Title(Activity a)
        {
            string title = a.Title;
            if (string.IsNullOrEmpty(title) && a is AndroidX.AppCompat.App.AppCompatActivity compat)
            {
                title = compat.SupportActionBar.Title;
            }
            return string.IsNullOrEmpty(title) ? "" : ": " + title;
        }

        static ScreenWalk ActivityWalk(Record top)
        {
            var walk = new ScreenWalk();
            walk.Walk(top.Activity.ContentView);
            foreach (var v in top.Activity.AddedContentViews)
            {
                walk.Walk(v);
            }
            return walk;
        }

        // The options menu's visible items, with the toolbar's home button first when it shows one.
        List<IMenuItem> MenuItems(Record top)
        {
            var items = new List<IMenuItem>();
            if (top.Activity is AndroidX.AppCompat.App.AppCompatActivity compat && compat.SupportActionBar.Toolbar?.NavigationIcon > 0)
            {
                items.Add(new MenuBuilder(top.Activity).Add(0, Android.Resource.Id.Home, 0, "Home"));
            }
            var menu = host.OptionsMenu(top);
            for (int i = 0; i < menu.Size(); i++)
            {
                var item = menu.GetItem(i);
                if (item.IsVisible)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        // What a touch can reach: the top dialog if one shows (it is modal), else the activity.
        List<Entry> Touchable()
        {
            var dialog = ActivityHost.Dialogs.LastOrDefault(d => d.IsShowing);
            var walk = new ScreenWalk();
            if (dialog != null)
            {
                walk.Dialog(dialog);
                return walk.Entries;
            }
            var top = host.Top;
            if (top == null || host.External != null)
            {
                throw new DeviceException("the app is not on screen");
            }
            return ActivityWalk(top).Entries;
        }

        static string Letters(string s)
        {
            return new string(s.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        // Exact text first, then the same ignoring case, then ignoring spaces and signs, then
        // starts with, then contains.
        static Entry Match(IEnumerable<Entry> entries, string text, Func<Entry, bool> filter = null)
        {
            text = (text ?? "").Trim();
            var list = entries.Where(e => filter == null || filter(e)).ToList();
            string letters = Letters(text);
            Func<string, bool>[] tests =
            {
                k => k == text,
                k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase),
                k => letters.Length > 0 && Letters(k) == letters,
                k => k.StartsWith(text, StringComparison.OrdinalIgnoreCase),
                k => k.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
            };
            foreach (var test in tests)
            {
                var found = list.FirstOrDefault(e => e.Keys.Any(test));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Taps the visible view with that text, content description or hint; the click goes to the
        /// topmost clickable view at that spot: an overlay laid over it, else the view or its nearest
        /// clickable parent (for a field label, its field; for a row's label, the switch without text
        /// beside it). A tap on something not clickable reaches nothing, and an error says so.
        /// </summary>
        public void Tap(string text)
        {
            Do(() =>
            {
                // A view that takes the tap wins over a title with the same text.
                var entries = Touchable();
                var entry = Match(entries, text, e => e.Tap != null || ScreenWalk.Clickable(e.View) != null) ?? Match(entries, text);
                if (entry == null)
                {
                    throw new DeviceException("nothing on screen reads \"" + text + "\"");
                }
                if (entry.Tap != null)
                {
                    entry.Tap();
                    return;
                }
                var spot = ScreenWalk.Clickable(entry.View) != null ? entry.View : FieldAfter(entry.View) ?? SwitchBeside(entry.View);
                var target = spot == null ? null : ScreenWalk.Over(spot) ?? ScreenWalk.Clickable(spot);
                if (target == null)
                {
                    throw new DeviceException("\"" + text + "\" is not clickable");
                }
                if (!target.Enabled)
                {
                    throw new DeviceException("\"" + text + "\" is disabled");
                }
                if (target is EditText)
                {
                    // On Android a tap on a field without focus only focuses it: when that
                    // already opens another screen, no click follows.
                    int starts = host.Starts;
                    Focus(target);
                    if (host.Starts != starts)
                    {
                        return;
                    }
                }
                target.PerformClick();
            });
        }

        /// <summary>
        /// For a label that is not clickable: the visible clickable field after it in the same parent
        /// (its field, even when empty), never another row of a list. A switch under the label gives
        /// way to a field beside it before the next label (a picker shown while the switch is on).
        /// </summary>
        static View FieldAfter(View label)
        {
            if (label?.Parent is not ViewGroup parent || parent is RecyclerView)
            {
                return null;
            }
            bool after = false;
            View toggle = null;
            for (int i = 0; i < parent.ChildCount; i++)
            {
                var child = parent.GetChildAt(i);
                if (child == label)
                {
                    after = true;
                }
                else if (after && child.Visibility == ViewStates.Visible && child.Clickable)
                {
                    if (child is not TextView && child is not Spinner)
                    {
                        // A clickable row or panel, not the label's field.
                        break;
                    }
                    if (child is not CompoundButton)
                    {
                        return child;
                    }
                    toggle ??= child;
                }
                else if (toggle != null && child.Visibility == ViewStates.Visible && child is TextView next && !string.IsNullOrWhiteSpace(next.Text))
                {
                    break;
                }
            }
            return toggle;
        }

        /// <summary>
        /// For a label that is not clickable: a switch without text of its own beside it, in the
        /// label's row (the label, its parent or their parent, never past a list).
        /// </summary>
        static View SwitchBeside(View label)
        {
            for (int up = 0; label != null && label is not RecyclerView && up < 3; up++, label = label.Parent as View)
            {
                if (label is ViewGroup group)
                {
                    for (int i = 0; i < group.ChildCount; i++)
                    {
                        if (group.GetChildAt(i) is CompoundButton toggle && toggle.Visibility == ViewStates.Visible && string.IsNullOrEmpty(toggle.Text))
                        {
                            return toggle;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>Long-presses the visible view with that text (the nearest long-clickable view).</summary>
        public void Long(string text)
        {
            Do(() =>
            {
                var entry = Match(Touchable(), text);
                if (entry == null || entry.View == null)
                {
                    throw new DeviceException("nothing on screen reads \"" + text + "\"");
                }
                View target = entry.View;
                while (target != null && !target.LongClickable)
                {
                    target = target.Parent as View;
                }
                if (target == null)
                {
                    throw new DeviceException("\"" + text + "\" has no long press");
                }
                target.PerformLongClick();
            });
        }

        void Focus(View view)
        {
            if (focused != null && focused != view)
            {
                focused.ClearFocus();
            }
            focused = view;
            view.RequestFocus();
        }

        // The field with that hint, or the field just after a label with that text.
        Entry Field(string hintOrLabel)
        {
            var entries = Touchable();
            var input = Match(entries, hintOrLabel, e => e.Set != null);
            if (input == null)
            {
                var label = Match(entries, hintOrLabel, e => e.Set == null && (e.View is TextView || e.Line?.StartsWith("dialog: ") == true));
                if (label != null)
                {
                    int i = entries.IndexOf(label);
                    input = entries.Skip(i + 1).Take(4).FirstOrDefault(e => e.Set != null);
                }
            }
            if (input == null)
            {
                throw new DeviceException("no field for \"" + hintOrLabel + "\"");
            }
            return input;
        }

        /// <summary>Types into the field with that hint, or the field just after a label with that text.</summary>
        public void Type(string hintOrLabel, string text)
        {
            Do(() =>
            {
                var input = Field(hintOrLabel);
                if (input.View != null)
                {
                    Focus(input.View);
                }
                input.Set(text);
            });
        }

        /// <summary>The keyboard's action key (Done, Search, Go ...) in that field: its own action, else Done.</summary>
        public void Done(string hintOrLabel)
        {
            Do(() =>
            {
                if (Field(hintOrLabel).View is not EditText field)
                {
                    throw new DeviceException("\"" + hintOrLabel + "\" is not a text field");
                }
                Focus(field);
                field.OnEditorAction(field.ImeOptions >= Android.Views.InputMethods.ImeAction.Go ? field.ImeOptions : Android.Views.InputMethods.ImeAction.Done);
            });
        }

        /// <summary>Chooses an item of the options menu (or of a toolbar on screen); "Home" is the toolbar's back arrow.</summary>
        public void Menu(string title)
        {
            Do(() =>
            {
                var top = host.Top;
                if (top == null)
                {
                    throw new DeviceException("the app is not on screen");
                }
                if (ActivityHost.Dialogs.Any(d => d.IsShowing))
                {
                    // A dialog is modal: the toolbar under it takes no touch.
                    throw new DeviceException("a dialog is on top (tap one of its buttons or go back)");
                }
                var items = MenuItems(top);
                var item = items.FirstOrDefault(m => string.Equals(m.Title, title, StringComparison.OrdinalIgnoreCase))
                    ?? items.FirstOrDefault(m => m.Title != null && m.Title.StartsWith(title, StringComparison.OrdinalIgnoreCase));
                if (item != null)
                {
                    if (!item.IsEnabled)
                    {
                        throw new DeviceException("the menu item \"" + title + "\" is disabled");
                    }
                    if (!top.Activity.OnOptionsItemSelected(item))
                    {
                        foreach (var f in Host.MenuFragments(top.Activity))
                        {
                            if (f.OnOptionsItemSelected(item))
                            {
                                break;
                            }
                        }
                    }
                    return;
                }
                var bar = Match(ActivityWalk(top).Entries, title, e => e.Line == null && e.Tap != null && e.View is AndroidX.AppCompat.Widget.Toolbar);
                if (bar == null)
                {
                    throw new DeviceException("no menu item \"" + title + "\"");
                }
                bar.Tap();
            });
        }

        /// <summary>The Back key: closes the dialog on top, answers a waiting other app with nothing, else tells the activity.</summary>
        public void Back()
        {
            Do(() =>
            {
                var dialog = ActivityHost.Dialogs.LastOrDefault(d => d.IsShowing);
                if (dialog != null)
                {
                    dialog.Cancel();
                    return;
                }
                if (host.External != null)
                {
                    host.AnswerExternal(Result.Canceled, null);
                    return;
                }
                var top = host.Top;
                if (top == null)
                {
                    throw new DeviceException("the app is closed");
                }
                top.Activity.OnBackPressed();
            });
        }

        /// <summary>Swipes the list row showing that text to the left or right.</summary>
        public void Swipe(string rowText, bool left)
        {
            Do(() =>
            {
                var row = Match(Touchable(), rowText, e => e.Row != null);
                if (row == null)
                {
                    throw new DeviceException("no list row reads \"" + rowText + "\"");
                }
                ItemTouchHelper helper = null;
                for (int i = 0; i < row.List.ItemDecorationCount && helper == null; i++)
                {
                    helper = row.List.GetItemDecorationAt(i) as ItemTouchHelper;
                }
                if (helper == null)
                {
                    throw new DeviceException("the list does not take swipes");
                }
                helper.Swipe(row.Row, left ? ItemTouchHelper.Left : ItemTouchHelper.Right);
            });
        }

        /// <summary>Answers the waiting camera or gallery request with the file.</summary>
        public void Pick(string file)
        {
            Do(() =>
            {
                if (host.External == null)
                {
                    throw new DeviceException("no camera or gallery is waiting for a picture");
                }
                var path = Path.GetFullPath(file);
                if (!File.Exists(path))
                {
                    throw new DeviceException("no file " + path);
                }
                var data = new Intent { Data = Android.Net.Uri.Parse("file://" + path) };
                host.AnswerExternal(Result.Ok, data);
            });
        }

        /// <summary>
        /// Follows a link in the WebView on screen; without one, opens the URL as a deep link into the
        /// app. A link the page loads is asked of the stand-in web server (127.0.0.1), with the page on
        /// screen as Referer; a redirect it answers is followed too (a stand-in identity provider's
        /// sign-in and the stand-in bank link page answer so).
        /// </summary>
        public void Open(string url)
        {
            Do(() =>
            {
                var web = host.Top == null ? null : ActivityWalk(host.Top).Entries.Select(e => e.View).OfType<Android.Webkit.WebView>().FirstOrDefault();
                if (web != null)
                {
                    string page = web.Url;
                    // A link back to the page on screen (a query of its own) is the page's own
                    // request, as its script makes it: the server answers it without the app.
                    bool own = page != null && url.StartsWith(page.Split('?')[0] + "?");
                    if ((own || web.OpenLink(url)) && (url = Redirect(url, page)) != null)
                        web.OpenLink(url);
                    return;
                }
                var uri = Android.Net.Uri.Parse(url);
                var target = host.DeepLinkTarget(uri);
                if (target == null)
                {
                    throw new DeviceException("no web page on screen and no activity opens " + url);
                }
                var intent = new Intent(Intent.ActionView, uri) { ComponentType = target };
                host.StartActivity(Application.Context, intent, -1);
            });
        }

        /// <summary>Where the stand-in web server redirects an https link to, or null.</summary>
        static string Redirect(string url, string referer)
        {
            var uri = new Uri(url);
            if (uri.Scheme != "https")
                return null;
            using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { AllowAutoRedirect = false });
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "https://127.0.0.1" + uri.PathAndQuery);
            if (referer != null)
                request.Headers.Referrer = new Uri(referer);
            try
            {
                using var response = http.Send(request);
                return response.Headers.Location == null ? null : new Uri(uri, response.Headers.Location).ToString();
            }
            catch (System.Net.Http.HttpRequestException)
            {
                return null;
            }
        }

        /// <summary>
        /// The device's location: the last known one, and a fix for every location listener. Its
        /// speed is the way from the previous fix over the time since (at least a second); the
        /// first fix has none.
        /// </summary>
        public void Gps(double lat, double lng)
        {
            Do(() =>
            {
                var last = Android.Gms.Location.FusedLocationProviderClient.LastLocation;
                var time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var location = new Android.Locations.Location("gps")
                {
                    Latitude = lat,
                    Longitude = lng,
                    Time = time,
                    Accuracy = 5,
                    HasSpeed = last != null
                };
                if (last != null)
                {
                    location.Speed = (float)(Meters(last.Latitude, last.Longitude, lat, lng) / Math.Max(1, (time - last.Time) / 1000.0));
                }
                Android.Gms.Location.FusedLocationProviderClient.LastLocation = location;
                foreach (var callback in Android.Gms.Location.FusedLocationProviderClient.Callbacks.ToArray())
                {
                    var result = new Android.Gms.Location.LocationResult();
                    result.Locations.Add(location);
                    callback.OnLocationResult(result);
                }
            });
        }

        // The great-circle distance between two points, in metres.
        static double Meters(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Sin(dLng / 2) * Math.Sin(dLng / 2);
            return 6371000 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        /// <summary>The barcode the camera sees: handed to the running detector's processor, as the camera thread does.</summary>
        public void Scan(string value)
        {
            var detector = Android.Gms.Vision.Detector.Current;
            if (detector?.Processor == null)
            {
                throw new DeviceException("no barcode scanner is running");
            }
            var barcode = new Android.Gms.Vision.Barcodes.Barcode { RawValue = value, DisplayValue = value };
            var seen = new Dictionary<int, Java.Lang.Object> { { 1, barcode } };
            detector.Processor.ReceiveDetections(new Android.Gms.Vision.Detector.Detections(seen));
            detector.Processor.ReceiveDetections(new Android.Gms.Vision.Detector.Detections(new Dictionary<int, Java.Lang.Object>()));
            Idle();
        }

        /// <summary>Lets time pass (timers fire), then waits until the app is idle.</summary>
        public void Wait(int ms)
        {
            System.Threading.Thread.Sleep(ms);
            Idle();
        }

        /// <summary>
        /// Runs one command line (tap, long, type, done, menu, back, swipe, pick, open, gps, scan, wait)
        /// and gives the screen after it, with an "error:" line first if it failed; null for quit.
        /// </summary>
        public string Run(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            string error = null;
            try
            {
                switch (verb)
                {
                    case "quit":
                    case "exit":
                        return null;
                    case "":
                        break;
                    case "tap":
                        Tap(rest);
                        break;
                    case "long":
                        Long(rest);
                        break;
                    case "type":
                        int eq = rest.IndexOf(" = ", StringComparison.Ordinal);
                        if (eq < 0)
                        {
                            eq = rest.IndexOf('=');
                            if (eq < 0)
                            {
                                throw new DeviceException("type needs: type <hint or label> = <text>");
                            }
                            Type(rest.Substring(0, eq).Trim(), rest.Substring(eq + 1).Trim());
                        }
                        else
                        {
                            Type(rest.Substring(0, eq).Trim(), rest.Substring(eq + 3));
                        }
                        break;
                    case "done":
                        Done(rest);
                        break;
                    case "menu":
                        Menu(rest);
                        break;
                    case "back":
                        Back();
                        break;
                    case "swipe":
                        int last = rest.LastIndexOf(' ');
                        string side = last < 0 ? "" : rest.Substring(last + 1).ToLowerInvariant();
                        if (side != "left" && side != "right")
                        {
                            throw new DeviceException("swipe needs: swipe <row text> left|right");
                        }
                        Swipe(rest.Substring(0, last).Trim(), side == "left");
                        break;
                    case "pick":
                        Pick(rest);
                        break;
                    case "open":
                        Open(rest);
                        break;
                    case "gps":
                        var parts = rest.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2)
                        {
                            throw new DeviceException("gps needs: gps <lat> <lng>");
                        }
                        Gps(double.Parse(parts[0], CultureInfo.InvariantCulture), double.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "scan":
                        Scan(rest);
                        break;
                    case "wait":
                        Wait(int.Parse(rest, CultureInfo.InvariantCulture));
                        break;
                    default:
                        throw new DeviceException("unknown command \"" + verb + "\"");
                }
            }
            catch (DeviceException e)
            {
                error = e.Message;
            }
            catch (FormatException e)
            {
                error = e.Message;
            }
            return (error == null ? "" : "error: " + error + Environment.NewLine) + Screen();
        }

        /// <summary>Closes the app (every activity destroyed, dialogs gone) and stops the UI thread.</summary>
        public void Dispose()
        {
            ui.Invoke(() =>
            {
                try
                {
                    host.Shutdown();
                }
                catch (Exception e)
                {
                    ui.Crashed(e);
                }
                return 0;
            });
            ui.Quit();
        }
    }
}

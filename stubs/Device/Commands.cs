// Stand-in for the user's finger on the phone: the text commands, each done the way the
// Xamarin.Forms renderers report it to the app (focus/unfocus, row taps, clicks, gestures, back).
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using PanCardView;
using WellaTor;
using Xamarin.Forms;

namespace StubDevice
{
    static class Commands
    {
        /// <summary>Runs one command on the UI thread; returns an error text, or null.</summary>
        public static string Execute(Phone phone, string line)
        {
            string verb = Word(ref line).ToLowerInvariant();
            var page = phone.Current();
            var screen = Screen.Of(page, phone.App);
            switch (verb)
            {
                case "show":
                    return null;
                case "type":
                    {
                        string name = Word(ref line);
                        if (!(Find(screen, name, e => e is InputView) is InputView input)) return NotFound(name, "text field");
                        if (!input.IsEnabled) return $"{name} is disabled";
                        Focus(input, true);
                        // The whole line arrives in one assignment, so TextChanged fires once with
                        // the final text. A device keyboard changes Text per keystroke and raises
                        // it for every character, and no return key is pressed here, so Completed
                        // is not raised.
                        input.Text = line;
                        Focus(input, false);
                        return null;
                    }
                case "tap":
                    {
                        if (line.Length == 0) return "tap needs a name or a text";
                        var named = FindByName(screen, line);
                        var target = named != null ? TapTarget(named) : Find(screen, line, e => TapTarget(e) != null, byName: false) is Element e2 ? TapTarget(e2) : null;
                        if (target == null) return named != null ? $"{line} cannot be tapped" : NotFound(line, "tappable element");
                        return Tap(target, line);
                    }
                case "select":
                    {
                        string name = Word(ref line);
                        var element = Find(screen, name, e => e is Picker || e is ListView || e is CollectionView || e is RattingBar || e is CardsView);
                        if (element == null) return NotFound(name, "picker or list");
                        return Select(element, line);
                    }
                case "date":
                    {
                        string name = Word(ref line);
                        if (!(Find(screen, name, e => e is DatePicker) is DatePicker picker)) return NotFound(name, "date picker");
                        if (!DateTime.TryParseExact(line, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return "date needs yyyy-MM-dd";
                        if (!picker.IsEnabled) return $"{name} is disabled";
                        Focus(picker, true);
                        picker.Date = date;
                        Focus(picker, false);
                        return null;
                    }
                case "check":
                    {
                        string name = Word(ref line);
                        if (!(Find(screen, name, e => e is CheckBox) is CheckBox box)) return NotFound(name, "check box");
                        if (!box.IsEnabled) return $"{name} is disabled";
                        if (line != "on" && line != "off") return "check needs on or off";
                        box.IsChecked = line == "on";
                        return null;
                    }
                case "swipe":
                    {
                        string name = Word(ref line);
                        if (!(Find(screen, name, e => e is CardsView) is CardsView cards)) return NotFound(name, "carousel");
                        if (!int.TryParse(line, out int index)) return "swipe needs an index";
                        // Jumps straight to the given card, whereas a finger swipe on a device
                        // moves to the neighbouring card.
                        cards.SelectedIndex = index;
                        return null;
                    }
                case "refresh":
                    {
                        var element = Find(screen, line, e => e is ListView || e is RefreshView);
                        if (element is ListView list)
                        {
                            if (!list.IsPullToRefreshEnabled) return $"{line} has no pull to refresh";
                            list.BeginRefresh();
                        }
                        else if (element is RefreshView refresh) refresh.IsRefreshing = true;
                        else return NotFound(line, "list with pull to refresh");
                        return null;
                    }
                case "back":
                    return Back(phone);
                case "go":
                    if (Shell.Current == null) return "no Shell on the screen";
                    phone.Track(Shell.Current.GoToAsync(line));
                    return null;
                case "flyout":
                    {
                        if (!(phone.App.MainPage is Shell shell)) return "no Shell on the screen";
                        var items = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList();
                        var item = Match(items, Screen.FlyoutTitle, line);
                        if (item == null) return NotFound(line, "flyout item");
                        phone.Track(((IShellController)shell).OnFlyoutItemSelectedAsync(item));
                        return null;
                    }
                case "answer":
                    {
                        var alert = phone.WaitingAlert;
                        if (alert == null) return "no alert is waiting for an answer";
                        if (string.Equals(line, alert.Accept, StringComparison.OrdinalIgnoreCase)) phone.Answer(alert, true);
                        else if (string.Equals(line, alert.Cancel, StringComparison.OrdinalIgnoreCase)) phone.Answer(alert, false);
                        else return $"the alert has no button {line}";
                        return null;
                    }
                default:
                    return $"unknown command {verb}";
            }
        }

        static string Word(ref string line)
        {
            line = line.TrimStart();
            int space = line.IndexOf(' ');
            string word = space < 0 ? line : line.Substring(0, space);
            line = space < 0 ? "" : line.Substring(space + 1);
            return word;
        }

        static string NotFound(string key, string what) => $"no {what} named or reading \"{key}\"";

        /// <summary>NAME, or NAME#ROW for an element inside list row ROW (NAME: its own or its list's).</summary>
        static (string name, int row) Key(string key)
        {
            var m = Regex.Match(key, @"^(.+)#(\d+)$");
            return m.Success ? (m.Groups[1].Value, int.Parse(m.Groups[2].Value)) : (key, -1);
        }

        static Element FindByName(Screen screen, string key)
        {
            var (name, row) = Key(key);
            var nodes = screen.Nodes.Where(n => row < 0 || n.Row == row);
            return (nodes.FirstOrDefault(n => n.Name == name) ?? nodes.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)))?.Element;
        }

        /// <summary>By x:Name first, else by visible text: exact, then ignoring case, then contained.</summary>
        static Element Find(Screen screen, string key, Func<Element, bool> accept, bool byName = true)
        {
            var (name, row) = Key(key);
            var nodes = screen.Nodes.Where(n => accept(n.Element) && (row < 0 || n.Row == row)).ToList();
            if (byName)
            {
                var named = nodes.FirstOrDefault(n => n.Name == name) ?? nodes.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
                if (named != null) return named.Element;
                // LIST#ROW: an unnamed element (e.g. a row's check box) inside row ROW of the list named LIST.
                var inList = row < 0 ? null : nodes.FirstOrDefault(n => { for (var p = n.Element.Parent; p != null; p = p.Parent) if (p.StyleId == name) return true; return false; });
                if (inList != null) return inList.Element;
            }
            return Match(nodes, n => n.Text, name)?.Element;
        }

        static T Match<T>(IEnumerable<T> items, Func<T, string> text, string key) where T : class
        {
            var list = items.Where(i => !string.IsNullOrEmpty(text(i))).ToList();
            return list.FirstOrDefault(i => text(i) == key)
                ?? list.FirstOrDefault(i => text(i).Trim().Equals(key.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? list.FirstOrDefault(i => text(i).Contains(key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>What a tap on e reaches: the button or item itself, else the nearest view with a tap gesture.</summary>
        static Element TapTarget(Element e)
        {
            if (e is Button || e is ImageButton || e is MenuItem || e is ShellContent) return e;
            for (var p = e; p != null && !(p is Page); p = p.Parent)
                if (p is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return v;
            return null;
        }

        static string Tap(Element target, string key)
        {
            if (target is VisualElement ve && !ve.IsEnabled) return $"{key} is disabled";
            switch (target)
            {
                case Button _:
                case ImageButton _:
                    ((IButtonController)target).SendClicked();
                    return null;
                case MenuItem item:
                    if (!item.IsEnabled) return $"{key} is disabled";
                    ((IMenuItemController)item).Activate();
                    return null;
                case ShellContent tab:
                    ((ShellSection)tab.Parent).CurrentItem = tab;
                    return null;
                case View view:
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        SendTapped(tap, view);
                    return null;
            }
            return $"{key} cannot be tapped";
        }

        static void SendTapped(TapGestureRecognizer tap, View view)
            => typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(tap, new object[] { view });

        /// <summary>Focus as a renderer reports it: IsFocused set from the platform raises Focused/Unfocused.</summary>
        static void Focus(VisualElement element, bool focused)
        {
            var key = (BindablePropertyKey)typeof(VisualElement).GetField("IsFocusedPropertyKey", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            ((IElementController)element).SetValueFromRenderer(key, focused);
        }

        static string Select(Element element, string key)
        {
            bool isIndex = int.TryParse(key, out int index);
            switch (element)
            {
                case Picker picker:
                    if (!picker.IsEnabled) return $"{picker.StyleId} is disabled";
                    if (!isIndex) index = picker.Items.IndexOf(Match(picker.Items, s => s, key) ?? "\0");
                    if (index < 0 || index >= picker.Items.Count) return $"{picker.StyleId} has no item {key}";
                    // The index is set with no focus change. On a device the picker takes focus
                    // while its choice list is open, raising Focused and Unfocused around the
                    // pick.
                    picker.SelectedIndex = index;
                    return null;
                case ListView list:
                    {
                        if (!list.IsEnabled) return $"{list.StyleId} is disabled";
                        var rows = Rows(list);
                        var row = isIndex ? (index >= 0 && index < rows.Count ? rows[index] : default) : Match(rows.Select(r => (object)r), r => ViewText(((ValueTuple<int, int, Cell>)r).Item3), key) is ValueTuple<int, int, Cell> found ? found : default;
                        if (row.Item3 == null) return $"{list.StyleId} has no row {key}";
                        var controller = (IListViewController)list;
                        if (list.IsGroupingEnabled) controller.NotifyRowTapped(row.Item1, row.Item2, row.Item3);
                        else controller.NotifyRowTapped(row.Item2, row.Item3);
                        return null;
                    }
                case CollectionView collection:
                    {
                        if (!collection.IsEnabled) return $"{collection.StyleId} is disabled";
                        var items = (collection.ItemsSource ?? Array.Empty<object>()).Cast<object>().ToList();
                        object item = isIndex ? (index >= 0 && index < items.Count ? items[index] : null) : Match(items, i => ViewText(Screen.ItemView(collection, i)), key);
                        if (item == null) return $"{collection.StyleId} has no item {key}";
                        if (collection.SelectionMode == SelectionMode.Multiple) collection.SelectedItems.Add(item);
                        else collection.SelectedItem = item;
                        return null;
                    }
                case RattingBar rating:
                    if (!isIndex || index < 1 || index > rating.Children.Count) return "select a rating bar with 1 to 5";
                    foreach (var tap in rating.Children[index - 1].GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        SendTapped(tap, rating.Children[index - 1]);
                    return null;
                case CardsView cards:
                    if (!isIndex) return "select a carousel by index";
                    cards.SelectedIndex = index;
                    return null;
            }
            return "cannot select on that";
        }

        /// <summary>Every row of a list view: (group, index in group or in list, cell), numbered as printed.</summary>
        static List<(int, int, Cell)> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = new List<(int, int, Cell)>();
            if (list.IsGroupingEnabled)
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    for (int i = 0; i < group.Count; i++) rows.Add((g, i, group[i]));
                }
            else
                for (int i = 0; i < items.Count; i++) rows.Add((0, i, items[i]));
            return rows;
        }

        /// <summary>The texts shown inside an element, joined.</summary>
        static string ViewText(Element e)
        {
            if (e is TextCell tc) return tc.Text + " " + tc.Detail;
            if (e is ViewCell vc) e = vc.View;
            var screen = new Screen();
            screen.Walk(e, 0, -1);
            return string.Join(" ", screen.Nodes.Select(n => n.Text).Where(t => !string.IsNullOrEmpty(t)));
        }

        /// <summary>The Android back button: the top modal page, else the main page, handles it as the platform asks it to.</summary>
        static string Back(Phone phone)
        {
            var app = phone.App;
            var modal = app.NavigationProxy.ModalStack;
            var root = modal.Count > 0 ? modal[modal.Count - 1] : app.MainPage;
            if (root == null) return "no page";
            // Android finishes the activity when no page handles back. Here the app, its pages and
            // their state stay as they are.
            if (!root.SendBackButtonPressed()) phone.Log("BACK nothing to go back to: the app would close");
            return null;
        }
    }
}

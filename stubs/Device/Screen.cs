// Stand-in for the phone's display: walks the current page's visible elements in tree order and
// writes one text line per element (what a renderer would draw), remembering each element so the
// commands can find it by x:Name or by its text.
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using OxyPlot.Series;
using PanCardView;
using WellaTor;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace StubDevice
{
    /// <summary>One element on the screen: its x:Name, the list row it sits in (-1 if none) and its text.</summary>
    sealed class Node
    {
        public Element Element;
        public string Name;
        public int Row = -1;
        public string Text;
    }

    sealed class Screen
    {
        public readonly List<Node> Nodes = new List<Node>();
        readonly StringBuilder text = new StringBuilder();

        // Views made for CollectionView items, kept per item as a renderer keeps its cells.
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> ItemViews = new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();

        public override string ToString() => text.ToString();

        public static Screen Of(Page page, Application app)
        {
            var screen = new Screen();
            if (page == null) { screen.Line(0, "(no page)"); return screen; }
            bool modal = app.NavigationProxy.ModalStack.Count > 0 || (app.MainPage is Shell s && s.Navigation.ModalStack.Count > 0);
            screen.Line(0, $"PAGE {page.GetType().Name}" + (string.IsNullOrEmpty(page.Title) ? "" : $" \"{page.Title}\"") + (modal ? " (modal)" : ""));
            if (app.MainPage is Shell shell && !modal) screen.ShellLines(shell);
            var toolbar = page.ToolbarItems.ToList();
            if (toolbar.Count > 0)
            {
                screen.Line(0, "TOOLBAR " + string.Join(" | ", toolbar.Select(t => t.Text)));
                foreach (var t in toolbar) screen.Nodes.Add(new Node { Element = t, Name = t.StyleId, Text = t.Text });
            }
            screen.Walk(page, 0, -1);
            return screen;
        }

        void ShellLines(Shell shell)
        {
            Line(0, $"SHELL {shell.GetType().Name} {shell.CurrentState?.Location}");
            var section = shell.CurrentItem?.CurrentItem;
            if (section != null && section.Items.Count > 1)
            {
                Line(0, "TABS " + string.Join(" | ", section.Items.Select(c => c == section.CurrentItem ? $"[{c.Title}]" : c.Title)));
                foreach (var c in section.Items) Nodes.Add(new Node { Element = c, Text = c.Title });
            }
            var flyout = ((IShellController)shell).GenerateFlyoutGrouping().SelectMany(g => g).ToList();
            Line(0, "FLYOUT " + string.Join(" | ", flyout.Select(FlyoutTitle)));
        }

        public static string FlyoutTitle(Element e) => e is BaseShellItem b ? b.Title : e is MenuItem m ? m.Text : e.ToString();

        void Line(int depth, string line) => text.Append(' ', depth * 2).Append(line.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ')).Append('\n');

        Node Add(Element e, int row, string label)
        {
            var node = new Node { Element = e, Name = e.StyleId, Row = row, Text = label };
            Nodes.Add(node);
            return node;
        }

        string Head(Element e, string kind) => e.StyleId == null ? kind : $"{kind} {e.StyleId}";

        static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        internal void Walk(Element e, int depth, int row)
        {
            if (e == null) return;
            if (e is VisualElement ve && !ve.IsVisible) return;
            string tap = e is View tv && Tappable(tv) ? " (tap)" : "";
            switch (e)
            {
                case Label label:
                    {
                        string s = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(x => x.Text)) : label.Text;
                        Add(e, row, s);
                        if (!string.IsNullOrEmpty(s) || e.StyleId != null || tap != "") Line(depth, $"{Head(e, "Label")}: {s}{tap}");
                        return;
                    }
                case Entry entry:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "Entry")}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}{Placeholder(entry.Placeholder)}{Disabled(entry)}");
                    return;
                case Editor editor:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "Editor")}: {editor.Text}{Placeholder(editor.Placeholder)}{Disabled(editor)}");
                    return;
                case SearchBar search:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "SearchBar")}: {search.Text}{Placeholder(search.Placeholder)}");
                    return;
                case Button button:
                    Add(e, row, button.Text);
                    Line(depth, $"{Head(e, "Button")}: [{button.Text}]{Disabled(button)}");
                    return;
                case ImageButton imageButton:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "ImageButton")}: [{Source(imageButton.Source)}]{Disabled(imageButton)}");
                    return;
                case Picker picker:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "Picker")}" + (string.IsNullOrEmpty(picker.Title) ? "" : $" \"{picker.Title}\"") + ": "
                        + string.Join(" | ", picker.Items.Select((x, i) => i == picker.SelectedIndex ? $"[{x}]" : x)) + Disabled(picker));
                    return;
                case DatePicker datePicker:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "DatePicker")}: {datePicker.Date:yyyy-MM-dd}{Disabled(datePicker)}");
                    return;
                case CheckBox checkBox:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "CheckBox")}: {(checkBox.IsChecked ? "on" : "off")}{Disabled(checkBox)}");
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning) Line(depth, $"{Head(e, "ActivityIndicator")}: running");
                    return;
                case Image image:
                    Add(e, row, null);
                    if (image.Source != null || e.StyleId != null) Line(depth, $"{Head(e, "Image")}: {Source(image.Source)}{tap}");
                    return;
                case WebView web:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "WebView")}: {(web.Source is UrlWebViewSource u ? u.Url : web.Source is HtmlWebViewSource h ? "html " + h.Html : "")}");
                    return;
                case Map map:
                    Add(e, row, null);
                    MapLines(map, depth);
                    return;
                case OxyPlot.Xamarin.Forms.PlotView plot:
                    Add(e, row, null);
                    PlotLines(plot, depth);
                    return;
                case RattingBar rating:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "RattingBar")}: {rating.SelectedStarValue}/5");
                    return;
                case CardsView cards:
                    Add(e, row, null);
                    Line(depth, $"{Head(e, "Carousel")}: item {cards.SelectedIndex}/{cards.ItemsSource?.Count ?? 0}");
                    if (cards.SelectedItem is View current) Walk(current, depth + 1, row);
                    else if (cards.SelectedItem != null) Line(depth + 1, cards.SelectedItem.ToString());
                    foreach (var child in ((IElementController)cards).LogicalChildren) Walk(child, depth + 1, row);
                    return;
                case PanCardView.Controls.IndicatorsControl dots:
                    Line(depth, $"{Head(e, "Indicators")}: {dots.Dots}");
                    return;
                case ListView list:
                    Add(e, row, null);
                    ListLines(list, depth);
                    return;
                case CollectionView collection:
                    Add(e, row, null);
                    CollectionLines(collection, depth);
                    return;
                // A BoxView leaves neither a line nor a node, although a renderer would draw it as
                // a coloured rectangle.
                case BoxView _:
                    return;
            }
            if (e is View view)
            {
                Add(e, row, null);
                if (e.StyleId != null && tap != "") Line(depth, $"{Head(e, e.GetType().Name)}{tap}");
                if (e is RefreshView refresh && refresh.IsRefreshing) Line(depth, $"{Head(e, "RefreshView")}: refreshing");
            }
            foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                Walk(child, depth, row);
        }

        static string Placeholder(string p) => string.IsNullOrEmpty(p) ? "" : $" ({p})";

        static string Disabled(VisualElement v) => v.IsEnabled ? "" : " (disabled)";

        /// <summary>file NAME, uri URL or resource ID (ImageSource.FromResource keeps the id in its closure).</summary>
        public static string Source(ImageSource source)
        {
            switch (source)
            {
                case null: return "(none)";
                case FileImageSource f: return "file " + f.File;
                case UriImageSource u: return "uri " + u.Uri;
                case StreamImageSource s:
                    string id = ResourceId(s.Stream, 4);
                    return id != null ? "resource " + id : "stream";
                default: return source.ToString();
            }
        }

        static string ResourceId(Delegate d, int depth)
        {
            var target = d?.Target;
            if (target == null || depth == 0) return null;
            foreach (var field in target.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                var value = field.GetValue(target);
                if (value is string text) return text;
                if (value is Delegate inner && ResourceId(inner, depth - 1) is string found) return found;
            }
            return null;
        }

        void MapLines(Map map, int depth)
        {
            var region = map.VisibleRegion;
            Line(depth, $"{Head(map, "Map")}: centre {(region == null ? "(none)" : region.Center.ToString())}");
            foreach (var pin in map.Pins) Line(depth + 1, $"Pin: {pin.Label} @ {pin.Position}" + (string.IsNullOrEmpty(pin.Address) ? "" : $" ({pin.Address})"));
            if (map is CustomMapUpg custom && custom.vehiclePosition != null && custom.vehiclePosition.Label != null)
                Line(depth + 1, $"Vehicle: {custom.vehiclePosition.Label} @ {custom.vehiclePosition.Position}" + (string.IsNullOrEmpty(custom.vehiclePosition.Address) ? "" : $" ({custom.vehiclePosition.Address})"));
            foreach (var line in map.MapElements.OfType<Polyline>())
                Line(depth + 1, $"Polyline: {line.Geopath.Count} points: " + string.Join(" ", line.Geopath));
        }

        void PlotLines(OxyPlot.Xamarin.Forms.PlotView plot, int depth)
        {
            var model = plot.Model;
            Line(depth, $"{Head(plot, "Plot")}: {(model == null ? "(no model)" : model.Title)}");
            if (model == null) return;
            foreach (var axis in model.Axes.OfType<OxyPlot.Axes.CategoryAxis>())
                Line(depth + 1, "Categories: " + string.Join(" ", axis.Labels));
            foreach (var series in model.Series)
            {
                string values = series switch
                {
                    ColumnSeries c => string.Join(" ", c.Items.Select(i => i.Value.ToString(CultureInfo.InvariantCulture))),
                    DataPointSeries d => string.Join(" ", d.Points.Select(p => $"({p.X.ToString(CultureInfo.InvariantCulture)},{p.Y.ToString(CultureInfo.InvariantCulture)})")),
                    _ => "",
                };
                Line(depth + 1, $"Series {series.Title}: {values}");
            }
        }

        void HeaderOrFooter(Element element, int depth)
        {
            if (element is View v) Walk(v, depth, -1);
        }

        void ListLines(ListView list, int depth)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var controller = (IListViewController)list;
            int count = 0;
            Line(depth, $"{Head(list, "ListView")}:" + (list.IsRefreshing ? " refreshing" : "") + Disabled(list));
            HeaderOrFooter(controller.HeaderElement, depth + 1);
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    string header = group.HeaderContent is ViewCell hv ? CellText(hv) : group.HeaderContent is TextCell ht ? ht.Text : group.Name;
                    Line(depth + 1, $"[{header}]");
                    if (group.HeaderContent is ViewCell headerCell) Add(headerCell.View ?? (Element)headerCell, -1, header);
                    for (int i = 0; i < group.Count; i++) Row(list, group[i], count++, depth + 1);
                }
            }
            else
                for (int i = 0; i < items.Count; i++) Row(list, items[i], count++, depth + 1);
            if (count == 0) Line(depth + 1, "(empty)");
            HeaderOrFooter(controller.FooterElement, depth + 1);
        }

        static string CellText(ViewCell cell)
        {
            var inner = new Screen();
            inner.Walk(cell.View, 0, -1);
            return string.Join(" ", inner.Nodes.Where(n => n.Element is Label && !string.IsNullOrEmpty(n.Text)).Select(n => n.Text));
        }

        void Row(ListView list, Cell cell, int index, int depth)
        {
            bool selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext);
            Line(depth, $"#{index}" + (selected ? " (selected)" : ""));
            var node = Add(cell, index, null);
            switch (cell)
            {
                case ViewCell vc: Walk(vc.View, depth + 1, index); break;
                case TextCell tc: Line(depth + 1, tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " / " + tc.Detail)); node.Text = tc.Text; break;
                default: Line(depth + 1, cell.BindingContext?.ToString()); break;
            }
        }

        /// <summary>The view showing one CollectionView item, made from its template once per item.</summary>
        public static View ItemView(ItemsView items, object item)
        {
            // Views are kept for as long as the ItemsView lives and are never recycled, unlike
            // Android's RecyclerView, which reuses a few views as items scroll past.
            var cache = ItemViews.GetOrCreateValue(items);
            if (!cache.TryGetValue(item, out var view))
            {
                var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                if (template == null) ((Label)view).Text = item?.ToString();
                view.BindingContext = item;
                items.AddLogicalChild(view);
                cache[item] = view;
            }
            return view;
        }

        static View Decoration(StructuredItemsView items, object content, DataTemplate template)
        {
            if (content is View v)
            {
                if (v.Parent == null) items.AddLogicalChild(v);
                return v;
            }
            if (content == null && template == null) return null;
            // A header or footer that is not a View is made anew from its template on every
            // screen, and it is not added as a logical child, unlike the item views.
            var made = template?.CreateContent() as View ?? new Label { Text = content?.ToString() };
            made.BindingContext = content ?? items.BindingContext;
            return made;
        }

        void CollectionLines(CollectionView collection, int depth)
        {
            Line(depth, $"{Head(collection, "CollectionView")}:" + Disabled(collection));
            Walk(Decoration(collection, collection.Header, collection.HeaderTemplate), depth + 1, -1);
            int index = 0;
            // Every item is written and walked, with no scrolling, whereas a real renderer only
            // creates views for the items in view.
            foreach (var item in collection.ItemsSource ?? Array.Empty<object>())
            {
                bool selected = collection.SelectionMode == SelectionMode.Single ? Equals(collection.SelectedItem, item)
                    : collection.SelectionMode == SelectionMode.Multiple && collection.SelectedItems.Contains(item);
                Line(depth + 1, $"#{index}" + (selected ? " (selected)" : ""));
                Walk(ItemView(collection, item), depth + 2, index);
                index++;
            }
            if (index == 0) Line(depth + 1, "(empty)");
            Walk(Decoration(collection, collection.Footer, collection.FooterTemplate), depth + 1, -1);
        }
    }
}

// The text screen: the page on view written as lines (title, tabs, toolbar items, then each visible
// label, entry, picker, check box, button and list row), and the lookup of the page's elements by
// x:Name / field name or by their text for the screen's commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace FormsHost
{
    /// <summary>
    /// One visible thing on the screen: the element, its name (x:Name or field name, or null) and
    /// the text shown for it.
    /// </summary>
    public class ScreenItem
    {
        public object Element { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string Line { get; set; }
    }

    public class TextScreen
    {
        const int MaxRows = 50;
        const int MaxPickerItems = 30;

        readonly Dictionary<object, string> names = new Dictionary<object, string>(ReferenceEqualityComparer.Instance);
        readonly HashSet<object> indexed = new HashSet<object>(ReferenceEqualityComparer.Instance);

        /// <summary>The visible things, in screen order.</summary>
        public List<ScreenItem> Items { get; } = new List<ScreenItem>();

        /// <summary>Every named element of the page (visible or not), by name.</summary>
        public Dictionary<string, object> Named { get; } = new Dictionary<string, object>(StringComparer.Ordinal);

        public string Text { get; private set; }

        /// <summary>
        /// Builds the screen of the page chain (from the application's main page down to the page on
        /// view).
        /// </summary>
        public static TextScreen Build(IList<Page> chain, string loading)
        {
            var screen = new TextScreen();
            screen.Render(chain, loading);
            return screen;
        }

        /// <summary>
        /// The navigation page whose bar shows the back arrow over the page on view (a page below
        /// it on the stack, the bar and its back button shown), or null.
        /// </summary>
        public static NavigationPage BackArrow(IList<Page> chain)
        {
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            var top = nav?.CurrentPage;
            if (top == null || top == nav.RootPage)
                return null;
            return NavigationPage.GetHasNavigationBar(top) && NavigationPage.GetHasBackButton(top) ? nav : null;
        }

        void Render(IList<Page> chain, string loading)
        {
            var text = new StringBuilder();
            if (chain.Count == 0)
            {
                Text = "(no page)" + Environment.NewLine;
                return;
            }
            foreach (var page in chain)
                if (indexed.Add(page))
                    IndexNames(page);

            var leaf = chain[chain.Count - 1];
            var titled = chain.LastOrDefault(p => !string.IsNullOrEmpty(p.Title) && !(p is NavigationPage)) ?? leaf;
            var title = string.IsNullOrEmpty(leaf.Title) ? titled.Title : leaf.Title;
            text.AppendLine("=== " + (string.IsNullOrEmpty(title) ? "" : title + " ") + "(" + leaf.GetType().Name + ") ==="
                + (chain.Any(p => p.IsBusy) ? " (busy)" : ""));
            if (loading != null)
                text.AppendLine("[loading] " + loading);

            foreach (var tabs in chain.OfType<TabbedPage>())
            {
                var line = "tabs: " + string.Join("  ", tabs.Children.Select(c => c == tabs.CurrentPage ? "[*" + c.Title + "*]" : "[" + c.Title + "]"));
                text.AppendLine(line);
                foreach (var child in tabs.Children)
                    Items.Add(new ScreenItem { Element = child, Name = NameOf(child), Text = child.Title, Line = line });
            }

            if (BackArrow(chain) != null)
                text.AppendLine("navigation bar: arrow:[<]");

            var toolbar = chain.Where(p => !(p is NavigationPage)).SelectMany(p => p.ToolbarItems).ToList();
            if (toolbar.Count > 0)
            {
                // A toolbar item without a name is called toolbar#1, toolbar#2 … in screen order.
                var toolbarNames = toolbar.Select((t, i) => NameOf(t) ?? "toolbar#" + (i + 1)).ToList();
                var line = "toolbar: " + string.Join("  ", toolbar.Select((t, i) => toolbarNames[i] + ":[" + t.Text + "]" + (t.IsEnabled ? "" : "(disabled)")));
                text.AppendLine(line);
                for (int i = 0; i < toolbar.Count; i++)
                    Items.Add(new ScreenItem { Element = toolbar[i], Name = toolbarNames[i], Text = toolbar[i].Text, Line = line });
            }

            var lines = new List<string>();
            if (leaf is ContentPage content && content.Content != null)
                Walk(content.Content, lines);
            foreach (var line in lines)
                text.AppendLine(line);
            Text = text.ToString();
        }

        #region names

        void IndexNames(object owner)
        {
            // NameScope (x:Name in XAML)
            if (owner is BindableObject bindable)
            {
                var scope = NameScope.GetNameScope(bindable) as NameScope;
                var table = scope == null ? null : typeof(NameScope).GetField("_names", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(scope) as Dictionary<string, object>;
                if (table != null)
                    foreach (var pair in table)
                        AddName(pair.Key, pair.Value);
            }
            // Fields of the app's own classes (the XAML's generated fields and code-built controls)
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.Name.Contains('<'))
                        continue;
                    object value;
                    try { value = field.GetValue(owner); }
                    catch { continue; }
                    if (value is Element || value is ToolbarItem)
                        AddName(field.Name, value);
                }
                // Properties that hold controls (e.g. Entry TextPrinting { get; set; })
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Element).IsAssignableFrom(property.PropertyType) || property.GetIndexParameters().Length > 0 || property.GetMethod == null)
                        continue;
                    object value;
                    try { value = property.GetValue(owner); }
                    catch { continue; }
                    if (value != null)
                        AddName(property.Name, value);
                }
            }
        }

        void AddName(string name, object value)
        {
            if (value == null)
                return;
            if (!names.ContainsKey(value))
                names[value] = name;
            if (!Named.ContainsKey(name))
                Named[name] = value;
        }

        string NameOf(object element)
        {
            if (element is Element e && e.GetType().Assembly != typeof(Element).Assembly && indexed.Add(e))
                IndexNames(e);
            return names.TryGetValue(element, out var name) ? name : null;
        }

        #endregion

        #region rendering

        readonly Dictionary<string, int> unnamed = new Dictionary<string, int>();

        void Add(List<string> lines, object element, string kind, string text, string extra = null)
        {
            var name = NameOf(element);
            // An input without a name is called by its kind and number on the screen (check#1).
            if (name == null && kind != "label" && kind != "tap label" && kind != "barcode" && kind != "busy" && kind != "web")
            {
                var key = kind == "tap" ? "tap" : kind;
                unnamed[key] = unnamed.TryGetValue(key, out var n) ? n + 1 : 1;
                name = key + "#" + unnamed[key];
            }
            var line = kind + (name != null ? " " + name : "") + ": " + text + (extra ?? "");
            lines.Add(line);
            Items.Add(new ScreenItem { Element = element, Name = name, Text = text, Line = line });
        }

        static bool IsTappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
            || (view is Label label && label.FormattedText != null && label.FormattedText.Spans.Any(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));

        void Walk(Element element, List<string> lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            // Custom controls of the app hold their own named fields.
            NameOf(element);
            string disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    var labelText = LabelText(label);
                    if (!string.IsNullOrEmpty(labelText) || IsTappable(label))
                        Add(lines, label, IsTappable(label) ? "tap label" : "label", labelText);
                    return;
                case Entry entry:
                    Add(lines, entry, "entry", "[" + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? new string('*', entry.Text.Length) : entry.Text) + "]",
                        (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder) ? " (" + entry.Placeholder + ")" : "")
                        + (entry.IsReadOnly ? " (read-only)" : "") + disabled);
                    return;
                case Editor editor:
                    Add(lines, editor, "editor", "[" + editor.Text + "]", (editor.IsReadOnly ? " (read-only)" : "") + disabled);
                    return;
                case SearchBar search:
                    Add(lines, search, "search", "[" + search.Text + "]", disabled);
                    return;
                case Button button:
                    Add(lines, button, "button", "[" + button.Text + "]", disabled);
                    return;
                case ImageButton imageButton:
                    Add(lines, imageButton, "button", "[" + (NameOf(imageButton) ?? "image") + "]", disabled);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "";
                    // Only the first 30 options are written, with the full count after them, while
                    // a picker on a phone offers every option.
                    var options = picker.Items.Take(MaxPickerItems).Select((item, i) => i + ":" + item);
                    Add(lines, picker, "picker", "[" + selected + "]",
                        "  {" + string.Join(" | ", options) + (picker.Items.Count > MaxPickerItems ? " | …" + picker.Items.Count : "") + "}" + disabled);
                    return;
                case DatePicker date:
                    Add(lines, date, "date", date.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), disabled);
                    return;
                case TimePicker time:
                    Add(lines, time, "time", time.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture), disabled);
                    return;
                case CheckBox check:
                    Add(lines, check, "check", check.IsChecked ? "[x]" : "[ ]", disabled);
                    return;
                case Switch toggle:
                    Add(lines, toggle, "switch", toggle.IsToggled ? "on" : "off", disabled);
                    return;
                case RadioButton radio:
                    Add(lines, radio, "radio", (radio.IsChecked ? "(o) " : "( ) ") + radio.Content, disabled);
                    return;
                case Slider slider:
                    Add(lines, slider, "slider", slider.Value.ToString(CultureInfo.InvariantCulture), disabled);
                    return;
                case Stepper stepper:
                    Add(lines, stepper, "stepper", stepper.Value.ToString(CultureInfo.InvariantCulture), disabled);
                    return;
                case ZXingBarcodeImageView barcode:
                    if (!string.IsNullOrEmpty(barcode.BarcodeValue))
                        Add(lines, barcode, "barcode", barcode.BarcodeValue);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                        Add(lines, indicator, "busy", "...");
                    return;
                case WebView web:
                    var html = (web.Source as HtmlWebViewSource)?.Html;
                    Add(lines, web, "web", html != null ? "(html, " + html.Length + " characters)" : (web.Source as UrlWebViewSource)?.Url ?? "");
                    return;
                case ListView list:
                    RenderList(list, lines);
                    return;
                case ItemsView items:
                    RenderItems(items, lines);
                    return;
            }
            if (element is View view && IsTappable(view) && !(element is Layout<View> l && l.Children.Any(c => c is Button)))
            {
                Add(lines, view, "tap", string.Join(" | ", Texts(view)), disabled);
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                Walk(child, lines);
        }

        static string LabelText(Label label)
        {
            if (label.FormattedText != null)
                return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        /// <summary>
        /// The visible texts inside a view (a list row, a tapped tile), in order.
        /// </summary>
        public static List<string> Texts(Element element)
        {
            var texts = new List<string>();
            CollectTexts(element, texts);
            return texts;
        }

        static void CollectTexts(Element element, List<string> texts)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    if (!string.IsNullOrEmpty(text))
                        texts.Add(text);
                    return;
                case Entry entry:
                    texts.Add("[" + entry.Text + "]");
                    return;
                case Button button:
                    texts.Add("[" + button.Text + "]");
                    return;
                case CheckBox check:
                    texts.Add(check.IsChecked ? "[x]" : "[ ]");
                    return;
                case Picker picker:
                    texts.Add("[" + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "") + "]");
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                CollectTexts(child, texts);
        }

        public static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell textCell:
                    return textCell.Text + (string.IsNullOrEmpty(textCell.Detail) ? "" : " | " + textCell.Detail);
                case ViewCell viewCell:
                    return viewCell.View == null ? "" : string.Join(" | ", Texts(viewCell.View));
                case SwitchCell switchCell:
                    return switchCell.Text + " " + (switchCell.On ? "on" : "off");
                case EntryCell entryCell:
                    return entryCell.Label + " [" + entryCell.Text + "]";
                default:
                    return cell?.BindingContext?.ToString() ?? "";
            }
        }

        /// <summary>
        /// A ListView's rows as the phone would realise them: group index, index in group, cell.
        /// </summary>
        public static List<(int group, int index, Cell cell)> ListRows(ListView list)
        {
            var rows = new List<(int, int, Cell)>();
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < templated.Count; g++)
                {
                    var group = templated.GetGroup(g);
                    // Only the first 50 rows are collected, counted across all groups when
                    // grouping is on, while a ListView on a phone scrolls to every row. TotalRows
                    // still counts them all, so RenderList can report the rest as more rows.
                    for (int i = 0; i < group.Count && rows.Count < MaxRows; i++)
                        rows.Add((g, i, group[i]));
                }
            }
            else
            {
                for (int i = 0; i < templated.Count && i < MaxRows; i++)
                    rows.Add((-1, i, templated[i]));
            }
            return rows;
        }

        static int TotalRows(ListView list)
        {
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
                return templated.Count;
            int total = 0;
            for (int g = 0; g < templated.Count; g++)
                total += templated.GetGroup(g).Count;
            return total;
        }

        void RenderList(ListView list, List<string> lines)
        {
            var rows = ListRows(list);
            int total = TotalRows(list);
            Add(lines, list, "list", total + " rows");
            int n = 0;
            foreach (var (group, index, cell) in rows)
            {
                var selected = list.SelectedItem != null && Equals(list.SelectedItem, cell.BindingContext) ? "*" : " ";
                var line = "  " + selected + "[" + n + "] " + CellText(cell);
                lines.Add(line);
                Items.Add(new ScreenItem { Element = cell, Name = null, Text = CellText(cell), Line = line });
                n++;
            }
            if (total > rows.Count)
                lines.Add("  … " + (total - rows.Count) + " more rows");
        }

        /// <summary>
        /// The items of a CollectionView/CarouselView (groups flattened).
        /// </summary>
        public static List<object> ItemsOf(ItemsView items)
        {
            var result = new List<object>();
            if (items.ItemsSource == null)
                return result;
            bool grouped = items is GroupableItemsView groupable && groupable.IsGrouped;
            foreach (var item in items.ItemsSource)
            {
                if (grouped && item is IEnumerable group && !(item is string))
                    result.AddRange(group.Cast<object>());
                else
                    result.Add(item);
            }
            return result;
        }

        public static string ItemText(ItemsView items, object item)
        {
            var template = items.ItemTemplate;
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, items);
            if (template == null)
                return item?.ToString() ?? "";
            var content = template.CreateContent();
            if (content is View view)
            {
                view.BindingContext = item;
                return string.Join(" | ", Texts(view));
            }
            return item?.ToString() ?? "";
        }

        void RenderItems(ItemsView items, List<string> lines)
        {
            var all = ItemsOf(items);
            Add(lines, items, "list", all.Count + " rows");
            object selected = (items as SelectableItemsView)?.SelectedItem;
            // Only the first 50 items are written. Each one gets a new view built from its
            // template with the item as binding context, while a CollectionView on a phone
            // realises views only as they scroll into sight.
            for (int i = 0; i < all.Count && i < MaxRows; i++)
            {
                var text = ItemText(items, all[i]);
                var line = "  " + (selected != null && Equals(selected, all[i]) ? "*" : " ") + "[" + i + "] " + text;
                lines.Add(line);
            }
            if (all.Count > MaxRows)
                lines.Add("  … " + (all.Count - MaxRows) + " more rows");
        }

        #endregion
    }
}
